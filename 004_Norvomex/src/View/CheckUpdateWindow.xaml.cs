/*
 * Runs a manual update check when the dialog loads and shows one of three panels: checking, no new
 * version, or new version available. The view model is the shared UpdateViewModel.Instance, so the
 * window subscribes to its ManualCheckUpdateFinished event on load and unsubscribes on unload.
 * When the event fires, the handler moves to the UI thread and picks the panel. Install starts the
 * updater and shuts the application down, while OK only closes the dialog.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using GalaSoft.MvvmLight.Threading;
using NLog;
using Norvomex.Resource.Controls;
using Norvomex.Resource.Text;
using Norvomex.Updater.Models;
using Norvomex.Updater.ViewModels;

namespace Norvomex.View
{
    /// <summary>
    /// CheckUpdateWindow.xaml 的交互逻辑
    /// </summary>
    public partial class CheckUpdateWindow : DialogWindow
    {
        private static readonly Logger _Logger = LogManager.GetCurrentClassLogger();

        public CheckUpdateWindow()
        {
            InitializeComponent();

            // Subscribing in Loaded and removing in Unloaded keeps the long-lived singleton from
            // holding a handler on a closed window.
            Loaded += CheckUpdateWindow_Loaded;
            Unloaded += CheckUpdateWindow_Unloaded;
        }

        private void CheckUpdateWindow_Unloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                _viewModel.ManualCheckUpdateFinished -= OnManualCheckUpdateFinished;
                DataContext = null;
            }
            catch (Exception ex)
            {
                _Logger.Error(ex);
            }
        }

        private void CheckUpdateWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // The dialog starts in the checking state, and the finished handler swaps panels
            // later.
            gridNoNewVersion.Visibility = Visibility.Hidden;
            gridHasNewVersion.Visibility = Visibility.Hidden;
            gridChecking.Visibility = Visibility.Visible;
            try
            {
                // The handler is attached before the command runs, so a result raised during
                // Execute is not missed.
                _viewModel.ManualCheckUpdateFinished += OnManualCheckUpdateFinished;
                DataContext = _viewModel;
                _viewModel.ManualCheckUpdateStart.Execute(true);
            }
            catch (System.Exception ex)
            {
                _Logger.Error(ex);
            }
        }

        private void OnManualCheckUpdateFinished(object sender, MannualCheckUpdateEventArgs e)
        {
            // A null argument is ignored, so the checking panel stays visible.
            if (null != e)
            {
                // CheckBeginInvokeOnUI runs the panel update at once when already on the UI thread
                // and queues it on the dispatcher otherwise.
                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                {
                    if (e.IsNeedUpdate)
                    {
                        // For a VersionStr of 2.1, the text passed into the Can_Update format is
                        // "V2.1 " with a trailing space.
                        tbVersion.Text = string.Format(ScanPC.Can_Update, "V" + e.VersionStr + " ");
                        gridNoNewVersion.Visibility = Visibility.Hidden;
                        gridHasNewVersion.Visibility = Visibility.Visible;
                        gridChecking.Visibility = Visibility.Hidden;
                    }
                    else
                    {
                        gridNoNewVersion.Visibility = Visibility.Visible;
                        gridHasNewVersion.Visibility = Visibility.Hidden;
                        gridChecking.Visibility = Visibility.Hidden;
                    }
                });
            }
        }

        private void btnInstall_Click(object sender, RoutedEventArgs e)
        {
            UpdateModel.RunUpdaterInstance(false, false, true, true);
            // The application is shut down right after the updater is started.
            Application.Current.Shutdown();
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        UpdateViewModel _viewModel
        {
            get
            {
                return UpdateViewModel.Instance;
            }
        }
    }
}
