/*
 * Holds bindable settings for a device display: image size and margin, text size and width limit,
 * user name, avatar, and two flags for the name's position. Every property is registered without
 * metadata, so each starts at its type's default and has no change callback. This code stores the
 * values and does nothing else with them.
 */
using Norvomex.Common.Type;
using System.Windows;
using System.Windows.Controls;

namespace Norvomex.Views.Contorls
{
    /// <summary>
    /// Interaction logic for DeviceInfoControl.xaml
    /// </summary>
    public partial class DeviceInfoControl : UserControl
    {
        public DeviceInfoControl()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Without metadata, the default width is 0.0 until a value is set or bound; ImageHeight
        /// behaves the same way.
        /// </summary>
        public static readonly DependencyProperty ImageWidthProperty =
            DependencyProperty.Register("ImageWidth", typeof(double), typeof(DeviceInfoControl));

        public double ImageWidth
        {
            get { return (double)this.GetValue(ImageWidthProperty); }
            set { this.SetValue(ImageWidthProperty, value); }
        }

        public static readonly DependencyProperty ImageHeightProperty =
            DependencyProperty.Register("ImageHeight", typeof(double), typeof(DeviceInfoControl));

        public double ImageHeight
        {
            get { return (double)this.GetValue(ImageHeightProperty); }
            set { this.SetValue(ImageHeightProperty, value); }
        }

        /// <summary>
        /// Defaults to a Thickness of 0 on all four sides.
        /// </summary>
        public static readonly DependencyProperty ImageMarginProperty =
            DependencyProperty.Register("ImageMargin", typeof(Thickness), typeof(DeviceInfoControl));
        public Thickness ImageMargin
        {
            get { return (Thickness)this.GetValue(ImageMarginProperty); }
            set { this.SetValue(ImageMarginProperty, value); }
        }

        /// <summary>
        /// Defaults to 0.0, like the other double properties here, so a value must be supplied for
        /// visible text.
        /// </summary>
        public static readonly DependencyProperty TextFontSizeProperty =
            DependencyProperty.Register("TextFontSize", typeof(double), typeof(DeviceInfoControl));
        public double TextFontSize
        {
            get { return (double)this.GetValue(TextFontSizeProperty); }
            set { this.SetValue(TextFontSizeProperty, value); }
        }

        public static readonly DependencyProperty TextMaxWidthProperty =
            DependencyProperty.Register("TextMaxWidth", typeof(double), typeof(DeviceInfoControl));
        public double TextMaxWidth
        {
            get { return (double)this.GetValue(TextMaxWidthProperty); }
            set { this.SetValue(TextMaxWidthProperty, value); }
        }

        /// <summary>
        /// Defaults to null, because string is a reference type.
        /// </summary>
        public static readonly DependencyProperty UserNameProperty =
            DependencyProperty.Register("UserName", typeof(string), typeof(DeviceInfoControl));

        public string UserName
        {
            get { return (string)this.GetValue(UserNameProperty); }
            set { this.SetValue(UserNameProperty, value); }
        }

        /// <summary>
        /// This flag and ToShowBottomUserName are independent; nothing here stops both, or neither,
        /// from being true.
        /// </summary>
        public static readonly DependencyProperty ToShowTopUserNameProperty =
            DependencyProperty.Register("ToShowTopUserName", typeof(bool), typeof(DeviceInfoControl));

        public bool ToShowTopUserName
        {
            get { return (bool)this.GetValue(ToShowTopUserNameProperty); }
            set { this.SetValue(ToShowTopUserNameProperty, value); }
        }

        public static readonly DependencyProperty ToShowBottomUserNameProperty =
            DependencyProperty.Register("ToShowBottomUserName", typeof(bool), typeof(DeviceInfoControl));

        public bool ToShowBottomUserName
        {
            get { return (bool)this.GetValue(ToShowBottomUserNameProperty); }
            set { this.SetValue(ToShowBottomUserNameProperty, value); }
        }

        /// <summary>
        /// Defaults to the AvatarType value whose underlying number is zero.
        /// </summary>
        public static readonly DependencyProperty UserAvatarProperty =
            DependencyProperty.Register("UserAvatar", typeof(AvatarType), typeof(DeviceInfoControl));

        public AvatarType UserAvatar
        {
            get { return (AvatarType)this.GetValue(UserAvatarProperty); }
            set { this.SetValue(UserAvatarProperty, value); }
        }
    }
}
