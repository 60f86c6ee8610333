/*
 * Runs the start page that offers three ways to connect: a phone QR panel, a radar of PCs and
 * Wi-Fi networks, and a radar of mobile hotspots, plus a menu of settings, help, about and
 * trusted-device dialogs. On load it drops any temporary hotspot connection, rebuilds two six-slot
 * layout tables, registers messenger handlers and replays the view model's known networks, so each
 * one lands on a free random slot of the matching canvas through OnHotspotArrived. A leave message
 * frees that slot and pulls the next unplaced entry in, and a sixth "more" tile appears once a
 * list outgrows five slots. Unload stops the timer, clears the canvases and slot tables, and
 * unregisters the handlers, so a later load starts from empty.
 */
using System.Windows.Media;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using CommonServiceLocator;
using Norvomex.Foundation.Core;
using Norvomex.Foundation.Metrics;
using Norvomex.Model;
using Norvomex.Resource.Controls;
using Norvomex.Updater.Models;
using Norvomex.ViewModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Navigation;
using System.Windows.Documents;
using System.Diagnostics;
using NewVersionWindow = Norvomex.View.Dialog.NewVersionWindow;
using System.Windows.Threading;
using System.Windows.Interactivity;
using Norvomex.Foundation.WaitFile;

namespace Norvomex.View
{
	/// <summary>
	/// WaitScanQR.xaml 的交互逻辑，这个页面分为3部分
	/// 1、手机扫码
	/// 2、连接其他Network的PC以及微信微博电脑等
	/// 3、手机热点
	/// </summary>
	public partial class WaitScanQR : NorvoMexPage
	{
		#region variable
		/// <summary>
		/// Matches the threshold of 3 used below for showing the right scroll arrow of the mobile
		/// device list.
		/// </summary>
		private const int MAXSHOWNINDEX = 3;
		/// <summary>
		/// Found in DevicesList's visual tree by GetScrollViewer and kept, so the arrow buttons
		/// only look it up when it is still null.
		/// </summary>
		private ScrollViewer scrollViewer;
		/// <summary>
		/// Offset GetScrollViewer scrolls to whenever it finds the ScrollViewer; nothing in this
		/// class assigns it.
		/// </summary>
		private double theOffset;
		/// <summary>
		/// Running horizontal offset moved by the arrow buttons in steps of 3 and reset to 0 by
		/// DecideMobileHorizontalButtonVisible.
		/// </summary>
		private double currentOffset;
		/// <summary>
		/// Created fresh in every OnLoaded and stopped in OnUnloaded; OnDeviceNoFound stops it on
		/// its first tick, so it fires once, 5 seconds after load.
		/// </summary>
		private DispatcherTimer timer;

		/// <summary>
		/// Guards the canvases and slot tables; Monitor locks are reentrant, so Add* can call
		/// CheckIfAlreadyHas* and RemoveAllPCLayout can synchronously re-enter OnHotspotArrived on
		/// the same thread while holding it.
		/// </summary>
		private readonly object sync = new object();
		#endregion

		/// <summary>
		/// Handlers are attached here rather than in OnLoaded, so they stay attached for the page's
		/// lifetime while OnLoaded/OnUnloaded set up and tear down per-visit state.
		/// </summary>
		public WaitScanQR()
		{
			InitializeComponent();
			this.Loaded += OnLoaded;
			this.Unloaded += OnUnloaded;

            // Shown by default; OnLoaded then sets it from the pending file count.
            zipSenderTopGrid.Visibility = System.Windows.Visibility.Visible;
		}

		#region 上面组件的事件
		private void Option_Click(object sender, RoutedEventArgs e)
		{
			// The context menu is opened in code, so its placement target has to be set to the
			// clicked button first.
			var button = sender as Button;
			button.ContextMenu.PlacementTarget = button;
			button.ContextMenu.IsOpen = true;
			MetricsCollection.GetMetricsInstance().BtnClick("MainWindow-Option");
		}

		/// <summary>
		/// 上面组件的设置菜单的点击
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Setting_Click(object sender, RoutedEventArgs e)
		{
			// Opens the settings dialog modally, owned by the hosting window when the page's
			// parent is one.
			ViewLocator.SettingWindow.ShowDialog(this.Parent as Window);
			MetricsCollection.GetMetricsInstance().BtnClick("MainWindow-Option-Setting");
		}

		/// <summary>
		/// 反馈
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Feedback_Click(object sender, RoutedEventArgs e)
		{
			// Exceptions from creating or showing the dialog are swallowed, so the click simply
			// does nothing.
			try
			{
				var window = new FeedbackWindow();
				window.Owner = this.Parent as Window;
				window.ShowDialog();
				MetricsCollection.GetMetricsInstance().BtnClick("MainWindow-Option-Feedback");
			}
			catch
			{

			}
		}

		/// <summary>
		/// 帮助
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Help_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				// The help address comes from the OnlineHelpURL setting with the localized help
				// path filled into its format placeholder; failures to start the browser are
				// ignored.
				Process.Start(new ProcessStartInfo(string.Format(Properties.Settings.Default.OnlineHelpURL, Resource.Text.Common.HelpPath)));
				MetricsCollection.GetMetricsInstance().BtnClick("MainWindow-Option-Help");
			}
			catch
			{
			}
		}

		/// <summary>
		/// 关于
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void About_Click(object sender, RoutedEventArgs e)
		{
			var window = new AboutWindow();
			window.Owner = this.Parent as Window;
			window.ShowDialog();
			MetricsCollection.GetMetricsInstance().BtnClick("MainWindow-Option-About");
		}

		/// <summary>
		/// 信任设备
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void TrustDevices_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				var window = new BuddyListWindow();
				window.Owner = this.Parent as Window;
				window.ShowDialog();
				MetricsCollection.GetMetricsInstance().BtnClick("MainWindow-Option-TrustDevices");
			}
			catch
			{
			}
		}

		/// <summary>
		/// 下载pc端的页面
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Download_Click(object sender, RequestNavigateEventArgs e)
		{
			try
			{
				// Opens the hyperlink's own URI and marks the event handled, so the page's
				// navigation service does not also try to navigate.
				Process.Start(new ProcessStartInfo(e.Uri.OriginalString));
				e.Handled = true;
				MetricsCollection.GetMetricsInstance().BtnClick("MainWindow-Download");
			}
			catch
			{
			}
		}
		#endregion

		/// <summary>
		/// Opens the settings dialog without the metrics call that Setting_Click makes.
		/// </summary>
		private void settingBtn_Click(object sender, RoutedEventArgs e)
		{
			var window = new SettingWindow();
			window.Owner = this.Parent as Window;
			window.ShowDialog();
		}

		private void OnSettingPannel_Click(object sender, MouseButtonEventArgs e)
		{
			var window = new SettingWindow();
			window.Owner = this.Parent as Window;
			window.ShowDialog();
		}

		private void QRBtnBack_Click(object sender, RoutedEventArgs e)
		{
			// Returns from the QR panel to the three-way choice; IsQRShow is reset along with the
			// panel so the view model stops treating the QR code as on screen.
			QRAndNetworkPanel.Visibility = System.Windows.Visibility.Hidden;
			ServiceLocator.Current.GetInstance<DiscoverViewModel>().IsQRShow = false;
			pcLANAndWiFiGrid.Visibility = System.Windows.Visibility.Hidden;
			mobileHotspotGrid.Visibility = System.Windows.Visibility.Hidden;
			navGrid.Visibility = Visibility.Visible;
			MetricsCollection.GetMetricsInstance().BtnClick("MainWindow-Back");
		}

		private void radarBackBtn_Click(object sender, RoutedEventArgs e)
		{
			// Same reset as QRBtnBack_Click, and also hides the radar back button, which only the
			// radar panels show.
			QRAndNetworkPanel.Visibility = System.Windows.Visibility.Hidden;
			ServiceLocator.Current.GetInstance<DiscoverViewModel>().IsQRShow = false;
			pcLANAndWiFiGrid.Visibility = System.Windows.Visibility.Hidden;
			mobileHotspotGrid.Visibility = System.Windows.Visibility.Hidden;
			navGrid.Visibility = Visibility.Visible;
			radarBackBtn.Visibility = System.Windows.Visibility.Hidden;
			MetricsCollection.GetMetricsInstance().BtnClick("MainWindow-Back");
		}

		private void Phone_Click(object sender, RoutedEventArgs e)
		{
			QRAndNetworkPanel.Visibility = System.Windows.Visibility.Visible;
			// Unlike Button_Click's QR case, this does not hide navGrid.
			ServiceLocator.Current.GetInstance<DiscoverViewModel>().IsQRShow = true;
		}

		private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			MetricsCollection.GetMetricsInstance().BtnClick("Connect_through_Avatar");
			// Any change of selection counts as a connection start and moves to the Connecting
			// page; NavigationService is null when the page is not hosted in a navigation frame.
			NavigationService?.Navigate(new Connecting());
		}

		private void OnUnloaded(object sender, RoutedEventArgs e)
		{
			// Tear-down mirrors OnLoaded: the slot tables must be emptied here because
			// CombineHotspotLayoutList appends to them, and without the clear a second load would
			// hold twelve slots per list.
			timer.Stop();
			this.canvasAllPCHotspot.Children.Clear();
			this.canvasMobileHotspot.Children.Clear();
			allPCLayoutLists.Clear();
			mobileLayoutLists.Clear();
			ServiceLocator.Current.GetInstance<DiscoverViewModel>().IsQRShow = false;
            // Detaching from the singleton server keeps it from calling into an unloaded page.
            WaitFileServer.Instance.AddFile -= WaitFileServer_AddFile;
            // Drops every messenger registration of this page, including all tokens registered in
            // OnLoaded.
            ServiceLocator.Current.GetInstance<IMessenger>().Unregister(this);
		}

		/// <summary>
		/// 检查升级包
		/// </summary>
		private void CheckUpdatePackage()
		{
            // Runs on a pool thread so the 5-second delay does not block the UI, then marshals
            // back because the update window must be created on the UI thread.
            ThreadPool.QueueUserWorkItem(state =>
            {
                Thread.Sleep(5000);
                //检查安装包，提示更新
                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                {
                    Version newVersion;
                    if (UpdateModel.IsUpdatePackageAvailable(out newVersion))
                    {
                        var newVersionWindow = new NewVersionWindow()
                        {
                            Owner = System.Windows.Application.Current.MainWindow,
                            newVersion = newVersion,
                        };
                        // Installing starts the updater package, exits the Windows Forms message
                        // loop and then kills the current process, so nothing after
                        // InstallUpdaterPackage in this app keeps running.
                        newVersionWindow.InstallPackage += () =>
                        {
                            UpdateModel.InstallUpdaterPackage(true);
                            System.Windows.Forms.Application.Exit();
                            Process.GetCurrentProcess().Kill();
                        };
                        // The forced flag is copied before ShowDialog, so the window knows whether
                        // the update can be skipped when it opens.
                        newVersionWindow.isForcedUpdate = UpdateModel.IsForcedUpdate;
                        newVersionWindow.ShowDialog();
                    }
                });
            });
		}

		/// <summary>
		/// 页面加载完时
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnLoaded(object sender, RoutedEventArgs e)
		{
            // The steps are ordered: the slot tables must exist and the handlers be registered
            // before ResendHotspotLayoutData replays networks, or the replayed messages would find
            // no handler or no free slot.
            DecideVideoGuideBtnVisible();//决定视频引导按钮是否可见
            DisConnectCurrentHotspot();

			// Fills the two tables only once per load because OnUnloaded cleared them.
			CombineHotspotLayoutList();
			//messages
			var messenger = ServiceLocator.Current.GetInstance<IMessenger>();

			//防止Unloaded因为其他语言设置引起的报错
			messenger.Unregister<bool>(this, "PopupToggleButtonCheckToken", OnPopupToggleButtonCheck);
            // Each handler is unregistered before it is registered again, so loading the page a
            // second time does not leave two subscriptions that would place every network twice.
            messenger.Unregister<object>(this, "AutoConnectPreviousToken", OnAutoConnectPrevious);
            messenger.Unregister<Device>(this, "AutoConnectToken", OnAutoConnect);
            messenger.Unregister<ChevronVi>(this, "Decide_Chevronw_Visibility_Token", OnDecideButtonEnabled);
			messenger.Unregister<object>(this, "Hotspot_Arrived_Token", OnHotspotArrived);
			messenger.Unregister<object>(this, "Hotspot_Leaved_Token", OnHotspotLeaved);

			messenger.Register<bool>(this, "PopupToggleButtonCheckToken", OnPopupToggleButtonCheck);
            messenger.Register<Device>(this, "AutoConnectToken", OnAutoConnect);
            messenger.Register<object>(this, "AutoConnectPreviousToken", OnAutoConnectPrevious);
            messenger.Register<ChevronVi>(this, "Decide_Chevronw_Visibility_Token", OnDecideButtonEnabled);
			// The true argument also delivers messages whose type derives from object, which is
			// how Device and Network models reach these handlers.
			messenger.Register<object>(this, "Hotspot_Arrived_Token", true, OnHotspotArrived);
			messenger.Register<object>(this, "Hotspot_Leaved_Token", true, OnHotspotLeaved);

			// Replays the view model's current networks through the same arrival path that live
			// discovery uses, so the canvases show networks found before this page loaded.
			ResendHotspotLayoutData();
			timer = new DispatcherTimer();
			timer.Interval = TimeSpan.FromSeconds(5);
			// Each load makes a new timer; the tick handler stops it after one interval.
			timer.Tick += OnDeviceNoFound;
			timer.Start();
			// Needs the list's visual tree, which exists by the Loaded event, to locate the
			// ScrollViewer.
			DecideMobileHorizontalButtonVisible();
			CheckUpdatePackage();

            // Subscribes first and then reads FileCount, so the top grid matches the current
            // pending files and follows later additions.
            WaitFileServer.Instance.AddFile += WaitFileServer_AddFile;
            if (WaitFileServer.Instance.FileCount > 0)
			{
				zipSenderTopGrid.Visibility = System.Windows.Visibility.Visible;
			}
            else
            {
                zipSenderTopGrid.Visibility = System.Windows.Visibility.Hidden;
            }
		}

        /// <summary>
        /// Can be raised from another thread, so the grid is updated through the UI dispatcher; the
        /// count is read again at run time, not captured at event time.
        /// </summary>
        private void WaitFileServer_AddFile(object sender, EventArgs e)
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                if (WaitFileServer.Instance.FileCount > 0)
                {
                    zipSenderTopGrid.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    zipSenderTopGrid.Visibility = System.Windows.Visibility.Hidden;
                }
            });
        }

        /// <summary>
        /// Disconnects only when a hotspot is recorded as connected and the command allows it for
        /// that network; IsQRShow is cleared either way.
        /// </summary>
        private void DisConnectCurrentHotspot()
        {
            //退出当前此界面的时候，断开临时连接的热点
            var discoverViewModel = ServiceLocator.Current.GetInstance<DiscoverViewModel>();
            if (discoverViewModel != null)
            {
                if (discoverViewModel.curConnectedNetworkForHotspot != null && discoverViewModel.DisconnectSoftAP.CanExecute(discoverViewModel.curConnectedNetworkForHotspot))
                {
                    discoverViewModel.DisconnectSoftAP.Execute(discoverViewModel.curConnectedNetworkForHotspot);
                }
                discoverViewModel.IsQRShow = false;
            }
        }

		/// <summary>
		/// Six slot positions per canvas, filled by CombineHotspotLayoutList; isUsed marks a taken
		/// slot and SourceUniqueId records which network holds it.
		/// </summary>
		List<HotspotLayoutModel> mobileLayoutLists = new List<HotspotLayoutModel>();
		List<HotspotLayoutModel> allPCLayoutLists = new List<HotspotLayoutModel>();

		/// <summary>
		/// Combine All Layout List
		/// </summary>
		private void CombineHotspotLayoutList()
		{
			// The first five slots are free for networks; the sixth (top 204, left 116) starts
			// marked used and gets no id, so random placement never picks it and it stays reserved
			// for the "more" tile added via LastOrDefault.
			allPCLayoutLists.Add(new HotspotLayoutModel { Top = 7, Left = 116, isUsed = false,UniqueId=Guid.NewGuid().ToString() });
			allPCLayoutLists.Add(new HotspotLayoutModel { Top = 54, Left = 36, isUsed = false, UniqueId = Guid.NewGuid().ToString() });
			allPCLayoutLists.Add(new HotspotLayoutModel { Top = 54, Left = 196, isUsed = false, UniqueId = Guid.NewGuid().ToString() });
			allPCLayoutLists.Add(new HotspotLayoutModel { Top = 150, Left = 26, isUsed = false, UniqueId = Guid.NewGuid().ToString() });
			allPCLayoutLists.Add(new HotspotLayoutModel { Top = 150, Left = 206, isUsed = false, UniqueId = Guid.NewGuid().ToString() });
			allPCLayoutLists.Add(new HotspotLayoutModel { Top = 204, Left = 116, isUsed = true });

			mobileLayoutLists.Add(new HotspotLayoutModel { Top = 7, Left = 116, isUsed = false, UniqueId = Guid.NewGuid().ToString() });
			mobileLayoutLists.Add(new HotspotLayoutModel { Top = 54, Left = 36, isUsed = false, UniqueId = Guid.NewGuid().ToString() });
			mobileLayoutLists.Add(new HotspotLayoutModel { Top = 54, Left = 196, isUsed = false, UniqueId = Guid.NewGuid().ToString() });
			mobileLayoutLists.Add(new HotspotLayoutModel { Top = 150, Left = 26, isUsed = false, UniqueId = Guid.NewGuid().ToString() });
			mobileLayoutLists.Add(new HotspotLayoutModel { Top = 150, Left = 206, isUsed = false, UniqueId = Guid.NewGuid().ToString() });
			mobileLayoutLists.Add(new HotspotLayoutModel { Top = 204, Left = 116, isUsed = true });
		}

		private void DecideMobileHorizontalButtonVisible()
		{
			// Resets the mobile list to its start on load: offset 0, left arrow hidden, right
			// arrow shown only when more than 3 mobile networks exist, e.g. 4 networks leave one
			// beyond the first three.
			GetScrollViewer();
			if (scrollViewer != null)
			{
				currentOffset = 0;
				scrollViewer.ScrollToHorizontalOffset(currentOffset);
				leftArrowButton.Visibility = System.Windows.Visibility.Hidden;
				// Nothing happens here when the ScrollViewer cannot be found.
				if (ServiceLocator.Current.GetInstance<DiscoverViewModel>().MobileNetworks.Count <= 3)
				{
					rightArrowButton.Visibility = System.Windows.Visibility.Hidden;
				}
				else
				{
					rightArrowButton.Visibility = System.Windows.Visibility.Visible;
				}
			}


		}

		/// <summary>
		/// Called on every mobile arrival or leave; at 3 or fewer networks both arrows hide, above
		/// 3 only the right arrow is forced visible and the left keeps its state.
		/// </summary>
		private void RecheckMobileHotspotCount()
		{
			if (ServiceLocator.Current.GetInstance<DiscoverViewModel>().MobileNetworks.Count <= 3)
			{
				rightArrowButton.Visibility = System.Windows.Visibility.Hidden;
				leftArrowButton.Visibility = System.Windows.Visibility.Hidden;
			}
			else
			{
				rightArrowButton.Visibility = System.Windows.Visibility.Visible;
			}
		}

		/// <summary>
		/// 重新发送热点列表数据
		/// </summary>
		private void ResendHotspotLayoutData()
		{
			// Sends at most six entries per list; placement itself stops at five because the sixth
			// slot is reserved, and any surplus entry is still announced so it can trigger the
			// "more" tile.
			var discoverViewModel = ServiceLocator.Current.GetInstance<DiscoverViewModel>();
			var messenger = ServiceLocator.Current.GetInstance<IMessenger>();
			foreach (var model in discoverViewModel.AllPCNetworks.Take(6))
			{
				messenger.Send<object>(model, "Hotspot_Arrived_Token");
			}

			foreach (var model in discoverViewModel.MobileNetworks.Take(6))
			{
				messenger.Send<object>(model, "Hotspot_Arrived_Token");
			}
		}

		#region Layout Logic

		/// <summary>
		/// Routes each arrival to one canvas: a Device always goes to the PC canvas, a Network
		/// whose SSID starts with "F" goes to the mobile canvas, and any other Network goes to the
		/// PC canvas.
		/// </summary>
		void OnHotspotArrived(object obj)
		{

			if (obj != null)
			{
				var model = obj as Device;
				if (model != null)
				{
					// The device ID is the canvas tag, so an already shown device is ignored and
					// duplicate messages add nothing.
					if (!CheckIfAlreadyHasAllPC(model.SourceDevice.ID))
					{
						var count = 0;
						// count receives the number of free slots before placement; it is
						// decremented after filling one, so 0 means the last free slot was just
						// taken.
						var ary = GetRandomPCLayoutModel(out count);
						if (ary != null && count >= 1)
						{
							// IsPCLAN is true for devices, false for PC Wi-Fi networks and null
							// for mobile hotspots, telling the shared item template which kind it
							// shows.
							model.IsPCLAN = true;
							AddAllPCHotspot(ary, model, model.SourceDevice.ID);
							// Marks the model as on screen so the refill step in RemoveAllPCLayout
							// skips it.
							model.IsAlreadyAddToInterface = true;
							ary.isUsed = true;
							ary.SourceUniqueId = model.SourceDevice.ID;
							count--;
						}

						// Example: with 6 PC entries known and 5 slots, the fifth placement drops
						// count from 1 to 0 while the canvas holds 5 children, so the "more" tile
						// goes into the reserved sixth slot; its tag "allPC" keeps it from being
						// added twice.
						if (ServiceLocator.Current.GetInstance<DiscoverViewModel>().AllPCNetworks.Count >= 6 && count == 0 && this.canvasAllPCHotspot.Children.Count == 5)
						{
							var moreModel = new ScanMoreModel()
							{
								Avatar = CoreAvatar.More,
								Name = "更多",
								SourceUniqueId = "allPC",
							};
							AddAllPCHotspot(allPCLayoutLists.LastOrDefault(), moreModel, moreModel.SourceUniqueId);
						}
					}

					return;
				}

				// Anything that is not a Device is treated as a Network from here on.
				var networkModel = obj as Network;
				// The SSID prefix "F" alone decides which canvas a network belongs to.
				if (!networkModel.SourceNetwork.SSID.StartsWith("F"))
				{
					if (!CheckIfAlreadyHasAllPC(networkModel.SourceNetwork.SSID))
					{
						var count = 0;
						var ary = GetRandomPCLayoutModel(out count);
						if (ary != null && count >= 1)
						{
							networkModel.IsPCLAN = false;
							AddAllPCHotspot(ary, networkModel, networkModel.SourceNetwork.SSID);
							networkModel.IsAlreadyAddToInterface = true;

							ary.isUsed = true;
							ary.SourceUniqueId = networkModel.SourceNetwork.SSID;
							count--;
						}

						if (ServiceLocator.Current.GetInstance<DiscoverViewModel>().AllPCNetworks.Count >= 6 && count == 0 && this.canvasAllPCHotspot.Children.Count == 5)
						{
							var moreModel = new ScanMoreModel()
							{
								Avatar = CoreAvatar.More,
								Name = "更多",
								SourceUniqueId = "allPC",
							};
							AddAllPCHotspot(allPCLayoutLists.LastOrDefault(), moreModel, moreModel.SourceUniqueId);
						}
					}
				}
				else
				{
					//add one more time when enter this method
					RecheckMobileHotspotCount();

					// Same placement as the PC branch but on the mobile canvas and slot table,
					// keyed by SSID.
					if (!CheckIfAlreadyHasMobile(networkModel.SourceNetwork.SSID))
					{
						var count = 0;
						var ary = GetRandomMobileLayoutModel(out count);
						if (ary != null && count >= 1)
						{
							networkModel.IsPCLAN = null;
							AddMobileHotspot(ary, networkModel, networkModel.SourceNetwork.SSID);
							networkModel.IsAlreadyAddToInterface = true;
							ary.isUsed = true;
							ary.SourceUniqueId = networkModel.SourceNetwork.SSID;
							count--;
						}

						//Display More Button if Mobile Network Diaply >= 6
						if (ServiceLocator.Current.GetInstance<DiscoverViewModel>().MobileNetworks.Count >= 6 && count == 0 && this.canvasMobileHotspot.Children.Count == 5)
						{
							var moreModel = new ScanMoreModel()
							{
								Avatar = CoreAvatar.More,
								Name = "更多",
								SourceUniqueId = "mobile",
							};
							AddMobileHotspot(mobileLayoutLists.LastOrDefault(), moreModel, moreModel.SourceUniqueId);
						}
					}
				}
			}
		}

		/// <summary>
		/// Uses the same routing as OnHotspotArrived, so a network leaves the canvas it was placed
		/// on: devices by ID, SSIDs starting with "F" from the mobile canvas, others from the PC
		/// canvas.
		/// </summary>
		void OnHotspotLeaved(object obj)
		{
			if (obj != null)
			{
				var model = obj as Device;
				if (model != null)
				{
					RemoveAllPCLayout(model.SourceDevice.ID);
					return;
				}

				var networkModel = obj as Network;
				if (!networkModel.SourceNetwork.SSID.StartsWith("F"))
				{
					RemoveAllPCLayout(networkModel.SourceNetwork.SSID);
				}
				else
				{
					//add one more time when enter this method
					RecheckMobileHotspotCount();
					RemoveMobileLayout(networkModel.SourceNetwork.SSID);
				}
			}
		}

		#region left
		/// <summary>
		/// Linear scan of the canvas children comparing each element's Tag text with the id; every
		/// child added here carries a tag, including the "more" tile.
		/// </summary>
		bool CheckIfAlreadyHasAllPC(string sourceUniqueId)
		{
			lock (sync)
			{
				bool found = false;
				foreach (var item in this.canvasAllPCHotspot.Children)
				{
					var currentItem = item as FrameworkElement;
					if (currentItem != null)
					{
						if (currentItem.Tag.ToString() == sourceUniqueId)
						{
							found = true;
							break;
						}
					}
				}
				return found;
			}
		}

		/// <summary>
		/// Refuses duplicates by tag, then builds the shared SubHotspotDataTemplate from
		/// application resources, binds the model, tags it with the id and pins it to the slot's
		/// canvas coordinates.
		/// </summary>
		void AddAllPCHotspot(HotspotLayoutModel hotspotLayoutModel, object model, string sourceUniqueId)
		{
			lock (sync)
			{
				if (CheckIfAlreadyHasAllPC(sourceUniqueId))
				{
					return;
				}
				// A null slot, which can come from LastOrDefault on an empty table, adds nothing.
				if (hotspotLayoutModel != null)
				{
					var item = (Application.Current.Resources["SubHotspotDataTemplate"] as DataTemplate).LoadContent() as FrameworkElement;
					if (item != null)
					{
						item.DataContext = model;
						item.Tag = sourceUniqueId;
					}
					Canvas.SetTop(item, hotspotLayoutModel.Top);
					Canvas.SetLeft(item, hotspotLayoutModel.Left);
					this.canvasAllPCHotspot.Children.Add(item);
				}
			}
		}

		/// <summary>
		/// Picks uniformly among unused slots; example: with slots 1, 3 and 4 free, unUsedCount is
		/// 3 and Next(3) returns 0 to 2, choosing one of those three. Returns null when every slot
		/// is taken.
		/// </summary>
		HotspotLayoutModel GetRandomPCLayoutModel(out int unUsedCount)
		{
			lock (sync)
			{
				var unUsedLayoutModels = allPCLayoutLists.Where(ls => !ls.isUsed);
				unUsedCount = unUsedLayoutModels.Count();
				if (unUsedCount > 0)
				{
					var ran = new Random();
					var index = ran.Next(unUsedLayoutModels.Count());
					var rndLayout = unUsedLayoutModels.ToList()[index];
					if (rndLayout != null)
					{
						return rndLayout;
					}
					return null;
				}
				return null;
			}

		}

		#endregion

		#region right
		/// <summary>
		/// Mobile counterpart of CheckIfAlreadyHasAllPC, scanning the mobile canvas.
		/// </summary>
		bool CheckIfAlreadyHasMobile(string sourceUniqueId)
		{
			lock (sync)
			{
				bool found = false;
				foreach (var item in this.canvasMobileHotspot.Children)
				{
					var currentItem = item as FrameworkElement;
					if (currentItem != null)
					{
						if (currentItem.Tag.ToString() == sourceUniqueId)
						{
							found = true;
							break;
						}
					}
				}
				return found;
			}
		}

		/// <summary>
		/// Mobile counterpart of AddAllPCHotspot, adding to the mobile canvas with the same
		/// template.
		/// </summary>
		void AddMobileHotspot(HotspotLayoutModel hotspotLayoutModel, object model, string sourceUniqueId)
		{
			lock (sync)
			{
				if (CheckIfAlreadyHasMobile(sourceUniqueId))
				{
					return;
				}
				if (hotspotLayoutModel != null)
				{
					var item = (Application.Current.Resources["SubHotspotDataTemplate"] as DataTemplate).LoadContent() as FrameworkElement;
					if (item != null)
					{
						item.DataContext = model;
						item.Tag = sourceUniqueId;
					}
					Canvas.SetTop(item, hotspotLayoutModel.Top);
					Canvas.SetLeft(item, hotspotLayoutModel.Left);
					this.canvasMobileHotspot.Children.Add(item);
				}
			}
		}

		/// <summary>
		/// Mobile counterpart of GetRandomPCLayoutModel over mobileLayoutLists.
		/// </summary>
		HotspotLayoutModel GetRandomMobileLayoutModel(out int unUsedCount)
		{
			lock (sync)
			{
				var unUsedLayoutModels = mobileLayoutLists.Where(ls => !ls.isUsed);
				unUsedCount = unUsedLayoutModels.Count();
				if (unUsedCount > 0)
				{
					var ran = new Random();
					var index = ran.Next(unUsedLayoutModels.Count());
					var rndLayout = unUsedLayoutModels.ToList()[index];
					if (rndLayout != null)
					{
						return rndLayout;
					}
					return null;
				}
				return null;
			}
		}

		#endregion

		/// <summary>
		/// 移除一个AllPC
		/// </summary>
		/// <param name="sourceUniqueId"></param>
		private void RemoveAllPCLayout(string sourceUniqueId)
		{
			// Removes the tagged element, frees its slot, then refills from the view model; the
			// loop breaks straight after changing the children collection, so enumeration does not
			// continue over it.
			lock (sync)
			{
				foreach (var item in this.canvasAllPCHotspot.Children)
				{
					var currentItem = item as FrameworkElement;
					if (currentItem != null)
					{

						if (currentItem.Tag.ToString() == sourceUniqueId)
						{
							// Six children means the "more" tile is present; it is taken off
							// first, being the last child added, so the freed slot can be refilled
							// and the tile re-added only if still needed.
							if (this.canvasAllPCHotspot.Children.Count == 6)
							{
								this.canvasAllPCHotspot.Children.RemoveAt(this.canvasAllPCHotspot.Children.Count - 1);
							}

							this.canvasAllPCHotspot.Children.Remove(currentItem);
							// Frees the slot that held this id so GetRandomPCLayoutModel can hand
							// it out again.
							var current = allPCLayoutLists.Where(o => o.SourceUniqueId == sourceUniqueId).FirstOrDefault();
							if (current != null)
							{
								current.isUsed = false;
								current.SourceUniqueId = null;
							}
							break;
						}
					}
				}
				var discoverModel = ServiceLocator.Current.GetInstance<DiscoverViewModel>();
				// Refill step: with 5 or more PC entries, the first entry not yet on screen is
				// announced again, and because the messenger sends synchronously it is placed
				// before this method continues.
				if (discoverModel.AllPCNetworks.Count >= 5)
				{
					var firstNotUsedDevice = discoverModel.AllPCNetworks.Where(o => (o is Device && !(o as Device).IsAlreadyAddToInterface) || (o is Network && !(o as Network).IsAlreadyAddToInterface)).FirstOrDefault();
					if (firstNotUsedDevice != null)
					{
                        ServiceLocator.Current.GetInstance<IMessenger>().Send<object>(firstNotUsedDevice, "Hotspot_Arrived_Token");
					}
				}

				// Drops the "more" tile when the list no longer exceeds five entries, e.g. after a
				// refill re-added it while only 5 remain.
				if (this.canvasAllPCHotspot.Children.Count == 6 && discoverModel.AllPCNetworks.Count <= 5)
				{
					this.canvasAllPCHotspot.Children.RemoveAt(this.canvasAllPCHotspot.Children.Count - 1);
				}
			}
		}

		/// <summary>
		/// 移除一个Mobile SoftAP
		/// </summary>
		/// <param name="sourceUniqueId"></param>
		private void RemoveMobileLayout(string sourceUniqueId)
		{
			// Same removal, tile handling and refill as RemoveAllPCLayout, applied to the mobile
			// canvas, table and network list.
			lock (sync)
			{
				foreach (var item in this.canvasMobileHotspot.Children)
				{
					var currentItem = item as FrameworkElement;
					if (currentItem != null)
					{
						if (currentItem.Tag.ToString() == sourceUniqueId)
						{
							if (this.canvasMobileHotspot.Children.Count == 6)
							{
								this.canvasMobileHotspot.Children.RemoveAt(this.canvasMobileHotspot.Children.Count - 1);
							}

							this.canvasMobileHotspot.Children.Remove(currentItem);
							var current = mobileLayoutLists.Where(o => o.SourceUniqueId == sourceUniqueId).FirstOrDefault();
							if (current != null)
							{
								current.isUsed = false;
								current.SourceUniqueId = null;
							}
							break;
						}
					}
				}
				var model = ServiceLocator.Current.GetInstance<DiscoverViewModel>();
				if (model.MobileNetworks.Count >= 5)
				{
					// Null entries are skipped when looking for a mobile network not yet on
					// screen.
					var firstNotUsedDevice = model.MobileNetworks.Where(o => o != null && !o.IsAlreadyAddToInterface).FirstOrDefault();
					if (firstNotUsedDevice != null)
					{
						ServiceLocator.Current.GetInstance<IMessenger>().Send<object>(firstNotUsedDevice, "Hotspot_Arrived_Token");
					}
				}

				if (this.canvasMobileHotspot.Children.Count == 6 && model.MobileNetworks.Count <= 5)
				{
					this.canvasMobileHotspot.Children.RemoveAt(this.canvasMobileHotspot.Children.Count - 1);
				}
			}
		}



		#endregion

		#region timer

		/// <summary>
		/// 距离搜索到的时间指定时间搜索不到设备的话，就退出搜索进度条
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnDeviceNoFound(object sender, EventArgs e)
		{
			(sender as DispatcherTimer).Stop();
		}

		/// <summary>
		/// 显示提示信息
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnNoAction(object sender, EventArgs e)
		{
			(sender as DispatcherTimer).Stop();
			ShowTips();
		}

		private void ShowTips()
		{
		}

		#endregion


		#region Horizontal ScrollViewer

		/// <summary>
		/// 水平向右滚动的按钮的点击
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void RightButton_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				// Looks the ScrollViewer up lazily; if it is still not found, the null access is
				// caught below and the click does nothing.
				if (scrollViewer == null)
				{
					GetScrollViewer();
				}
				// Scrolls right only while there is width left, moving the tracked offset by 3
				// each click.
				if (scrollViewer.HorizontalOffset < scrollViewer.ScrollableWidth)
				{
					currentOffset = currentOffset + 3;
					scrollViewer.ScrollToHorizontalOffset(currentOffset);
				}
			}
			catch (Exception)
			{

			}
		}

		/// <summary>
		/// 获取最外层的ScrollViewer
		/// </summary>
		private void GetScrollViewer()
		{
			// Expects the list's template root to be a Decorator wrapping a ScrollViewer; any
			// other template leaves scrollViewer null.
			var decorator = VisualTreeHelper.GetChild(DevicesList, 0) as Decorator;
			if (decorator != null)
			{
				scrollViewer = decorator.Child as ScrollViewer;
				if (scrollViewer != null)
				{
					scrollViewer.ScrollToHorizontalOffset(theOffset);
				}
			}
		}

		/// <summary>
		/// 水平向左的点击
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void LeftButton_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				if (scrollViewer == null)
				{
					GetScrollViewer();
				}
				// Scrolls left only while the current offset is above 0, stepping the tracked
				// offset back by 3.
				if (scrollViewer.HorizontalOffset > 0)
				{
					currentOffset = currentOffset - 3;
					scrollViewer.ScrollToHorizontalOffset(currentOffset);
				}
			}
			catch (Exception)
			{
			}
		}

		#endregion

		#region 连接热点
		/// <summary>
		/// An auto-connect to a previous peer only moves to the Connecting page.
		/// </summary>
		private void OnAutoConnectPrevious(object obj)
		{
			NavigationService?.Navigate(new Connecting());
		}

		/// <summary>
		/// Runs the ShareViewModel Connect command with the device; the page's DataContext has to
		/// be a ShareViewModel.
		/// </summary>
		private void OnAutoConnect(Device dev)
		{
			MetricsCollection.GetMetricsInstance().BtnClick("Connect_through_Avatar");
			(this.DataContext as ShareViewModel).Connect.Execute(dev);
		}
		#endregion
		private void OnPopupToggleButtonCheck(bool isCheck)
		{
			DispatcherHelper.CheckBeginInvokeOnUI(() =>
			{
			});
		}

		/// <summary>
		/// Maps each ChevronVi value to arrow visibility: Left and Right hide one arrow, LeftRight
		/// and RightLeft show one, RightLeftRight shows both and LeftRightLeft hides both.
		/// </summary>
		private void OnDecideButtonEnabled(ChevronVi cv)
		{
			if (cv == ChevronVi.Left)
			{
				leftArrowButton.Visibility = Visibility.Hidden;
			}
			else if (cv == ChevronVi.LeftRight)
			{
				leftArrowButton.Visibility = Visibility.Visible;
			}
			else if (cv == ChevronVi.Right)
			{
				rightArrowButton.Visibility = Visibility.Hidden;
			}
			else if (cv == ChevronVi.RightLeft)
			{
				rightArrowButton.Visibility = Visibility.Visible;
			}
			else if (cv == ChevronVi.RightLeftRight)
			{
				leftArrowButton.Visibility = Visibility.Visible;
				rightArrowButton.Visibility = Visibility.Visible;
			}
			else if (cv == ChevronVi.LeftRightLeft)
			{
				leftArrowButton.Visibility = Visibility.Hidden;
				rightArrowButton.Visibility = Visibility.Hidden;
			}
		}

		#region Navigation

		/// <summary>
		/// Switches to the PC radar: every other panel is hidden, IsQRShow is cleared and the radar
		/// back button is shown for the way back.
		/// </summary>
		private void ConnectToPC_Click(object sender, RoutedEventArgs e)
		{
			this.navGrid.Visibility = Visibility.Hidden;
			this.mobileHotspotGrid.Visibility = Visibility.Hidden;
			this.QRAndNetworkPanel.Visibility = Visibility.Hidden;
			ServiceLocator.Current.GetInstance<DiscoverViewModel>().IsQRShow = false;
			this.pcLANAndWiFiGrid.Visibility = Visibility.Visible;
			this.radarBackBtn.Visibility = Visibility.Visible;
		}

		/// <summary>
		/// Picks the panel from the button's Tag; navGrid is hidden first, so a tag matching
		/// neither case leaves no panel visible.
		/// </summary>
		private void Button_Click(object sender, RoutedEventArgs e)
		{
			var btn = sender as Button;
			if (btn != null)
			{
				this.navGrid.Visibility = Visibility.Hidden;
				switch (btn.Tag.ToString())
				{
					case "btnQR":
						{
							MetricsCollection.GetMetricsInstance().BtnClick("MainWindow-btnQR");
							this.QRAndNetworkPanel.Visibility = Visibility.Visible;
							ServiceLocator.Current.GetInstance<DiscoverViewModel>().IsQRShow = true;
							break;
						}
					case "btnMobileHotspot":
						{
							MetricsCollection.GetMetricsInstance().BtnClick("MainWindow-btnMobileHotspot");
							this.mobileHotspotGrid.Visibility = Visibility.Visible;
							this.radarBackBtn.Visibility = Visibility.Visible;
							break;
						}
				}
			}
		}
		#endregion

        /// <summary>
        /// For one configured channel value, compared case-insensitively, shows the mobile-app QR
        /// dialog; every other channel opens the app's download page in the default browser.
        /// </summary>
        private void btnGetMobileApp_Click(object sender, RoutedEventArgs e)
        {
            try
			{
                MetricsCollection.GetMetricsInstance().BtnClick("MainWindow-btnGetMobileApp");
                if (Foundation.Core.ConfigurationManager.CurrentConfiguration.Channel.ToLowerInvariant().Equals("ironsrc"))
                {
                    var window = new ShowMobileQRCode();
                    window.Owner = this.Parent as Window;
                    window.ShowDialog();
                }
                else
                {
                    Process.Start(new ProcessStartInfo("http://www.fileshare-app.example/"));
                }
				e.Handled = true;
			}
			catch
			{

			}
        }

        /// <summary>
        /// Clears the pending files; the top grid is not changed here.
        /// </summary>
        private void cancelZipBtn_Click(object sender, RoutedEventArgs e)
        {
            WaitFileServer.Instance.Clear();
        }

        /// <summary>
        /// Opens the guide video in the default browser, ignoring failures; the button is only
        /// visible for the channel checked in DecideVideoGuideBtnVisible.
        /// </summary>
        private void btnVideoGuide_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Process.Start(new ProcessStartInfo("https://www.youtube.com/watch?v=jEXsMiVIvB0"));
            }
            catch
            {

            }
        }

		/// <summary>
		/// Opens the link's own URI and marks the event handled so the page does not navigate
		/// itself.
		/// </summary>
		private void OnRequestNavigate(object sender, RequestNavigateEventArgs e)
		{
			try
			{
				Process.Start(new ProcessStartInfo(e.Uri.OriginalString));
				e.Handled = true;
			}
			catch
			{
			}
		}

        /// <summary>
        /// 如果当前渠道是IronSrc的话，显示视频引导按钮
        /// </summary>
        private void DecideVideoGuideBtnVisible()
        {
            // Shows the video guide button only for the same channel value checked in
            // btnGetMobileApp_Click; configuration errors are swallowed and leave its visibility
            // as it was.
            try
            {
                if (Foundation.Core.ConfigurationManager.CurrentConfiguration.Channel.ToLowerInvariant().Equals("ironsrc"))
                {
                    btnVideoGuide.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    btnVideoGuide.Visibility = System.Windows.Visibility.Hidden;
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Records a metrics event only; the password visibility itself is left to the bound
        /// control.
        /// </summary>
        private void ShowPasswordToggle(object sender, RoutedEventArgs e)
        {
            MetricsCollection.GetMetricsInstance().BtnClick("UF_ShowPassword");
        }

        
    }
}
