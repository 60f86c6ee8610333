/*
 * Application entry logic: on startup the process continues only when the single-instance helper
 * reports success, and otherwise shuts down at once. The instance that continues reads its
 * command-line flags into private properties and opens the main window. The static properties
 * expose those flags to the rest of the program by casting Application.Current. They return parsed
 * values only after OnStartup has run, and fall back to false or an empty string on any failure.
 * Every shutdown is explicit, and unhandled dispatcher exceptions are logged and swallowed.
 */
using NLog;

using System.Windows;
using System.Windows.Threading;



using Norvomex.Foundation.Helper;

using Norvomex.Updater.Views.Windows;

namespace Norvomex.Updater
{
	/// <summary>
	/// Interaction logic for App.xaml
	/// </summary>
	public partial class App
	{
		/// <summary>
		/// Set from the background flag in OnStartup; only when it is true does
		/// DelayIfRunInBackground actually sleep.
		/// </summary>
		private bool _ToRunInBackground {get;set;}

		private bool _ToTryTillSuccess {get;set;}

		private bool _ToVerify {get;set;}

		/// <summary>
		/// Holds the value that follows the use-local flag, as returned by the argument helper; it
		/// is read through LocalSubscriptionFilePath.
		/// </summary>
		private string _LocalSubscriptionFilePath{get;set;}

		private bool _ToManualUpdate{get;set;}

		/// <summary>
		/// Process-wide override for ToVerify: null means the command-line flag is used, and any
		/// assigned value wins from then on, as when the manual update check sets it to true.
		/// </summary>
		private static bool? _toVerify = null;

		private static readonly Logger _Logger = LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Runs before the first use of App, so logging and MvvmLight's DispatcherHelper are ready
		/// before any view model marshals work to the UI thread.
		/// </summary>
		static App()
		{
			try
			{
				LogHelper.InitiateLogger(Models.UpdateConfig.StorageFolder);
				GalaSoft.MvvmLight.Threading.DispatcherHelper.Initialize();
			}
			catch (System.Exception e)
			{
				_Logger.Error(e);
			}
		}

		/// <summary>
		/// Blocks the calling thread for timeout milliseconds only when the background flag is set;
		/// with no current App it returns at once.
		/// </summary>
		public static void DelayIfRunInBackground(int timeout)
		{
			try
			{
				var app = Application.Current as App;
				if(app != null
					 && app._ToRunInBackground)
				{
					System.Threading.Thread.Sleep(timeout);
				}
			}
			catch (System.Exception e)
			{
				_Logger.Error(e);
			}
		}

		public static bool ToTryTillSuccess 
		{
			get
			{
				var isToTry = false;
				try
				{
					// If Application.Current is not an App, the cast yields null, the field access
					// throws, and the catch leaves false; the other static getters follow the same
					// pattern.
					isToTry = (Application.Current as App)._ToTryTillSuccess;
				}
				catch (System.Exception e)
				{
					_Logger.Error(e);
				}
				return isToTry;
			}
		}

		public static bool ToVerify 
		{
			get
			{
				var toVerify = false;
				try
				{
					if(_toVerify != null)
					{
						return _toVerify.Value;
					}
					toVerify = (Application.Current as App)._ToVerify;
				}
				catch (System.Exception e)
				{
					_Logger.Error(e);
				}
				return toVerify;
			}
			set
			{
				_toVerify = value;
			}
		}

		public static string LocalSubscriptionFilePath 
		{
			get
			{
				var path = "";
				try
				{
					path = (Application.Current as App)._LocalSubscriptionFilePath;
				}
				catch (System.Exception e)
				{
					_Logger.Error(e);
				}
				return path;
			}
		}

		public static bool ToManualUpdate
		{
			get
			{
				var isToManualUpdate = false;  
				try
				{
					isToManualUpdate = (Application.Current as App)._ToManualUpdate;
				}
				catch (System.Exception e)
				{
					_Logger.Error(e);
				}
				return isToManualUpdate;	
			}
		}
		
		public App()
		{
			try
			{
				_Logger.Info("===========================================================================================");
				_Logger.Info("NorvoMex updater app version = {0}", System.Reflection.Assembly.GetExecutingAssembly().GetName().Version);
				_Logger.Info("System environment version = {0}", System.Environment.Version );

				// Marking the exception handled keeps the application running after a UI-thread
				// exception instead of terminating it.
				DispatcherUnhandledException += (_object, _UnhandledExceptionEventArgs)=>
				{
					_Logger.Error(_UnhandledExceptionEventArgs.Exception);
					_UnhandledExceptionEventArgs.Handled = true;
				};
			}
			catch (System.Exception e)
			{
				_Logger.Error(e);
			}
		}

		protected override void OnStartup(StartupEventArgs e)
		{
			try
			{
				// The process ends only when Shutdown is called, so hiding or closing windows does
				// not exit it; every path below that opens no window calls Shutdown.
				ShutdownMode=ShutdownMode.OnExplicitShutdown;

				bool isFirstRunning = false;
				var isAllInstancesKilled = Norvomex.Updater.Helper.SingletonProcessHelper.ActiveExistProcessIfThereIsAny(out isFirstRunning, "");

				// Only a true result from the helper lets this instance continue; isFirstRunning
				// is not consulted.
				if(isAllInstancesKilled)
				{
					_Logger.Trace("This is the first instance running...");

					// Flags are stored before the window is created, so code started from the
					// window that reads App's static properties sees the parsed values.
					_ToRunInBackground = Norvomex.Reporter.Helpers.ArgumentHelper.HasFlag(e, Models.UpdateConfig.RunInBackgroudArgument);
					_ToTryTillSuccess = Norvomex.Reporter.Helpers.ArgumentHelper.HasFlag(e, Models.UpdateConfig.TryTilSuccessArgument);
					_ToVerify = Norvomex.Reporter.Helpers.ArgumentHelper.HasFlag(e, Models.UpdateConfig.VerifyArgument);
					_LocalSubscriptionFilePath = Norvomex.Reporter.Helpers.ArgumentHelper.ParseStringValueByFlag(e, Models.UpdateConfig.UseLocalArgument);
					_ToManualUpdate = Norvomex.Reporter.Helpers.ArgumentHelper.HasFlag(e, Models.UpdateConfig.ManualUpdateArgument);
					_Logger.Info("Current instance is running in {0}, and {1} and {2} and {3}...", _ToRunInBackground ? "BACKGROUND" : "FOREGROUND", 
																																												_ToTryTillSuccess ?  "will try till update success" : "will quit no matter update success or not.", 
																																												_ToVerify ? "will verify all downloaded files." : "will NOT verify all downloaded files.",
																																												_ToManualUpdate ? "will start NorvoMex.exe after all download files finished." : "will NOT start NorvoMex.exe after all download files finished.");

					MainWindow = new MainWindow();
					MainWindow.Visibility = _ToRunInBackground ? Visibility.Hidden : Visibility.Visible;
					MainWindow.Show();
				}
				else
				{
					_Logger.Trace("There is already an instance running, quit this new instance now...");

					Shutdown();
				}
			}
			catch (System.Exception ex)
			{
				_Logger.Error(ex);
				// Needed because of explicit shutdown mode: without it, a failed startup would
				// leave a process running with no window.
				Shutdown();
			}
		}

		protected override void OnExit(ExitEventArgs e)
		{
			try
			{
				base.OnExit(e);

				_Logger.Trace("Current instance is exiting...");
			}
			catch (System.Exception ex)
			{
				_Logger.Error(ex);
			}
		}	
	}
}
