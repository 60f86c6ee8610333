/*
 * Backs a settings screen where the user picks a display name and an avatar. On construction it
 * takes the HeaderViewModel from the service locator, sets the header to no role in the ChooseRole
 * phase, and copies the header's current name and avatar into a separate ChangedUserInfo draft.
 * Edits bound to the draft do not reach the header until the SaveChangedUserInfo command copies
 * them back into the header's UserInfo and writes them to AppSetting. Avatars is a fixed list of
 * eight choices, built on first read.
 */
using System;
using System.Collections.Generic;

using CommonServiceLocator;
using Norvomex.Updater.ViewModels;

using Norvomex.Common.Log;
using Norvomex.Common.Type;
using Norvomex.Models;
using Norvomex.Common;

using GalaSoft.MvvmLight.Command;

namespace Norvomex.ViewModels
{
    public class SetupViewModel : NorvomexViewModelBase
    {
        #region Constructors

        public SetupViewModel()
        {
            this._Initialize();
        }

        #endregion

        #region Public Methods

        public override void Cleanup()
        {
            this._Cleanup();
            base.Cleanup();
        }

        #endregion

        #region Public Properties

        public HeaderViewModel HeaderViewModel
        {
            get { return this._headerViewModel; }
            private set { this._headerViewModel = value; }
        }

        /// <summary>
        /// Set returns true and raises a notification only when a different reference is assigned,
        /// and CustomRaisePropertyChanged is then called as well. Changing properties of the
        /// existing object, as _Initialize and the save command do, does not pass through this
        /// setter.
        /// </summary>
        public UserInfo ChangedUserInfo
        {
            get
            {
                return this._changedUserInfo;
            }
            set
            {
                if (this.Set<UserInfo>(ref this._changedUserInfo, value))
                {
                    this.CustomRaisePropertyChanged("ChangedUserInfo");
                }
            }
        }


        public IEnumerable<AvatarType> Avatars
        {
            get
            {
                // The list is built once on the first read and cached, so every later read returns
                // the same instance.
                if (this._avatars == null)
                {
                    this._avatars = new List<AvatarType>() {
                        AvatarType.ANDY, 
                        AvatarType.EASON,
                        AvatarType.JAMIE,
                        AvatarType.KC,
                        AvatarType.KOBE,
                        AvatarType.KOBI,
                        AvatarType.MJ,
                        AvatarType.RONALD
                    };
                }

                return this._avatars;
            }
        }

        public RelayCommand SaveChangedUserInfo
        {
            get
            {
                return this._saveChangedUserInfo ??
                    (this._saveChangedUserInfo = new RelayCommand(() =>
                    {
                        try
                        {
                            Logger.LogMethodEntry(LOGSEVERITY.DEBUG);
                        
                            // A name that is null, empty or only whitespace is replaced by the
                            // header's current name. For example, "   " turns back into the
                            // existing name. A name with text is kept exactly as typed, including
                            // any leading or trailing spaces.
                            if (string.IsNullOrEmpty(this.ChangedUserInfo.UserName) || string.IsNullOrEmpty(this.ChangedUserInfo.UserName.Trim()))
                            {
                                this.ChangedUserInfo.UserName = this.HeaderViewModel.UserInfo.UserName;
                            }
                            
                            // The header is updated before the settings are written, so the header
                            // shows the new name and avatar even if the settings step fails
                            // afterwards.
                            this.HeaderViewModel.UserInfo.UserName = this.ChangedUserInfo.UserName;
                            this.HeaderViewModel.UserInfo.AvatarType = this.ChangedUserInfo.AvatarType;
                            
                            // Both values are assigned before Save is called, so they are written
                            // together.
                            AppSetting.Default.AvatarName = this.ChangedUserInfo.UserName;
                            AppSetting.Default.AvatarType = this.ChangedUserInfo.AvatarType;
                            AppSetting.Default.Save();

                            Logger.Log(string.Format("Saved userinfo <type={0},name={1}> into settings.", this.ChangedUserInfo.AvatarType, this.ChangedUserInfo.UserName), LOGSEVERITY.DEBUG);
                            
                            Logger.LogMethodExit(LOGSEVERITY.DEBUG);
                        }
                        catch (Exception ex)
                        {
                            // Any exception is logged and swallowed, so the command never throws
                            // to the UI. Depending on where the failure happened, the header may
                            // already hold the new values.
                            Logger.LogMethodException(ex.Message, LOGSEVERITY.FATAL);
                        }
                    }));
            }
        }

        #endregion

        #region Private Methods

        private void _Initialize()
        {
            try
            {
                Logger.LogMethodEntry(LOGSEVERITY.DEBUG);

                // Role and phase on the header are reset every time a SetupViewModel is
                // constructed.
                this.HeaderViewModel = ServiceLocator.Current.GetInstance<HeaderViewModel>();
                this.HeaderViewModel.Role = ShareRole.None;
                this.HeaderViewModel.Phase = SharePhase.ChooseRole;

                // A new UserInfo is created instead of keeping a reference to the header's object.
                // This keeps the draft separate from the header until save.
                this.ChangedUserInfo = new UserInfo();
                this.ChangedUserInfo.UserName = this.HeaderViewModel.UserInfo.UserName;
                this.ChangedUserInfo.AvatarType = this.HeaderViewModel.UserInfo.AvatarType;

                Logger.LogMethodExit(LOGSEVERITY.DEBUG);
            }
            catch (Exception ex)
            {
                Logger.LogMethodException(ex.Message, LOGSEVERITY.FATAL);
            }
        }

        /// <summary>
        /// Only logs entry and exit. This view model holds nothing that needs releasing.
        /// </summary>
        private void _Cleanup()
        {
            try
            {
                Logger.LogMethodEntry(LOGSEVERITY.DEBUG);

                Logger.LogMethodExit(LOGSEVERITY.DEBUG);
            }
            catch (Exception ex)
            {
                Logger.LogMethodException(ex.Message, LOGSEVERITY.FATAL);
            }
        }

        #endregion

        #region Member Variables

        private HeaderViewModel _headerViewModel;
        private UserInfo _changedUserInfo;
        private IEnumerable<AvatarType> _avatars;
        private RelayCommand _saveChangedUserInfo;

        #endregion
    }
}
