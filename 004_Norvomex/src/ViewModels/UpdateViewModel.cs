/*
 * Holds a single integer progress value for an update screen and raises change notifications only
 * when the value actually changes.
 */
using Norvomex.Updater.ViewModels;
using Norvomex.Share.Adapter;

using GalaSoft.MvvmLight.Command;

namespace Norvomex.ViewModels
{
    public class UpdateViewModel : NorvomexViewModelBase
    {
        #region Constructors
        public UpdateViewModel()
        {
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// No range is enforced; any int is stored and notified.
        /// </summary>
        public int CurrentProgress
        {
            get 
            { 
                return this._currentProgress; 
            }
            set
            {
                if (this.Set<int>(ref this._currentProgress, value))
                {
                    this.CustomRaisePropertyChanged("CurrentProgress");
                }
            }
        }

        #endregion

        #region Member Variables

        private int _currentProgress;

        #endregion
    }
}
