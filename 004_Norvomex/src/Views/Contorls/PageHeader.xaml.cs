/*
 * Code-behind for a header control that shows a page subject, the user's info and the current
 * share role and phase, and hosts feedback, invite and settings buttons. Its five dependency
 * properties get defaults in the constructor, and values the host sets afterwards replace them.
 * The settings menu items open modal setup, history and about windows owned by the main window, or
 * a local help page. The feedback and invite buttons build mailto links and hand them to the shell
 * once CheckMailtoClient reports a handler. Failures in these handlers are logged, and the help
 * and mail paths also show a message box.
 */
using Norvomex.Assets.Strings;
using Norvomex.Common.Log;
using Norvomex.Models;
using Norvomex.Properties;
using Norvomex.ViewModels;
using Norvomex.Views.Windows;
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Norvomex.Views.Contorls
{
    using Resource = Norvomex.Assets.Strings.Resource;

    public partial class PageHeader : UserControl
    {
        #region Dependency Properties

        /// <summary>
        /// Subject is registered with a null default, but Initialize replaces it with an empty
        /// string as soon as the control is built.
        /// </summary>
        public static readonly DependencyProperty SubjectProperty = DependencyProperty.Register(
            "Subject", typeof(string), typeof(PageHeader), new PropertyMetadata(null));
        public static readonly DependencyProperty ToShowMoreFunctionsProperty = DependencyProperty.Register(
            "ToShowMoreFunctions", typeof(bool), typeof(PageHeader), new PropertyMetadata(default(bool)));
        public static readonly DependencyProperty UserInfoProperty = DependencyProperty.Register(
            "UserInfo", typeof(UserInfo), typeof(PageHeader), new PropertyMetadata(null));
        /// <summary>
        /// Phase and Role are only stored here, since no change callback is registered for either,
        /// so any visible effect they have comes from bindings to them.
        /// </summary>
        public static readonly DependencyProperty PhaseProperty = DependencyProperty.Register(
            "Phase", typeof(SharePhase), typeof(PageHeader), new PropertyMetadata(default(SharePhase)));
        public static readonly DependencyProperty RoleProperty = DependencyProperty.Register(
            "Role", typeof(ShareRole), typeof(PageHeader), new PropertyMetadata(default(ShareRole)));

        public string Subject
        {
            get { return (string)GetValue(SubjectProperty); }
            set { SetValue(SubjectProperty, value); }
        }

        public bool ToShowMoreFunctions
        {
            get { return (bool)GetValue(ToShowMoreFunctionsProperty); }
            set { SetValue(ToShowMoreFunctionsProperty, value); }
        }

        public UserInfo UserInfo
        {
            get { return (UserInfo)GetValue(UserInfoProperty); }
            set { SetValue(UserInfoProperty, value); }
        }

        public ShareRole Role
        {
            get { return (ShareRole)GetValue(RoleProperty); }
            set { SetValue(RoleProperty, value); }
        }

        public SharePhase Phase
        {
            get { return (SharePhase)GetValue(PhaseProperty); }
            set { SetValue(PhaseProperty, value); }
        }

        /// <summary>
        /// 切换View中操作按钮与moreFuctions控件的状态，用语旁白输出
        /// </summary>
        public void HideMoreFuctionsForNarrator(bool bVisible)
        {
            // Passing true puts moreFunctions into pageContainer and passing false takes it out of
            // the tree.
            if (bVisible)
            {
                // The IndexOf check keeps a repeated call with true from adding the same element
                // twice, because WPF throws when an element that already has a parent is added to
                // a panel.
                if (pageContainer.Children.IndexOf(moreFunctions) < 0)
                {
                    // Add appends, so a re-added moreFunctions becomes the last child of
                    // pageContainer, which may not be where it first sat in the layout.
                    this.pageContainer.Children.Add(this.moreFunctions);
                }
            }
            else
            {
                this.pageContainer.Children.Remove(this.moreFunctions);
            }
        }

        #endregion

        public PageHeader()
        {
            InitializeComponent();
            // Initialize runs after InitializeComponent, so the named elements already exist when
            // the defaults are set.
            Initialize();
        }

        #region Initialize

        private void Initialize()
        {
            // Each assignment gives the property a local value, which outranks style setters,
            // while values or bindings the host applies after construction still replace it.
            try
            {
                // Initialize UI components
                Subject = "";
                ToShowMoreFunctions = false;
                UserInfo = null;
                Role = ShareRole.None;
                Phase = SharePhase.ChooseRole;
            }
            catch
            {

            }
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// This runs on every Loaded event, so keyboard focus goes back to the invite-friends
        /// button each time the header is loaded again.
        /// </summary>
        private void OnControlLoaded(object sender, RoutedEventArgs e)
        {
            // Set input focus to invite friends button
            Keyboard.Focus(inviteFriends);
        }

        /// <summary>
        /// The menu is opened in code because a ContextMenu otherwise opens only on a right click.
        /// </summary>
        private void OnSettingsButtonClick(object sender, RoutedEventArgs e)
        {
            // Open settings drop down menu
            this.settings.ContextMenu.IsOpen = true;
        }

        private void OnChangeNameOrAvatarMenuItemClick(object sender, RoutedEventArgs e)
        {
            // ShowDialog blocks until the setup window closes, and Owner ties that window to the
            // main window; any failure while creating or showing it is only logged.
            try
            {
                // Open setup window to change name and avatar
                var setupWindow = new SetupWindow()
                {
                    Owner = Application.Current.MainWindow
                };
                setupWindow.ShowDialog();
            }
            catch (Exception ex)
            {
                Logger.LogMethodException(ex.Message, LOGSEVERITY.ERROR);
            }
        }

        /// <summary>
        /// This follows the same modal pattern as the setup window, for the history window.
        /// </summary>
        private void OnHistoryMenuItemClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // Open history window to show transfer history
                var historyWindow = new HistoryWindow()
                {
                    Owner = Application.Current.MainWindow
                };
                historyWindow.ShowDialog();
            }
            catch (Exception ex)
            {
                Logger.LogMethodException(ex.Message, LOGSEVERITY.ERROR);
            }
        }

        private void OnHelpMenuItemClick(object sender, RoutedEventArgs e)
        {
            // The handler first tries StartupPath\HelpPath\NorvoMexHelp.html and falls back to
            // NorvoMexHelp.html directly under StartupPath. If neither exists, it only logs a
            // warning naming the fallback path and shows nothing to the user.
            try
            {
                // View help file by default browser
                string helpFile = System.Windows.Forms.Application.StartupPath + "\\" + Resource.HelpPath + "\\NorvoMexHelp.html";
                if (File.Exists(helpFile))
                {
                    // Process.Start on a file path opens it with the program the shell associates
                    // with .html files.
                    Process.Start(helpFile);
                }
                else
                {
                    string helpFile1 = System.Windows.Forms.Application.StartupPath + "\\NorvoMexHelp.html";
                    if (File.Exists(helpFile1))
                    {
                        Process.Start(helpFile1);
                    }
                    else
                    {
                        Logger.Log("PageHeader.OnHelpMenuItemClick Help file is not exist, path = " + helpFile1, LOGSEVERITY.WARN);
                    }
                }
            }
            catch (Exception error)
            {
                // An exception here, such as no program being registered for the file, is reported
                // to the user as a missing browser and then logged.
                string caption = Resource.AppTitle;
                string message = Resource.NoBrowser;
                CustomInfoWindow.Show(message, caption);

                Logger.Log(string.Format("PageHeader.OnHelpMenuItemClick Got exception - {0}", error.Message), LOGSEVERITY.ERROR);
            }
        }

        private void OnAboutMenuItemClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // Open about window to show remind and tribute
                var aboutWindow = new AboutWindow()
                {
                    Owner = Application.Current.MainWindow
                };
                aboutWindow.ShowDialog();
            }
            catch (Exception ex)
            {
                Logger.LogMethodException(ex.Message, LOGSEVERITY.ERROR);
            }
        }

        private void OnFeedbackButtonClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // Start mail client to write feedback to developer
                if (CheckMailtoClient() == true)
                {
                    string scheme = "mailto:";
                    string address = Settings.Default.MailAdress;
                    string mailSubject = "?subject=";
                    string subjectContent = Resource.FeedBackSubjectContent;

                    string body = "&body=";
                    string bodyContent = Resource.FeedBackBodyContent;

                    // The link takes the form mailto:<address>?subject=<subject>&body=<body>,
                    // built from Settings.Default.MailAdress and the two feedback resource
                    // strings, and Process.Start passes it to the shell's mailto handler.
                    string url = scheme + address + mailSubject + subjectContent + body + bodyContent;
                    Process.Start(url);
                }
                else
                {
                    CustomInfoWindow.Show(Resource.MailClientNoInstall, Resource.AppTitle);
                }
            }
            catch (Exception error)
            {
                // A failure while starting the mail client is shown as a start error and logged.
                CustomInfoWindow.Show(Resource.MailClientStartException, Resource.AppTitle);

                Logger.Log(string.Format("PageHeader.OnFeedbackButtonClick Got exception - {0}", error.Message), LOGSEVERITY.ERROR);
            }
        }

        private void OnInviteFriendsButtonClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // Start mail client to invite friends
                if (CheckMailtoClient() == true)
                {
                    string scheme = "mailto:";
                    // The recipient is left empty, so the link begins mailto:?subject= and the
                    // user fills in the addresses in the mail client.
                    string address = "";
                    string mailSubject = "?subject=";
                    string subjectContent = Resource.InviteFriendsSubjectContent;

                    string body = "&body=";
                    // DownloadAddress and LearnMoreAddress are passed as format arguments 0 and 1
                    // to the invite body resource.
                    string bodyContent = string.Format(Resource.InviteFriendsBodyContent, Settings.Default.DownloadAddress, Settings.Default.LearnMoreAddress);

                    string url = scheme + address + mailSubject + subjectContent + body + bodyContent;
                    Process.Start(url);
                }
                else
                {
                    CustomInfoWindow.Show(Resource.MailClientNoInstall, Resource.AppTitle);
                }
            }
            catch (Exception error)
            {
                CustomInfoWindow.Show(Resource.MailClientStartException, Resource.AppTitle);

                Logger.Log(string.Format("PageHeader.OnFeedbackButtonClick Got exception - {0}", error.Message), LOGSEVERITY.ERROR);
            }
        }

        #endregion

        #region Others

        /// <summary>
        /// This returns true at once for OS version 6.2 and later; on older versions it returns
        /// true only when the key HKLM\SOFTWARE\Classes\mailto exists.
        /// </summary>
        private bool CheckMailtoClient()
        {
            try
            {
                // Check wether mailto client installed or not
                var wOsVersion = Environment.OSVersion.Version;
                var vWin8 = new System.Version("6.2");
                // For example, version 6.1 compares below 6.2 and goes on to the registry check,
                // while 10.0 returns true without it.
                if (wOsVersion.CompareTo(vWin8) >= 0) // For win8 and above, a default mail client is must requirement
                {
                    return true;
                }
                else
                {
                    var mailtoKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Classes\mailto");
                    if (mailtoKey != null)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            catch (Exception)
            {
                // Any exception, such as being denied access to the registry, counts as no mail
                // client, so callers show the not-installed message.
                return false;
            }
        }

        #endregion
    }
}
