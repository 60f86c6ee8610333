/*
 * Shows a modal message window with a given text and title and reports which of its two buttons
 * was pressed. Show builds the window, makes the application's main window its owner and blocks in
 * ShowDialog. The button handlers set DialogResult, which closes the window and becomes the value
 * Show returns.
 */
using System.Windows;
using System.Windows.Automation;
using System.Windows.Input;
using Norvomex.ViewModels;

namespace Norvomex.Views.Windows
{
    /// <summary>
    /// Interaction logic for CustomInfoWindow.xaml
    /// </summary>
    public partial class CustomInfoWindow
    {
        #region properties
        #region Private

        #region Properties

        private ReceiverViewModel _ViewModel
        {
            get { return DataContext as ReceiverViewModel; }
        }

        #endregion Properties
        #endregion Private
        #endregion properties

        #region methods

        public CustomInfoWindow(string sText, string sTitle)
        {
            InitializeComponent();

            requestQuestion.Text = sText;
            Title = sTitle;
            // Sets the window's automation name to the message, so assistive tools get the text
            // and not only the title.
            SetValue(AutomationProperties.NameProperty, requestQuestion.Text);
        }
        
        public static bool? Show(string sText, string sTitle)
        {
            var acceptRequestWindow = new CustomInfoWindow(sText, sTitle) {Owner = Application.Current.MainWindow};
            return acceptRequestWindow.ShowDialog();
        }

        #endregion methods

        #region OnEvents
        //when this window loaded
        private void OnWindowLoaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Keyboard focus goes to the OK button when the window appears. Any error here,
                // including one while setting the automation name again, is swallowed so loading
                // continues.
                Keyboard.Focus(buttonOk);
                SetValue(AutomationProperties.NameProperty, requestQuestion.Text);
            }catch {
                //nothing to do
            }
        }

        //when this window unloaded
        private void OnWindowUnloaded(object sender, RoutedEventArgs e)
        {
        }

        //When user clicked Yes
        private void OnYesButtonClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        //When user clicked No
        private void OnNoButtonClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
        #endregion OnEvents
    }
}
