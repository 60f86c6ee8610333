using Norvomex.Share.Adapter;

namespace Norvomex.Models
{
    /// <summary>
    /// One row of the transfer list: the shared item, its direction, state, peer and progress.
    /// </summary>
    public class NorvoMexemRecord : NorvomexModelBase
    {
        public NorvoMexemInformation NorvoMexem
        {
            get { return this._norvoMexem; }
            set
            {
                if (this.Set(ref this._norvoMexem, value))
                {
                    this.CustomRaisePropertyChanged("NorvoMexem");
                }
            }
        }

        public bool IsReceive
        {
            get { return this._isReceive; }
            set
            {
                if (this.Set(ref this._isReceive, value))
                {
                    this.CustomRaisePropertyChanged("IsReceive");
                }
            }
        }

        public TransferStatesType States
        {
            get { return this._states; }
            set
            {
                if (this.Set(ref this._states, value))
                {
                    this.CustomRaisePropertyChanged("States");
                }
            }
        }

        public string DeviceName
        {
            get { return this._deviceName; }
            set
            {
                if (this.Set(ref this._deviceName, value))
                {
                    this.CustomRaisePropertyChanged("DeviceName");
                }
            }
        }

        /// <summary>
        /// The part transferred, in percent (0 to 100).
        /// </summary>
        public double TransmissionSize
        {
            get { return this._transmissionSize; }
            set
            {
                if (this.Set(ref this._transmissionSize, value))
                {
                    this.CustomRaisePropertyChanged("TransmissionSize");
                }
            }
        }

        /// <summary>
        /// Takes the item's size in bytes as the share service reports it.
        /// </summary>
        public void UpdateSize(long size)
        {
            this.NorvoMexem.Size = size;
            this.CustomRaisePropertyChanged("NorvoMexem");
        }

        /// <summary>
        /// Tells the bindings that the item's path changed, so its icon is drawn again.
        /// </summary>
        public void UpdateIcon()
        {
            this.CustomRaisePropertyChanged("NorvoMexem");
        }

        private NorvoMexemInformation _norvoMexem;
        private bool _isReceive;
        private TransferStatesType _states;
        private string _deviceName;
        private double _transmissionSize;
    }
}
