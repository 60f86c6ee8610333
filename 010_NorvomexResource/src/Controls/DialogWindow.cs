using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Norvomex.Resource.Controls
{
    /// <summary>
    /// The client's dialog window: no system chrome, a title bar that drags the window and a close
    /// button. Its template is in Themes/Generic.xaml.
    /// </summary>
    [TemplatePart(Name = "PART_TitleBar", Type = typeof(FrameworkElement))]
    [TemplatePart(Name = "PART_CloseButton", Type = typeof(Button))]
    public class DialogWindow : Window
    {
        static DialogWindow()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DialogWindow), new FrameworkPropertyMetadata(typeof(DialogWindow)));
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            var titleBar = GetTemplateChild("PART_TitleBar") as FrameworkElement;
            if (titleBar != null)
            {
                titleBar.MouseLeftButtonDown += OnTitleBarMouseLeftButtonDown;
            }
            var closeButton = GetTemplateChild("PART_CloseButton") as Button;
            if (closeButton != null)
            {
                closeButton.Click += (sender, e) => OnWindowClosing(sender, e);
            }
        }

        /// <summary>
        /// Called when the close button is clicked. Setting <c>e.Handled</c> before the base call
        /// keeps the window open; otherwise the window closes.
        /// </summary>
        protected virtual void OnWindowClosing(object sender, RoutedEventArgs e)
        {
            if (!e.Handled)
            {
                Close();
            }
        }

        private void OnTitleBarMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ButtonState == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }
    }
}
