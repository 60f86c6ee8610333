using System;

using Norvomex.Common;
using Norvomex.Common.Log;
using Norvomex.Models;
using Norvomex.Updater.ViewModels;

namespace Norvomex.ViewModels
{
    /// <summary>
    /// The page header's state: the role and phase shown by the navigators and the local user's
    /// name and avatar, loaded from the saved settings.
    /// </summary>
    public class HeaderViewModel : NorvomexViewModelBase
    {
        #region Constructors

        public HeaderViewModel()
        {
            try
            {
                Logger.LogMethodEntry(LOGSEVERITY.DEBUG);

                this.UserInfo = new UserInfo()
                {
                    UserName = string.IsNullOrEmpty(AppSetting.Default.AvatarName) ? Environment.MachineName : AppSetting.Default.AvatarName,
                    AvatarType = AppSetting.Default.AvatarType
                };

                Logger.LogMethodExit(LOGSEVERITY.DEBUG);
            }
            catch (Exception ex)
            {
                Logger.LogMethodException(ex.Message, LOGSEVERITY.ERROR);
            }
        }

        #endregion

        #region Public Properties

        public ShareRole Role
        {
            get { return this._role; }
            set
            {
                if (this.Set<ShareRole>(ref this._role, value))
                {
                    this.CustomRaisePropertyChanged("Role");
                }
            }
        }

        public SharePhase Phase
        {
            get { return this._phase; }
            set
            {
                if (this.Set<SharePhase>(ref this._phase, value))
                {
                    this.CustomRaisePropertyChanged("Phase");
                }
            }
        }

        public UserInfo UserInfo
        {
            get { return this._userInfo; }
            set
            {
                if (this.Set<UserInfo>(ref this._userInfo, value))
                {
                    this.CustomRaisePropertyChanged("UserInfo");
                }
            }
        }

        #endregion

        #region Member Variables

        private ShareRole _role;
        private SharePhase _phase;
        private UserInfo _userInfo;

        #endregion
    }
}
