/*
 * Drives the update workflow for the page and reports its state as bindable text and progress. Two
 * commands queue work on the thread pool and run the model's Wait, Prepare and Check steps in that
 * order. Start goes on to DownloadAsync when an update is needed and raises UpdateFinished,
 * optionally retrying the whole chain, while ManualCheckUpdateStart only checks and reports
 * through ManualCheckUpdateFinished. A background loop started at construction polls internet
 * access and, when the state changes, rewrites the model's status or restarts the update. Model
 * status events and that loop both feed _OnModelStatusUpdated, which rebuilds Description and
 * raises UpdateFinished once the model reaches its Finished phase.
 */
using System.Threading;
using System.Timers;
using System.Windows;
using System.Net;
using System.Windows.Threading;
using System;

using NLog;

using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Threading;

namespace Norvomex.Updater.ViewModels
{
    public class UpdateViewModel:NorvomexViewModelBase,IDisposable
    {
        /// <summary>
        /// Shared instance created on the first read of Instance; the page reaches the view model
        /// through it.
        /// </summary>
        private static UpdateViewModel _instance;

        private static readonly Logger _Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Created in _Initialize and subscribed for status changes; its Phase, TotalProgress and
        /// action flags are the source of every Description text.
        /// </summary>
        private Models.UpdateModel _Model { get; set; }

        /// <summary>
        /// Used only inside _IsInternetConnctionAvailable, under a lock, because the monitoring
        /// loop and both commands can probe the connection from different pool threads at the same
        /// time.
        /// </summary>
        private WebClient _CheckInternetConnectionClient { get; set; }

        /// <summary>
        /// The last result the monitoring loop saw; the loop acts only when a probe differs from
        /// this value.
        /// </summary>
        private bool _LastInternetConnectionState { get; set; }

        /// <summary>
        /// Set by _Cleanup; it ends the monitoring loop and cuts short the retry wait in Start,
        /// each within one sleep slice.
        /// </summary>
        private bool _ToStopMonitoringInternetConnection { get; set; }

        RelayCommand<bool> _start;

        RelayCommand<bool> _manualCheckUpdateStart;

        public UpdateViewModel()
        {
            _Initialize();
        }

        public void Dispose()
        {
            _Cleanup();
        }

        /// <summary>
        /// Also used as the exception message when a model step fails, so the logged error carries
        /// the last status text.
        /// </summary>
        public string Description
        {
            get
            {
                return _description;
            }
            set
            {
                // Set returns false for an unchanged string, so repeated status updates with the
                // same text raise no notification.
                if (Set<string>(ref _description, value))
                {
                    DispatcherHelper.CheckBeginInvokeOnUI(() =>
                    {
                        CustomRaisePropertyChanged(nameof(Description));
                    });
                }
            }
        }

        /// <summary>
        /// Progress of a manual check in percent: it starts at 3, is stepped up to 100 by
        /// ManualCheckUpdateStart, then returns to 0.
        /// </summary>
        public double CheckingProgress
        {
            get { return _checkingProgress; }
            set
            {
                if (Set<double>(ref _checkingProgress, value))
                {
                    DispatcherHelper.CheckBeginInvokeOnUI(() =>
                    {
                        CustomRaisePropertyChanged(nameof(CheckingProgress));
                    });
                }
            }
        }


        /// <summary>
        /// Lazily creates the shared instance on first read; creating it also starts the connection
        /// monitoring loop.
        /// </summary>
        public static UpdateViewModel Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new UpdateViewModel();
                }

                return _instance;
            }
        }
        public RelayCommand<bool> ManualCheckUpdateStart
        {
            get
            {

                // The bool parameter says whether to reset the model before the run; the work runs
                // on a pool thread so network calls do not hold the UI thread.
                return _manualCheckUpdateStart ?? (_manualCheckUpdateStart = new RelayCommand<bool>((toReset) =>
                {
                    ThreadPool.QueueUserWorkItem((state) =>
                    {
                        // Forces verification of downloaded files for the rest of the process,
                        // overriding the command-line flag through App's static override.
                        App.ToVerify = true;

                        MannualCheckUpdateEventArgs args = null;
                        try
                        {
                            CheckingProgress = 10;
                            // The 40 ms pauses space out the progress updates: the full path has
                            // seven of them, about 280 ms in all, and the no-connection path has
                            // two, about 80 ms.
                            Thread.Sleep(40);
                            if (!_IsInternetConnctionAvailable())
                            {
                                _Logger.Info("Internet connection is not available now, waiting for available again...");

                                // A missing connection is reported as no update, with a null
                                // version string.
                                args = new MannualCheckUpdateEventArgs(false, null);
                                CheckingProgress = 30;

                            }
                            else
                            {
                                CheckingProgress = 30;
                                _Logger.Info("Internet connection is available now, start whole update process now...");

                                if (toReset)
                                {
                                    _Model.Reset();
                                }

                                Thread.Sleep(40);
                                CheckingProgress = 40;
                                // Each step returns false on failure; throwing with the current
                                // Description sends control to the catch, which logs the error and
                                // reports no update with a null version.
                                if (!_Model.Wait())
                                {
                                    throw new System.Exception(Description);
                                }
                                Thread.Sleep(40);
                                CheckingProgress = 50;
                                if (!_Model.Prepare())
                                {
                                    throw new System.Exception(Description);
                                }
                                Thread.Sleep(40);
                                CheckingProgress = 70;
                                if (!_Model.Check())
                                {
                                    throw new System.Exception(Description);
                                }
                                Thread.Sleep(40);
                                CheckingProgress = 90;
                                Thread.Sleep(40);
                                if (_Model.IsUpdateNeeded)
                                {
                                    // Listeners receive true and the model's new version string
                                    // only when the check succeeded and found an update.
                                    args = new MannualCheckUpdateEventArgs(true, _Model.NewVersionStr);
                                }
                                else
                                {
                                    args = new MannualCheckUpdateEventArgs(false, null);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            _Logger.Error(ex);
                            args = new MannualCheckUpdateEventArgs(false, null);
                        }
                        // Progress is set to 100 before listeners are notified and back to 0
                        // afterwards, so the next manual check starts from zero.
                        CheckingProgress = 100;
                        Thread.Sleep(40);
                        _NotifyRegistersWhenManualCheckUpdateFinished(args);
                        CheckingProgress = 0;
                    });
                }));
            }
        }

        public RelayCommand<bool> Start
        {
            get
            {
                // Uses the same step order as the manual check, without the progress steps, and
                // also starts the download when an update is needed.
                return _start ?? (_start = new RelayCommand<bool>((toReset) =>
                                      {
                                          ThreadPool.QueueUserWorkItem((state) =>
                                                               {
                                                                   try
                                                                   {
                                                                       if (!_IsInternetConnctionAvailable())
                                                                       {
                                                                           _Logger.Info("Internet connection is not available now, waiting for available again...");
                                                                           // Without a connection the run ends without
                                                                           // notifying; the monitoring loop calls _Restart when
                                                                           // it later sees the connection return while the
                                                                           // model phase is Waiting.
                                                                           return;
                                                                       }
                                                                       else
                                                                       {
                                                                           _Logger.Info("Internet connection is available now, start whole update process now...");

                                                                           if (toReset)
                                                                           {
                                                                               _Model.Reset();
                                                                           }

                                                                           if (!_Model.Wait())
                                                                           {
                                                                               throw new System.Exception(Description);
                                                                           }
                                                                           // Pauses one second between steps only in background
                                                                           // mode, which adds up to three seconds on the
                                                                           // download path.
                                                                           App.DelayIfRunInBackground(1000);
                                                                           if (!_Model.Prepare())
                                                                           {
                                                                               throw new System.Exception(Description);
                                                                           }
                                                                           App.DelayIfRunInBackground(1000);
                                                                           if (!_Model.Check())
                                                                           {
                                                                               throw new System.Exception(Description);
                                                                           }
                                                                           // With no update needed, the run finishes here;
                                                                           // after a started download, UpdateFinished comes
                                                                           // instead from _OnModelStatusUpdated when the model
                                                                           // reports its Finished phase.
                                                                           if (!_Model.IsUpdateNeeded)
                                                                           {
                                                                               _NotifyRegistersWhenUpdateFinished();
                                                                           }
                                                                           else
                                                                           {
                                                                               App.DelayIfRunInBackground(1000);
                                                                               if (!_Model.DownloadAsync())
                                                                               {
                                                                                   throw new System.Exception(Description);
                                                                               }
                                                                           }
                                                                       }
                                                                   }
                                                                   catch (System.Exception ex)
                                                                   {
                                                                       // With the try-till-success flag, the thread waits
                                                                       // one monitoring interval (stopping early if
                                                                       // monitoring was stopped), then queues a fresh reset
                                                                       // run through _Restart and ends. Without the flag,
                                                                       // listeners are told the update finished, which lets
                                                                       // the page shut the application down.
                                                                       if (App.ToTryTillSuccess)
                                                                       {

                                                                           _Logger.Info("Got some exception during update process, trying to restart whole update process according to command parameter...");

                                                                           for (int i = 0; i < Models.UpdateConfig.CheckInternetConnectionIntervalTimes && !_ToStopMonitoringInternetConnection; i++)
                                                                           {
                                                                               Thread.Sleep(Models.UpdateConfig.CheckInternetConnectionIntervalSlice);
                                                                           }

                                                                           _Restart();
                                                                       }
                                                                       else
                                                                       {
                                                                           _NotifyRegistersWhenUpdateFinished();
                                                                       }
                                                                       _Logger.Error(ex);
                                                                   }
                                                               });
                                      }));
            }
        }
        /// <summary>
        /// Raised when an automatic run ends, whether or not an update was downloaded; it passes
        /// null event args.
        /// </summary>
        public event EventHandler UpdateFinished;
        /// <summary>
        /// Raised once per manual check, with whether an update exists and its version string.
        /// </summary>
        public event EventHandler<MannualCheckUpdateEventArgs> ManualCheckUpdateFinished;

        /// <summary>
        /// The model and web client must exist before the monitoring loop starts probing and
        /// writing model status; any failure is logged and leaves the later fields unset.
        /// </summary>
        private void _Initialize()
        {
            try
            {
                _Model = new Models.UpdateModel();
                _Model.StatusUpdated += _OnModelStatusUpdated;

                _CheckInternetConnectionClient = new WebClient();

                _StartMonitoringNetworkConnection();
            }
            catch (System.Exception e)
            {
                _Logger.Error(e);
            }
        }

        private void _Cleanup()
        {
            try
            {
                // Setting the stop flag first tells the monitoring loop and the retry wait to end
                // at their next check.
                _ToStopMonitoringInternetConnection = true;

                _CheckInternetConnectionClient.Dispose();
                _CheckInternetConnectionClient = null;

                _Model.StatusUpdated -= _OnModelStatusUpdated;
                _Model.Dispose();
                _Model = null;
            }
            catch (System.Exception e)
            {
                _Logger.Error(e);
            }
        }

        /// <summary>
        /// Starts from the current Description, and on any exception the text becomes the exception
        /// message. Percentages use the format 0.##, so 42.5 shows as 42.5% and 42 as 42%, except
        /// in Downloading, which always shows two decimals (42.50%).
        /// </summary>
        private string _GetUpdatedDescription()
        {
            var des = Description;
            try
            {
                switch (_Model.Phase)
                {
                    case Models.UpdatePhase.Waiting:
                        des = string.Format("{0:0.##}%, {1}", _Model.TotalProgress, _Model.IsActionFinished ? _Model.IsActionSuccessful ? "Internet connection is available, start updating now..." : "Internet connection is still not available now." : "Waiting for internet connection...");
                        break;
                    case Models.UpdatePhase.Preparing:
                        des = string.Format("{0:0.##}%, {1}", _Model.TotalProgress, _Model.IsActionFinished ? string.Format("prepare update enviroment {0}.", _Model.IsActionSuccessful ? "successfully" : "failed") : "preparing update enviroment...");
                        break;
                    case Models.UpdatePhase.Checking:
                        des = string.Format("{0:0.##}%, {1}", _Model.TotalProgress, _Model.IsActionFinished ? string.Format("check available update {0}.", _Model.IsActionSuccessful ? string.Format("successfully, and {0}", _Model.IsUpdateNeeded ? "one update found" : "no updated found") : "failed") : "checking available update...");
                        break;
                    case Models.UpdatePhase.Downloading:
                        des = string.Format("{0:0.00}%, {1}", _Model.TotalProgress, _Model.IsActionFinished ? string.Format("download update package {0}.", _Model.IsActionSuccessful ? "successfully" : "failed") : "downloading update package...");
                        break;
                    // Covers Finished and any other phase not listed above.
                    default:
                        des = string.Format("{0:0.##}%, {1}", _Model.TotalProgress, "starting install, please wait...");
                        break;
                }
            }
            catch (System.Exception e)
            {
                des = e.Message;
                _Logger.Error(e);
            }
            return des;
        }

        /// <summary>
        /// Called both by the model's StatusUpdated event and directly by the monitoring loop, so
        /// it may run on any thread; Description marshals its notification to the UI thread.
        /// </summary>
        private void _OnModelStatusUpdated(object sender, System.EventArgs e)
        {
            try
            {
                Description = _GetUpdatedDescription();

                // UpdateFinished is raised here only when a finished action leaves the model in
                // the Finished phase; other phases just refresh the text.
                if (_Model.IsActionFinished)
                {
                    switch (_Model.Phase)
                    {
                        case Models.UpdatePhase.Finished:
                            _NotifyRegistersWhenUpdateFinished();

                            break;
                    }
                }
            }
            catch (System.Exception ex)
            {
                _Logger.Error(ex);
            }
        }

        private void _NotifyRegistersWhenUpdateFinished()
        {
            try
            {
                // Exceptions thrown by handlers are logged rather than passed back to the update
                // thread.
                UpdateFinished?.Invoke(this, null);
            }
            catch (System.Exception e)
            {
                _Logger.Error(e);
            }
        }

        private void _NotifyRegistersWhenManualCheckUpdateFinished(MannualCheckUpdateEventArgs args)
        {
            try
            {
                ManualCheckUpdateFinished?.Invoke(this, args);
            }catch (System.Exception e)
            {
                _Logger.Error(e);
            }
        }

        /// <summary>
        /// Executes Start with reset set to true; Start queues a new run on the pool, so the
        /// calling thread does not wait for it.
        /// </summary>
        private void _Restart()
        {
            try
            {
                Start.Execute(true);
            }
            catch (System.Exception e)
            {
                _Logger.Error(e);
            }
        }

        private void _StartMonitoringNetworkConnection()
        {
            // The flag is cleared before queuing, so the loop runs until _Cleanup sets it.
            _ToStopMonitoringInternetConnection = false;
            ThreadPool.QueueUserWorkItem((state) =>
                                 {
                                     try
                                     {
                                         // The first probe only records the state; nothing happens
                                         // until a later probe differs from it.
                                         _LastInternetConnectionState = _IsInternetConnctionAvailable();
                                         while (!_ToStopMonitoringInternetConnection)
                                         {
                                             bool isConnctionAvailable = _IsInternetConnctionAvailable();
                                             if (isConnctionAvailable != _LastInternetConnectionState)
                                             {
                                                 _LastInternetConnectionState = isConnctionAvailable;
                                                 // On losing the connection, the model is forced back
                                                 // to Waiting with zero progress and an unfinished
                                                 // action, and the description is refreshed to show
                                                 // the wait.
                                                 if (!isConnctionAvailable)
                                                 {
                                                     _Model.Phase = Models.UpdatePhase.Waiting;
                                                     _Model.TotalProgress = 0;
                                                     _Model.IsActionFinished = false;
                                                     _Model.IsActionSuccessful = false;

                                                     _OnModelStatusUpdated(this, null);
                                                 }
                                                 else if (_Model.Phase == Models.UpdatePhase.Waiting)
                                                 {
                                                     // On regaining the connection, a restart happens
                                                     // only if the model is still Waiting. The waiting
                                                     // action is first marked finished and successful, so
                                                     // the description says the connection is available.
                                                     _Model.TotalProgress = 0;
                                                     _Model.IsActionFinished = true;
                                                     _Model.IsActionSuccessful = true;

                                                     _OnModelStatusUpdated(this, null);

                                                     _Logger.Info("Internet available again now, trying to restart whole update process...");

                                                     _Restart();
                                                 }
                                             }

                                             // The interval is split into slices so the stop flag
                                             // takes effect within one slice; with, say, 10 slices
                                             // of 500 ms, the loop probes every 5 s yet stops
                                             // within 0.5 s.
                                             for (int i = 0; i < Models.UpdateConfig.CheckInternetConnectionIntervalTimes && !_ToStopMonitoringInternetConnection; i++)
                                             {
                                                 Thread.Sleep(Models.UpdateConfig.CheckInternetConnectionIntervalSlice);
                                             }
                                         }
                                     }
                                     catch (System.Exception e)
                                     {
                                         _Logger.Error(e);
                                     }
                                 });
        }

        /// <summary>
        /// Availability means the subscription file URL could be opened; any error from the web
        /// client yields false and is logged.
        /// </summary>
        private bool _IsInternetConnctionAvailable()
        {
            bool isAvailable = false;
            try
            {
                // The lock serializes probes, because WebClient does not support concurrent
                // operations and this method runs on the monitoring thread and on command threads.
                lock(this)
                {
                    try
                    {
                        using (var stream = _CheckInternetConnectionClient.OpenRead(Models.UpdateConfig.SubscriptionFileURL))
                        {
                            // The stream is disposed right after opening and its content is never
                            // read; only whether opening succeeded counts.
                            isAvailable = stream != null;
                        }
                    }
                    catch (System.Exception e)
                    {
                        isAvailable = false;

                        _Logger.Error(e);
                    }
                }
            }
            catch (System.Exception e)
            {
                isAvailable = false;

                _Logger.Error(e);
            }
            return isAvailable;
        }

        private string _description = "";

        /// <summary>
        /// Initial value before any manual check; ManualCheckUpdateStart overwrites it on its first
        /// step.
        /// </summary>
        private double _checkingProgress = 3;
    }
}
