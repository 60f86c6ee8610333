using Norvomex.Common.Type;

namespace Norvomex.Models
{
    /// <summary>
    /// The local user's name and avatar, as shown in the page header.
    /// </summary>
    public class UserInfo : NorvomexModelBase
    {
        public string UserName
        {
            get { return this._userName; }
            set
            {
                if (this.Set(ref this._userName, value))
                {
                    this.CustomRaisePropertyChanged("UserName");
                }
            }
        }

        public AvatarType AvatarType
        {
            get { return this._avatarType; }
            set
            {
                if (this.Set(ref this._avatarType, value))
                {
                    this.CustomRaisePropertyChanged("AvatarType");
                }
            }
        }

        private string _userName;
        private AvatarType _avatarType;
    }
}
