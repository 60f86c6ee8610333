/*
 * Code-behind for the update page. On load it binds to the shared update view model and starts an
 * automatic run; when the run finishes, it optionally installs the package and shuts the
 * application down. Mouse handlers drag or hide the main window.
 */
using NLog;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Threading;

namespace Norvomex.Updater.Views.Pages
{
	public partial class UpdatePage
	{
		private static readonly Logger _Logger = LogManager.GetCurrentClassLogger();

		private ViewModels.UpdateViewModel _viewModel{get{return ViewModels.UpdateViewModel.Instance;}}

		public UpdatePage()
		{
			InitializeComponent();
		}

		private void _OnPageLoaded(object sender, RoutedEventArgs e)
		{
			try
			{
				// Subscribing before Execute means a run that finishes quickly still reaches the
				// handler.
				_viewModel.UpdateFinished += _OnViewModelUpdateFinished;
				DataContext = _viewModel;
				_viewModel.Start.Execute(false);
			}
			catch (System.Exception ex)
			{
				_Logger.Error(ex);
			}
		}

		private void _OnPageUnloaded(object sender, RoutedEventArgs e)
		{
			try
			{
				_viewModel.UpdateFinished -= _OnViewModelUpdateFinished;
				_viewModel.Dispose();
				DataContext = null;
			}
			catch (System.Exception ex)
			{
				_Logger.Error(ex);
			}
		}

		private void _OnMouseLeftButtonDownInImage(object sender, MouseButtonEventArgs e)
		{
			try
			{
				Application.Current.MainWindow.DragMove();
			}
			catch (System.Exception ex)
			{
				_Logger.Error(ex);
			}
		}

		private void _OnMouseRightButtonDownInImage(object sender, MouseEventArgs e)
		{
			try
			{
				// Hiding does not end the process, because App uses explicit shutdown.
				Application.Current.MainWindow.Visibility = Visibility.Hidden; 
			}
			catch (System.Exception ex)
			{
				_Logger.Error(ex);
			}
		}

		private void _OnViewModelUpdateFinished(object sender, System.EventArgs e)
		{
			// The event is raised from pool threads, so the handler is marshaled to the UI thread;
			// the background delay therefore holds that thread for two seconds before shutdown.
			DispatcherHelper.CheckBeginInvokeOnUI(()=> 
			{
				try
				{
					App.DelayIfRunInBackground(2000);
					if (App.ToManualUpdate)
					{
						Models.UpdateModel.InstallUpdaterPackage(false);
					}
					Application.Current.Shutdown();
				}
				catch (System.Exception ex)
				{
					_Logger.Error(ex);
				}
			});
		}
	}
}
