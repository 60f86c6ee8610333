using System.Reflection;
using System.Windows;
using System.Windows.Input;
using Norvomex.Assets.Strings;

namespace Norvomex.Views.Windows
{
    using Resource = Norvomex.Assets.Strings.Resource;

    /// <summary>
    /// Interaction logic for AboutWindow.xaml
    /// </summary>
    public partial class AboutWindow
    {
        #region constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="AboutWindow"/> class.
        /// </summary>
        public AboutWindow()
        {
            InitializeComponent();
            version.Text = Resource.Version + " " + Assembly.GetExecutingAssembly().GetName().Version;
        }

        #endregion constructors
        #region methods
        private void aboutWindow_KeyUp(object sender, KeyEventArgs e)
        {
            // Escape closes the window on key release, and all other keys are ignored.
            if (e.Key == Key.Escape)
            {
                Close();
            }
        }

        #endregion methods
    }
}
