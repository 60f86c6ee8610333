/*
 * Feedback form dialog that enables Submit only while the feedback text is not empty. The window
 * closes itself when a string message arrives under "Feedback_Close_Token". The messenger
 * registration is made on the first load and removed on unload, where both input fields are also
 * cleared.
 */
using System.Windows;
using System.Windows.Controls;
using Norvomex.Resource.Controls;

namespace Norvomex.View
{
    /// <summary>
    /// FeedbackWindow.xaml 的交互逻辑
    /// </summary>
    public partial class FeedbackWindow : DialogWindow
    {
        public FeedbackWindow()
        {
            InitializeComponent();
            this.Unloaded += FeedbackWindow_Unloaded;

            this.Loaded += FeedbackWindow_Loaded;
        }

        void FeedbackWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Detaching on the first load means the registration is made once per window.
            this.Loaded -= FeedbackWindow_Loaded;
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Register<string>(this, "Feedback_Close_Token", message =>
            {
                // The close is queued on the UI thread, because the message may be sent from
                // another thread.
                GalaSoft.MvvmLight.Threading.DispatcherHelper.CheckBeginInvokeOnUI(() =>
                {
                    this.Close();
                });
            });
        }

        void FeedbackWindow_Unloaded(object sender, RoutedEventArgs e)
        {
            this.Unloaded -= FeedbackWindow_Unloaded;
            // The text handler is detached before the fields are cleared, so clearing does not
            // toggle the Submit button.
            FeedbackContent.TextChanged -= FeedbackContent_TextChanged;
            FeedbackContent.Text = Email.Text = "";
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Unregister<string>(this, "Feedback_Close_Token");
        }

        private void FeedbackContent_TextChanged(object sender, TextChangedEventArgs e)
        {
            SubmitBtn.IsEnabled = !string.IsNullOrEmpty(FeedbackContent.Text);
        }
    }
}
