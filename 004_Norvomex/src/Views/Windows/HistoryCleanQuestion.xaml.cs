using System.Windows;
using System.Windows.Automation;
using System.Windows.Input;
using Norvomex.ViewModels;

namespace Norvomex.Views.Windows
{
    /// <summary>
    /// Interaction logic for HistoryCleanQuestionWindow.xaml
    /// </summary>
    public partial class HistoryCleanQuestionWindow
    {
        #region properties
        #region Private

        private ReceiverViewModel _ViewModel
        {
            get { return DataContext as ReceiverViewModel; }
        }

        #endregion Private
        #endregion properties
        #region constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="HistoryCleanQuestionWindow"/> class.
        /// </summary>
        public HistoryCleanQuestionWindow()
        {
            InitializeComponent();
        }
        #endregion constructors

        #region OnEvents
        //when this window loaded
        private void OnWindowLoaded(object sender, RoutedEventArgs e)
        {
            // Errors here are swallowed so the question still shows if focusing or naming fails.
            try
            {
                // Focus starts on No, so a keyboard user must move to Yes on purpose before
                // agreeing to clear history.
                Keyboard.Focus(buttonNo);
                SetValue(AutomationProperties.NameProperty, clearAllRecordsQuestion.Text);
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
            // Setting DialogResult closes the window and makes ShowDialog return true.
            DialogResult = true;
        }

        //When user clicked No
        private void OnNoButtonClick(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the window, and ShowDialog returns false, the same
            // result as closing the window.
            DialogResult = false;
        }

        #endregion OnEvents
    }
}
