/*
 * Code-behind for a XAML user control whose constructor only calls InitializeComponent, with no
 * other logic or state.
 */
using System.Windows;
using System.Windows.Controls;

namespace Norvomex.UIControl.UserControls.VideoGuideHelpNoticeUICtrl
{
    /// <summary>
    /// VideoGuideHelpNoticeUIControl.xaml 的交互逻辑
    /// </summary>
    public partial class VideoGuideHelpNoticeUIControl : UserControl
    {
        public VideoGuideHelpNoticeUIControl()
        {
            InitializeComponent();
        }
    }
}
