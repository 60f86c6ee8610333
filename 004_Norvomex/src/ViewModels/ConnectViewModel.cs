using Norvomex.Models;
using Norvomex.Updater.ViewModels;

namespace Norvomex.ViewModels
{
    /// <summary>
    /// The peer chosen to connect to and the state of that connection.
    /// </summary>
    public class ConnectViewModel : NorvomexViewModelBase
    {
        #region Public Methods

        public override void Cleanup()
        {
            this.ResetStatusAndData();
            base.Cleanup();
        }

        /// <summary>
        /// Forgets the target, so the next session starts with no device chosen.
        /// </summary>
        public void ResetStatusAndData()
        {
            this.TargetDevice = null;
            this.Status = ConnectionStatus.Disconnected;
        }

        #endregion

        #region Public Properties

        public Device TargetDevice
        {
            get { return this._targetDevice; }
            set
            {
                if (this.Set<Device>(ref this._targetDevice, value))
                {
                    this.CustomRaisePropertyChanged("TargetDevice");
                }
            }
        }

        public ConnectionStatus Status
        {
            get { return this._status; }
            set
            {
                if (this.Set<ConnectionStatus>(ref this._status, value))
                {
                    this.CustomRaisePropertyChanged("Status");
                }
            }
        }

        #endregion

        #region Member Variables

        private Device _targetDevice;
        private ConnectionStatus _status = ConnectionStatus.Disconnected;

        #endregion
    }
}
