/*
 * Pairs a target device with a password and exposes that password's strength.
 */
using GalaSoft.MvvmLight;
using Norvomex.Foundation.Core;
using Norvomex.Foundation.Helper;

namespace Norvomex.Model
{
    public class SecureInfo : ObservableObject
    {
        public CoreDevice TargetDevice
        {
            get;
            set;
        }

        private string _Password;
        public string Password
        {
            get
            {
                return _Password;
            }
            set
            {
                // Each real password change also announces SecureLevel. SecureLevel is recomputed
                // from PasswordValidition.GetStrengthLevel on every read rather than stored.
                if (Set(ref _Password, value))
                {
                    RaisePropertyChanged("SecureLevel");
                }
            }
        }
        public PasswordStrengthLevel SecureLevel
        {
            get
            {
                return PasswordValidition.GetStrengthLevel(Password);
            }
        }
    }
}
