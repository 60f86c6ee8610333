/*
 * Code-behind for a XAML user control whose constructor only loads its markup through
 * InitializeComponent, with no further logic or state.
 */
using System.Windows;
using System.Windows.Controls;

namespace Norvomex.UIControl.UserControls.DefaultPasswordHelpNoiceUICtrl
{
    /// <summary>
    /// DefaultPasswordHelpNoiceUIControl.xaml 的交互逻辑
    /// </summary>
    public partial class DefaultPasswordHelpNoiceUIControl : UserControl
    {
        public DefaultPasswordHelpNoiceUIControl()
        {
            InitializeComponent();
        }
    }

}
