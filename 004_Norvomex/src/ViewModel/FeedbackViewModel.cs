/*
 * Holds a feedback text, a contact and a level bound from the view. On Submit it posts the text
 * and contact, then reports the outcome through Messenger.Default tokens that MainWindow turns
 * into a success or failure tips dialog; Level is not sent.
 */
using System;
using System.Windows;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using NLog;
using Norvomex.Helper;
using Norvomex.Model;
using Norvomex.Foundation.Core;
using Norvomex.Foundation.Metrics;

namespace Norvomex.ViewModel
{
    public class FeedbackViewModel : ViewModelBase
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// The injected messenger goes to the base class, while Submit sends its results on
        /// Messenger.Default.
        /// </summary>
        public FeedbackViewModel(IMessenger messenger) : base(messenger)
        {
        }

        private int _Level;
        public int Level
        {
            get
            {
                return this._Level;
            }
            set
            {
                // Set raises PropertyChanged only when the value actually changes; Contact and
                // Feedback work the same way.
                this.Set(nameof(Level), ref this._Level, value);
            }
        }

        private string _Contact;
        public string Contact
        {
            get
            {
                return this._Contact;
            }
            set
            {
                this.Set(nameof(Contact), ref this._Contact, value);
            }
        }

        private string _Feedback;
        public string Feedback
        {
            get
            {
                return this._Feedback;
            }
            set
            {
                this.Set(nameof(Feedback), ref this._Feedback, value);
            }
        }

        private RelayCommand _Submit;
        public RelayCommand Submit
        {
            get
            {
                return _Submit ?? (_Submit = new RelayCommand(() =>
                {
                    try
                    {
                        // Null or empty feedback does nothing at all: nothing is posted and no
                        // token is sent, so no dialog appears.
                        if (!string.IsNullOrEmpty(Feedback))
                        {
                            // Without a connection the fail token is sent and nothing is posted;
                            // with one, success is sent once PostFeedback returns without
                            // throwing.
                            if (InternetConnctionHelper.IsInternetConnctionAvailable())
                            {
                                UserFeedBacks.Instance.PostFeedback(Feedback, Contact);
                                GalaSoft.MvvmLight.Messaging.Messenger.Default.Send<string>("", "Feedback_Success_Token");
                            }
                            else
                            {
                                GalaSoft.MvvmLight.Messaging.Messenger.Default.Send<string>(null, "Feedback_Fail_Token");
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any exception, from the connection check or from the post, is logged and
                        // reported as a failure.
                        Logger.Error(ex, "Submit fail.");
                        GalaSoft.MvvmLight.Messaging.Messenger.Default.Send<string>(null, "Feedback_Fail_Token");
                    }
                }));
            }
        }

    }
}
