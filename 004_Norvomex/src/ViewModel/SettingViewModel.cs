/*
 * Backs the settings screen. It loads the device's avatar, name, save path, metrics consent and
 * secured flag into bindable properties, lets the user edit them, and on Save writes them back to
 * the local device, the configuration store and the user settings. Save also decides whether the
 * hosted network must be restarted, which it does on a pool thread through DiscoverViewModel, and
 * whether a language change needs an application restart. Each command is created on first access
 * and then cached. Path selection and the help notice are passed to the view through the messenger
 * and a shared notice control, and the language list is filled once in the constructor.
 */
using Microsoft.Win32;
using CommonServiceLocator;
using NLog;
using Norvomex.Foundation.Core;
using Norvomex.Foundation.Entity;
using Norvomex.Foundation.Helper;
using Norvomex.Foundation.Interface;
using Norvomex.Foundation.Metrics;
using Norvomex.Foundation.Native;
using Norvomex.Helper;
using Norvomex.Model;
using Norvomex.Resource;
using Norvomex.View;
using Norvomex.View.Widget;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using Application = System.Windows.Application;
using Button = System.Windows.Controls.Button;
using Norvomex.UIControl.UserControls;
using DefaultPasswordHelpNoiceUICtrl = Norvomex.UIControl.UserControls.DefaultPasswordHelpNoiceUICtrl;

namespace Norvomex.ViewModel
{
    using MetricsCollection = Norvomex.Foundation.Metrics.MetricsCollection;
    public class SettingViewModel : ViewModelBase
    {
        private string _DefaultHotspotPassword = string.Empty;
        /// <summary>
        /// Holds the configured consent as it was at construction. Load refreshes it, and Save
        /// compares it against the configuration to detect a change.
        /// </summary>
        private bool _IsCollectMetrics = ConfigurationManager.CurrentConfiguration.IsCollectMetrics;
        private ObservableCollection<LanguageInfoModel> _LanguageCollection = new ObservableCollection<LanguageInfoModel>();
        private LanguageInfoModel _SelectedLanguageInfo = new LanguageInfoModel();

        #region sys setting

        private static readonly NLog.Logger Logger = LogManager.GetCurrentClassLogger();
        #endregion

        public SettingViewModel( CoreLocalDevice localDevice,IManageNetwork manageNetwork, IMessenger messenger):base(messenger)
        {
            LocalDevice = localDevice;
            ManageNetwork = manageNetwork;

            // Fills LanguageCollection. Each call appends, so calling it a second time would list
            // every language twice.
            GetLanguagesCollection();
        }

        private CoreLocalDevice LocalDevice
        {
            get;
            set;
        }

        private IManageNetwork ManageNetwork
        {
            get;
            set;
        }

        /// <summary>
        /// Yields the eight avatars in a fixed order, and each enumeration produces a new sequence.
        /// </summary>
        public IEnumerable<CoreAvatar> Avatars
        {
            get
            {
                yield return CoreAvatar.Avatar01;
                yield return CoreAvatar.Avatar02;
                yield return CoreAvatar.Avatar03;
                yield return CoreAvatar.Avatar04;
                yield return CoreAvatar.Avatar05;
                yield return CoreAvatar.Avatar06;
                yield return CoreAvatar.Avatar07;
                yield return CoreAvatar.Avatar08;
            }
        }

        private string _Name;
        public string Name
        {
            get
            {
                return _Name;
            }
            set
            {
                // An invalid name is rejected by throwing. _Name then keeps its previous value and
                // no change notification is raised.
                if (!DeviceNameHelper.IsValidition(value))
                {
                    throw new ApplicationException();
                }
                else
                {
                    Set("Name", ref _Name, value);
                }
            }
        }

        private CoreAvatar _Avatar;
        public CoreAvatar Avatar
        {
            get
            {
                return _Avatar;
            }
            set
            {
                Set("Avatar", ref _Avatar, value);
            }
        }

        private string _SavePath;
        public string SavePath
        {
            get
            {
                return _SavePath;
            }
            set
            {
                Set("SavePath", ref _SavePath, value);
            }
        }

        public bool IsCollectMetrics
        {
            get
            {
                return _IsCollectMetrics;
            }
            set
            {
                Set("IsCollectMetrics", ref _IsCollectMetrics, value);
            }
        }

        public ObservableCollection<LanguageInfoModel> LanguageCollection
        {
            get
            {
                return _LanguageCollection;
            }
            set
            {
                Set("LanguageCollection", ref _LanguageCollection, value);
            }
        }

        private CoreSecurityTransferMode _SecurityTransferMode;
        public CoreSecurityTransferMode SecurityTransferMode
        {
            get
            {
                return _SecurityTransferMode;
            }
            set
            {
                Set("SecurityTransferMode", ref _SecurityTransferMode, value);
            }
        }

        private bool _IsSecured;
        public bool IsSecured
        {
            get
            {
                return _IsSecured;
            }
            set
            {
                Set("IsSecured", ref _IsSecured, value);
            }
        }

        private string _TempPassword;
        public string TempPassword
        {
            get
            {
                return _TempPassword;
            }
            set
            {
                Set("TempPassword", ref _TempPassword, value);
                // Sent on every assignment, even when the value is unchanged, because it runs
                // after Set regardless of Set's result.
                MessengerInstance.Send<bool>(true, "TempPasswordChanged");
            }
        }

        public string DefaultHotspotPassword
        {
            get
            {
                // Computed from the hotspot SSID on first read and cached. An empty result is
                // computed again on the next read.
                if (string.IsNullOrEmpty(_DefaultHotspotPassword))
                {
                    _DefaultHotspotPassword = HotspotSSIDHelper.GetHotSpotPassWord(CoreLocalDevice.Instance.GetNorvomexHotspotSSID(CoreLocalDevice.HotspotPwdType.MD5Format));
                }
                return _DefaultHotspotPassword;
            }
        }

        public LanguageInfoModel SelectedLanguageInfo
        {
            get
            {
                return _SelectedLanguageInfo;
            }

            set
            {
                Set("SelectedLanguageInfo", ref _SelectedLanguageInfo, value);
            }
        }

        private string _SelectedLanguageDisplayName;
        public string SelectedLanguageDisplayName
        {
            get
            {
                return _SelectedLanguageDisplayName;
            }

            set
            {
                Set("SelectedLanguageDisplayName", ref _SelectedLanguageDisplayName, value);
            }
        }

        #region relay cmd
        private RelayCommand _Load;
        public RelayCommand Load
        {
            get
            {
                // Copies the current device and configuration values into the editable properties.
                // The Name setter can throw on an invalid stored name. The catch then logs the
                // error, and SavePath, IsCollectMetrics and IsSecured keep their previous values.
                return this._Load ?? (this._Load = new RelayCommand(() => 
                {
                    try
                    {
                        Avatar = LocalDevice.Avatar;
                        Name = LocalDevice.Name;
                        SavePath = ConfigurationManager.CurrentConfiguration.SavePath;
                        IsCollectMetrics = ConfigurationManager.CurrentConfiguration.IsCollectMetrics;
                        IsSecured = LocalDevice.IsSecured;
                    }
                    catch (Exception e)
                    {
                        Logger.Error(e, "Load fail.");
                    }
                }));
            }
        }

        private RelayCommand _Save;
        public RelayCommand Save
        {
            get
            {
                // Save can only execute while Name is non-empty.
                return this._Save ?? (this._Save = new RelayCommand(() => 
                {
                    try
                    {
                        DiscoverViewModel discoverVM = ServiceLocator.Current.GetInstance<DiscoverViewModel>();
                        // Must be computed before LocalDevice is updated below. Afterwards Avatar
                        // and Name would always match, and the restart would never be triggered. A
                        // password change is judged against the discover view model's current
                        // network password.
                        bool restartHotspot = LocalDevice.Avatar != Avatar || LocalDevice.Name != Name || TempPassword != discoverVM.PersonalNetworkPWD;

                        LocalDevice.Avatar = Avatar;
                        LocalDevice.Name = Name;
                        ConfigurationManager.CurrentConfiguration.SavePath = SavePath;
                        if (restartHotspot)
                        {
                            // Runs off the UI thread because the polling below can block for about
                            // ten seconds.
                            ThreadPool.QueueUserWorkItem((s) =>
                            {
                                ManageNetwork.StopHostedNetwork();
                                int i = 0;
                                // Polls at most 100 times, 100 ms apart, until the hosted network
                                // is no longer active. For example, if it stops after the third
                                // check, the wait is about 300 ms. When the polling runs out, the
                                // restart is still attempted.
                                while (i++ < 100)
                                {
                                    if (ManageNetwork.GetHostedNetworkStatus() != NativeMethods.WlanHostedNetworkState.wlan_hosted_network_active)
                                        break;
                                    Thread.Sleep(100);
                                }
                                // Restarts the access point with the new password, but only if the
                                // command allows it for that value.
                                if (discoverVM.RestartSoftAP.CanExecute(TempPassword))
                                {
                                    discoverVM.RestartSoftAP.Execute(TempPassword);
                                }

                            });
                        }

                        // Metrics collection is notified only on an actual change, and before the
                        // configuration value is updated.
                        if (ConfigurationManager.CurrentConfiguration.IsCollectMetrics != IsCollectMetrics)
                        {
                            MetricsCollection.GetMetricsInstance().MetricStatusChange(IsCollectMetrics);
                            ConfigurationManager.CurrentConfiguration.IsCollectMetrics = IsCollectMetrics;
                        }

                        LocalDevice.IsSecured = IsSecured;
                        // The password is stored encrypted, and the whole configuration is then
                        // persisted once after all fields are set.
                        ConfigurationManager.CurrentConfiguration.Contrasenya = HotspotSSIDHelper.EncryptDES(TempPassword);
                        ConfigurationManager.Save();

                        #region save settings core profile

                        // LeftTag is the lower-case IETF tag built in CombineLanguageItem. A value
                        // that differs from the stored culture string means the user picked
                        // another language.
                        if (SelectedLanguageInfo.LeftTag != Norvomex.Properties.Settings.Default.CultureInfoStr)
                        {
                            Norvomex.Properties.Settings.Default.CultureInfoStr = SelectedLanguageInfo.LeftTag;
                            Norvomex.Properties.Settings.Default.Save();

                            //to resform the full ui , restart the app
                            ViewLocator.ConfirmLanguageWindow.Window.Owner = System.Windows.Application.Current.MainWindow;
                            // The handler relaunches the application and then kills the current
                            // process, so the newly saved culture applies to the whole UI.
                            ViewLocator.ConfirmLanguageWindow.Window.Restart += () =>
                            {
                                System.Windows.Forms.Application.Restart();
                                System.Diagnostics.Process.GetCurrentProcess().Kill();
                            };
                            ViewLocator.ConfirmLanguageWindow.Window.ShowDialog();
                        }

                        #endregion
                    }
                    catch (Exception e)
                    {
                        // Any failure skips the remaining steps, and the writes made before it
                        // stay applied.
                        Logger.Error(e, "Save fail.");
                    }
                }, () => !string.IsNullOrEmpty(Name)));
            }
        }

        /// <summary>
        /// application restart
        /// </summary>
        private void ResertSystem()
        {
            Assembly entry = Assembly.GetEntryAssembly();
            Process.Start(Directory.GetCurrentDirectory() + "/NorvoMex.exe");
        }

        private RelayCommand _SetPath;
        public RelayCommand SetPath
        {
            get
            {
                return this._SetPath ?? (this._SetPath = new RelayCommand(() => 
                {
                    // The view receives the current save path under SetPathToken and calls back
                    // with the chosen path. A null or empty result leaves SavePath unchanged.
                    NotificationMessageAction<string> msg = new NotificationMessageAction<string>(this, _SavePath, (path) =>
                    {
                        if (!System.String.IsNullOrEmpty(path))
                            SavePath = path;
                    });
                    MessengerInstance.Send<NotificationMessageAction<string>>(msg, "SetPathToken");
                }));
            }
        }

        private RelayCommand<object> _HelpNoticeMouseEnter;
        public RelayCommand<object> HelpNoticeMouseEnter
        {
            get
            {
                return this._HelpNoticeMouseEnter ?? (this._HelpNoticeMouseEnter = new RelayCommand<object>((o) => 
                {
                    Button btnA = o as Button;
                    if(btnA != null)
                    {
                        // Subtracting the mouse position within the button from its screen
                        // position gives the button's top-left corner on screen. For example, a
                        // mouse at (10,5) in the button and at (510,305) on screen gives
                        // (500,300), so the notice is shown at (462,294).
                        Point pMouse = Mouse.GetPosition(btnA);
                        Point pNew = btnA.PointToScreen(pMouse);
                    
                        DefaultPasswordHelpNoiceUICtrl.DefaultPasswordHelpNoiceBox.ShowDefaultPasswordHelpNoice(pNew.X - pMouse.X - 38, pNew.Y - pMouse.Y - 6);
                    }
                }, (o) =>
                {
                    // The command can execute only with a non-null parameter, and a parameter that
                    // is not a Button does nothing.
                    if (o != null)
                        return true;
                    else
                        return false;
                }));
            }
        }

        private RelayCommand _HelpNoticeMouseLeave;
        public RelayCommand HelpNoticeMouseLeave
        {
            get
            {
                return this._HelpNoticeMouseLeave ?? (this._HelpNoticeMouseLeave = new RelayCommand(() => 
                {
                    DefaultPasswordHelpNoiceUICtrl.DefaultPasswordHelpNoiceBox.HideDefaultPasswordHelpNoice();
                }));
            }
        }
        #endregion

        /// <summary>
        /// Set raises PropertyChanged only when the value differs, so the value with a trailing
        /// space forces a notification before the default is restored. This bypasses the
        /// TempPassword setter, so no TempPasswordChanged message is sent.
        /// </summary>
        public void ManualNotifyTempPassword()
        {
            //to set wifi ui state
            Set("TempPassword", ref _TempPassword, DefaultHotspotPassword + " ");
            //back to default wifi id
            Set("TempPassword", ref _TempPassword, DefaultHotspotPassword);

        }

        public void GetLanguagesCollection()
        {
            foreach (string cultureName in Norvomex.ViewModel.Consts.LanguageStrConst)
            {
                LanguageCollection.Add(CombineLanguageItem(cultureName));
            }
        }

        private Norvomex.Model.LanguageInfoModel CombineLanguageItem(string cultureName)
        {
            // The name is trimmed and lower-cased before lookup. An unknown culture name throws
            // CultureNotFoundException, which the constructor's call does not catch.
            CultureInfo cultureInfo = new CultureInfo(cultureName.ToLower().Trim());
            return new Model.LanguageInfoModel()
            {
                LeftTag = cultureInfo.IetfLanguageTag.ToLower().Trim(),
                DisplayName = cultureInfo.NativeName,
            };
        }
    }
}
