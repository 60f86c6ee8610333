/*
 * Base for models: property setters call Set to detect a change, then raise the notification
 * through the UI dispatcher.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Threading;

namespace Norvomex.Models
{
    public class NorvomexModelBase : ObservableObject
    {
        /// <summary>
        /// Runs at once on the UI thread, otherwise it is queued there; DispatcherHelper must be
        /// initialised first.
        /// </summary>
        protected virtual void CustomRaisePropertyChanged(string propertyName)
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() => RaisePropertyChanged(propertyName));
        }

        /// <summary>
        /// Stores the value and returns true only if the default equality comparer sees a
        /// difference; raises nothing itself.
        /// </summary>
        protected virtual bool Set<T>(ref T field, T newValue)
        {
            if (!System.Collections.Generic.EqualityComparer<T>.Default.Equals(field, newValue))
            {
                field = newValue;

                return true;
            }

            return false;
        }
    }
}
