using System.Windows;
using System.Windows.Controls;

namespace Norvomex.Resource.Controls
{
    /// <summary>
    /// A page of the client's main window: a title bar with minimize and close buttons, the page
    /// content, and a side panel (the extend page) shown while <see cref="ShowExtendPage"/> is true.
    /// Its template is in Themes/Generic.xaml.
    /// </summary>
    [TemplatePart(Name = "PART_MinimizeButton", Type = typeof(Button))]
    [TemplatePart(Name = "PART_CloseButton", Type = typeof(Button))]
    [TemplatePart(Name = "PART_ExtendPageCloseButton", Type = typeof(Button))]
    public class NorvoMexPage : Page
    {
        public static readonly DependencyProperty ShowExtendPageProperty = DependencyProperty.Register(
            "ShowExtendPage", typeof(bool), typeof(NorvoMexPage),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnShowExtendPageChanged));

        public static readonly DependencyProperty ExtendPageProperty = DependencyProperty.Register(
            "ExtendPage", typeof(object), typeof(NorvoMexPage), new PropertyMetadata(null));

        static NorvoMexPage()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(NorvoMexPage), new FrameworkPropertyMetadata(typeof(NorvoMexPage)));
        }

        /// <summary>
        /// Whether the side panel is shown; setting it to false closes the panel and calls
        /// <see cref="OnExtendPageClosed"/>.
        /// </summary>
        public bool ShowExtendPage
        {
            get { return (bool)GetValue(ShowExtendPageProperty); }
            set { SetValue(ShowExtendPageProperty, value); }
        }

        /// <summary>
        /// The content of the side panel.
        /// </summary>
        public object ExtendPage
        {
            get { return GetValue(ExtendPageProperty); }
            set { SetValue(ExtendPageProperty, value); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            var minimizeButton = GetTemplateChild("PART_MinimizeButton") as Button;
            if (minimizeButton != null)
            {
                minimizeButton.Click += (sender, e) =>
                {
                    Window window = Window.GetWindow(this);
                    if (window != null)
                    {
                        window.WindowState = WindowState.Minimized;
                    }
                };
            }
            var closeButton = GetTemplateChild("PART_CloseButton") as Button;
            if (closeButton != null)
            {
                closeButton.Click += (sender, e) => OnClosing(sender, e);
            }
            var extendPageCloseButton = GetTemplateChild("PART_ExtendPageCloseButton") as Button;
            if (extendPageCloseButton != null)
            {
                extendPageCloseButton.Click += (sender, e) => ShowExtendPage = false;
            }
        }

        /// <summary>
        /// Called when the page's close button is clicked. Setting <c>e.Handled</c> before the
        /// base call cancels; otherwise the window that hosts the page closes.
        /// </summary>
        protected virtual void OnClosing(object sender, RoutedEventArgs e)
        {
            if (!e.Handled)
            {
                Window window = Window.GetWindow(this);
                if (window != null)
                {
                    window.Close();
                }
            }
        }

        /// <summary>
        /// Called after the side panel has been closed.
        /// </summary>
        protected virtual void OnExtendPageClosed()
        {
        }

        private static void OnShowExtendPageChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(bool)e.NewValue)
            {
                ((NorvoMexPage)d).OnExtendPageClosed();
            }
        }
    }
}
