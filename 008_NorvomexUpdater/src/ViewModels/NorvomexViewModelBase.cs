/*
 * Base view model that raises property-change notifications on the UI thread through MvvmLight's
 * DispatcherHelper; Set stores a value only when it differs.
 */
using System.Collections.Generic;

using GalaSoft.MvvmLight.Threading;

namespace Norvomex.Updater.ViewModels
{
	public class NorvomexViewModelBase : GalaSoft.MvvmLight.ViewModelBase
	{
		protected void CustomRaisePropertyChanged(string propertyName)
		{
			DispatcherHelper.CheckBeginInvokeOnUI(()=>
											 {
												 RaisePropertyChanged(propertyName);
											 });
		}

		protected bool Set<T>(ref T field, T newValue)
		{
			if(EqualityComparer<T>.Default.Equals(field, newValue))
			{
				return false;
			}

			field = newValue;
			return true;
		}
	}
}
