/*
 * Shows a hover hint beside the buttons of a capture toolbar. The constructor builds one Popup in
 * code and leaves it closed. Each button's MouseEnter moves that popup next to the mouse pointer,
 * fills in the button's Tag text and opens it, and MouseLeave closes it.
 */
using DevCapture;
using DevCapture.UserControl;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using Norvomex.UIControl.Common;

namespace Norvomex.UIControl.UserControls.CaptureScreen
{
    /// <summary>
    /// CaptureBar.xaml 的交互逻辑
    /// </summary>
    public partial class CaptureBar : UserControl
    {
        /// <summary>
        /// One popup is shared by every button wired to these handlers, so only one hint shows at a
        /// time.
        /// </summary>
        private Popup tips;
        private TextBlock tipsTxt;
        public CaptureBar()
        {
            InitializeComponent();
            tips = new Popup() ;
            Grid g = new Grid();
            tipsTxt = new TextBlock();
            tipsTxt.FontSize = 12;
            tipsTxt.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            tipsTxt.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            tipsTxt.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(67,56,3));
            tipsTxt.Margin = new Thickness(8,3,8,3);
            g.Children.Add(tipsTxt);
            g.Background = new SolidColorBrush(Color.FromRgb(243,236,201));
            tips.Child = g;
            tips.IsOpen = false;
        }

      

        private void btn_save_MouseEnter(object sender, MouseEventArgs e)
        {
            DevCapture.Win32.PCURSORINFO curPos;
            // The struct's size is set before Win32 is asked to fill in the cursor info.
            curPos.cbSize = System.Runtime.InteropServices.Marshal.SizeOf(typeof(DevCapture.Win32.PCURSORINFO));
            DevCapture.Win32.GetCursorInfo(out curPos);
            tips.HorizontalOffset = curPos.ptScreenPos.X;
            tips.VerticalOffset = curPos.ptScreenPos.Y + 20;
            // Near the bottom edge the hint moves from 20 below the pointer to 30 above it. With a
            // screen height of 1080 and the pointer at y 1050, 1070 + 20 exceeds 1080, so the
            // offset becomes 1020.
            if (tips.VerticalOffset + 20 > System.Windows.SystemParameters.PrimaryScreenHeight)
            {
                tips.VerticalOffset -= 50;
            }
            // The text is the sender's Tag, so each Button wired here shows its own hint.
            tipsTxt.Text = (sender as Button).Tag.ToString();
            tips.IsOpen = true;
        }

        private void btn_save_MouseLeave(object sender, MouseEventArgs e)
        {
            tips.IsOpen = false;
        }
    }
}
