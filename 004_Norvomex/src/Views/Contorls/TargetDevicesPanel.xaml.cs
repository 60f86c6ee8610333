/*
 * Shows up to five nearby devices as round avatar buttons in a grid, plus an extra button that
 * opens a full list when there are more. A change to DevicesSource, or a positive
 * DeviceUpdatedCount, clears the grid and rebuilds it. Each device gets a button from
 * CreateDeviceButton, placed through the slot table in TargetDevicesPanelVisualData and wired to
 * OnDeviceButtonClick. A button's Tag carries its Device, and a null Tag marks the show-all
 * button, which is how the click handler tells the two apart. Errors in each step are swallowed,
 * so a failure leaves the panel partly or wholly empty instead of throwing.
 */
using Norvomex.Helper.Converters;
using Norvomex.Models;
using Norvomex.ViewModels;
using Norvomex.Assets.Strings;
using Norvomex.Views.Windows;
using Norvomex.Views.Styles;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System;

namespace Norvomex.Views.Contorls
{
    using Resource = Norvomex.Assets.Strings.Resource;

    /// <summary>
    /// TargetDevicesPanel.xaml 的交互逻辑
    /// </summary>
    public partial class TargetDevicesPanel : UserControl
    {
        #region Field
        /// <summary>
        /// Number of device buttons shown. It is also the slot index of the show-all button, which
        /// is why the position table has one more entry than this value.
        /// </summary>
        private static readonly int MaxDevicesCount = 5;

        /// <summary>
        /// Acts as a refresh counter: any change to a positive value rebuilds the list, even when
        /// DevicesSource is the same object whose contents changed. Zero and negative values are
        /// ignored.
        /// </summary>
        public static readonly DependencyProperty DeviceUpdatedCountProperty = DependencyProperty.Register("DeviceUpdatedCount", typeof(long), typeof(TargetDevicesPanel), new PropertyMetadata(0L, _OnDeviceUpdatedCountChanged));
        public static readonly DependencyProperty DevicesSourceProperty =
            DependencyProperty.Register("DevicesSource", typeof(System.Collections.IEnumerable), typeof(TargetDevicesPanel), new PropertyMetadata(null, _OnDevicesSourceChanged));
        public static readonly DependencyProperty SelectedDeviceProperty = DependencyProperty.Register("SelectedDevice", typeof(Device), typeof(TargetDevicesPanel));

        private static int _s_TabIndex = 0;

        #endregion

        #region Method
        private static void _OnDeviceUpdatedCountChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            try
            {
                if ((long)args.NewValue > 0)
                {
                    TargetDevicesPanel.RebuildDeviceList(obj as TargetDevicesPanel);
                }
            }
            catch
            {
                // Ignore exceptions;
            }
        }

        private static void _OnDevicesSourceChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            try
            {
                // Any new value triggers a rebuild. With null, the grid is cleared and the loop
                // then throws into the catch, so the panel stays empty.
                TargetDevicesPanel.RebuildDeviceList(obj as TargetDevicesPanel);
            }
            catch
            {
                // Ignore exceptions;
            }
        }

        /// <summary>
        /// Example with 7 devices: the first five go to slots 0 to 4, and the loop stops when i
        /// reaches 5. Since 7 &gt; 5, the show-all button takes slot 5 (row 1, column 2). With
        /// exactly 5 devices, no show-all button is added.
        /// </summary>
        private static void RebuildDeviceList(TargetDevicesPanel panel)
        {
            try
            {
                panel.deviceContainer.Children.Clear();

                // DevicesSource is typed as IEnumerable but must also be an ICollection<Device>,
                // because Count is read below. Any other source gives null here, and the rebuild
                // ends in the catch after the grid is already cleared.
                var deviceSource = panel.DevicesSource as System.Collections.Generic.ICollection<Device>;
                int i = 0;
                foreach (var device in deviceSource)
                {
                    if (i >= MaxDevicesCount)
                    {
                        break;
                    }
                    var button = CreateDeviceButton(device);
                    PlaceDeviceButtonInPanel(panel.deviceContainer, i, button);
                    BindingButtonEvents(panel, button);
                    ++i;
                }

                if (deviceSource.Count > MaxDevicesCount)
                {
                    var showAll = TargetDevicesPanel.CreateAllDevicesButton();
                    PlaceDeviceButtonInPanel(panel.deviceContainer, MaxDevicesCount, showAll);
                    BindingButtonEvents(panel, showAll);
                }
            }
            catch
            {
                // Ignore exceptions;
            }
        }

        private static void BindingButtonEvents(TargetDevicesPanel panel, ImageTextButton deviceButton)
        {
            try
            {
                // 这里路由事件无效，所以使用Click事件
                deviceButton.Click += panel.OnDeviceButtonClick;
            }
            catch
            {
                // Ignore exceptions
            }
        }

        /// <summary>
        /// An index missing from the position table is skipped, so that button is never added. The
        /// table covers indexes 0 to 5. The render transform shifts the button off its cell by the
        /// table's offsets.
        /// </summary>
        private static void PlaceDeviceButtonInPanel(Grid grid, int index, ImageTextButton deviceButton)
        {
            try
            {
                if (TargetDevicesPanelVisualData.Positions.ContainsKey(index))
                {
                    PositionInPanel position = TargetDevicesPanelVisualData.Positions[index];
                    deviceButton.RenderTransform = new TranslateTransform(position.XOffset, position.YOffset);
                    Grid.SetRow(deviceButton, position.Row);
                    Grid.SetColumn(deviceButton, position.Column);
                    grid.Children.Add(deviceButton);
                }
            }
            catch
            {
                // Ignore exceptions
            }
        }

        /// <summary>
        /// Applies the shared sizes from TargetDevicesPanelVisualData, so device buttons and the
        /// show-all button look alike. Equal width and height with a radius of half the width give
        /// a 70 by 70 circular background.
        /// </summary>
        private static void __SetImageTextButtonLayoutProperties(ImageTextButton deviceButton)
        {
            try
            {
                deviceButton.HorizontalAlignment = HorizontalAlignment.Center;
                deviceButton.VerticalAlignment = VerticalAlignment.Center;

                deviceButton.ImageHeight = TargetDevicesPanelVisualData.DeviceAvartarImageHeight;
                deviceButton.ImageWidth = TargetDevicesPanelVisualData.DeviceAvartarImageWidth;
                deviceButton.ImageMargin = TargetDevicesPanelVisualData.DeviceAvartarImageMargin;

                deviceButton.ToShowBackground = true;
                deviceButton.BackgroundWidth = TargetDevicesPanelVisualData.DeviceAvartarBackgroundWidth;
                deviceButton.BackgroundHeight = TargetDevicesPanelVisualData.DeviceAvartarBackgroundHeight;
                deviceButton.BackgroundCornerRadius = TargetDevicesPanelVisualData.DeviceAvartarBackgroundCornerRadius;
                deviceButton.BackgroundMargin = TargetDevicesPanelVisualData.DeviceAvartarBackgroundMargin;

                deviceButton.TextMargin = TargetDevicesPanelVisualData.DeviceNameTextMargin;
                deviceButton.FontSize = TargetDevicesPanelVisualData.DeviceNameTextFontSize;

                deviceButton.TextMaxWidth = TargetDevicesPanelVisualData.DeviceNameTextMaxWidth;

                deviceButton.Orientation = TargetDevicesPanelVisualData.DeviceAvatarNameOrientation;
                deviceButton.Foreground = AppColors.TargetDevicesButtonBackGround;
            }
            catch
            {
                // Ignore exceptions
            }
        }


        /// <summary>
        /// The avatar path comes from AvatarTypeToImageConverter, called directly here rather than
        /// through a binding. If any step throws, the partly set-up button is still returned and
        /// placed.
        /// </summary>
        private static ImageTextButton CreateDeviceButton(Device device)
        {
            var deviceButton = new ImageTextButtonWithNoAccessText();

            try
            {
                var converter = new AvatarTypeToImageConverter();
                var dviceAvatarPath = converter.Convert(device.Avatar, typeof(string), null, null) as string;
                var imageUri = new Uri(dviceAvatarPath);

                deviceButton.ImageSource = new BitmapImage(imageUri);
                // The same image serves the normal, focused and pressed states, so the avatar
                // doesn't change on interaction.
                deviceButton.FocusedImageSource = deviceButton.ImageSource;
                deviceButton.PressedImageSource = deviceButton.ImageSource;

                deviceButton.ToShowAccessText = false;
                deviceButton.Text = device.Name;
                // OnDeviceButtonClick reads this Device back to set the selection.
                deviceButton.Tag = device;

                TargetDevicesPanel.__SetImageTextButtonLayoutProperties(deviceButton);
                // Must run after Text is set, since it copies the current Text into the automation
                // name.
                TargetDevicesPanel.__SetImageTextButtonAutomationName(deviceButton);
            }
            catch
            {
                // Ignore exceptions
            }

            return deviceButton;
        }

        private static ImageTextButton CreateAllDevicesButton()
        {
            var deviceButton = new ImageTextButton();

            try
            {
                // The image is chosen once, when the button is created. A later change to high
                // contrast takes effect only at the next rebuild.
                if (SystemParameters.HighContrast)
                {
                    deviceButton.ImageSource = new BitmapImage(new Uri("pack://application:,,,/Norvomex;component/Assets/Images/All_Hic.png"));
                }
                else
                {
                    deviceButton.ImageSource = new BitmapImage(new Uri("pack://application:,,,/Norvomex;component/Assets/Images/All.png"));
                }
                
                deviceButton.FocusedImageSource = deviceButton.ImageSource;
                deviceButton.PressedImageSource = deviceButton.ImageSource;

                deviceButton.ToShowAccessText = true;
                deviceButton.Text = Resource.All;
                // A null Tag is the marker OnDeviceButtonClick uses to open the full device list
                // instead of connecting.
                deviceButton.Tag = null;

                TargetDevicesPanel.__SetImageTextButtonLayoutProperties(deviceButton);
                TargetDevicesPanel.__SetImageTextButtonAutomationName(deviceButton);
            }
            catch
            {
                // Ignore exceptions
            }

            return deviceButton;
        }

        private static void __SetImageTextButtonAutomationName(ImageTextButton button)
        {
            try
            {
                // Screen readers then announce the device name, or the localized All text for the
                // show-all button.
                button.SetValue(AutomationProperties.NameProperty, button.Text);
            }
            catch
            {
                // Ignore exceptions
            }
        }

        #endregion

        #region Constructor
        public TargetDevicesPanel()
        {
            this.InitializeComponent();
        }
        #endregion

        #region Properties

        public long DeviceUpdatedCount
        {
            get { return (long)GetValue(DeviceUpdatedCountProperty); }
            set { SetValue(DeviceUpdatedCountProperty, value); }
        }

        /// <summary>
        /// 附近的其他设备数据源
        /// </summary>
        public System.Collections.IEnumerable DevicesSource
        {
            get { return (System.Collections.IEnumerable)GetValue(DevicesSourceProperty); }
            set { SetValue(DevicesSourceProperty, value); }
        }

        /// <summary>
        /// 用户选中的设备
        /// </summary>
        public Device SelectedDevice
        {
            get { return (Device)GetValue(SelectedDeviceProperty); }
            set { SetValue(SelectedDeviceProperty, value); }
        }

        #endregion

        #region Inner

        /// <summary>
        /// For a device button, SelectedDevice is set before the Connect command runs, so the
        /// selection is already in place when the view model acts.
        /// </summary>
        private void OnDeviceButtonClick(object sender, RoutedEventArgs e)
        {
            try
            {
                ImageTextButton deviceButton = sender as ImageTextButton;
                if (deviceButton.Tag != null)
                {
                    SelectedDevice = deviceButton.Tag as Device;
                    var viewModel = this.DataContext as SenderViewModel;
                    viewModel.Connect.Execute(null);
                }
                else
                {
                    // ShowDialog blocks until the list window closes. Setting the main window as
                    // owner keeps the list window in front of the app.
                    AllAvailableWindow devcieListWindow = new AllAvailableWindow();
                    devcieListWindow.Owner = Application.Current.MainWindow;
                    devcieListWindow.ShowDialog();
                }
            }
            catch
            {
                // Ignore exceptions
            }
        }
        #endregion
    }
}
