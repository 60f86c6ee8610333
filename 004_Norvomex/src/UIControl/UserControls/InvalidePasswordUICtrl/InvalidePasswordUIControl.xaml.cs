/*
 * Code-behind for a XAML user control that only loads its markup through InitializeComponent and
 * holds no state.
 */
using System.Windows;
using System.Windows.Controls;

namespace Norvomex.UIControl.UserControls.InvalidePasswordUICtrl
{
    /// <summary>
    /// InvalidePasswordUIControl.xaml 的交互逻辑
    /// </summary>
    public partial class InvalidePasswordUIControl : UserControl
    {
        public InvalidePasswordUIControl()
        {
            InitializeComponent();
        }
    }
}
