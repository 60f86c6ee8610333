/*
 * Drives the updater's self-update. A caller steps an instance through Wait, Prepare, Check and
 * DownloadAsync, and each step sets Phase, the finished and success flags and TotalProgress, then
 * raises StatusUpdated. Check downloads and validates the subscription XML, stores a package URL
 * and MD5 and decides IsUpdateNeeded. DownloadAsync fetches the package into a temporary file, and
 * its completion handler verifies it, renames it into place and reports failures to metrics.
 * Static members need no instance: they start a new updater process, test or install a downloaded
 * package, read the forced flag and report a finished self-update.
 */
using System;
using System.Threading;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using System.Diagnostics;
using System.Reflection;
using NLog;
using Microsoft.Win32;
using Norvomex.Updater.Helper;
using Norvomex.Resource;
namespace Norvomex.Updater.Models
{
    /// <summary>
    /// Each instance owns three WebClients and the download bookkeeping built by _Initialize.
    /// _Cleanup releases them, and Dispose and Reset both go through it, so an instance becomes
    /// usable again after Reset.
    /// </summary>
    public class UpdateModel : IDisposable
    {
        /// <summary>
        /// Run updater instance.
        /// </summary>
        /// <param name="toRunInBackground">Indicates whether try to run in background</param>
        /// <param name="toTryTillSuccess">Indicates whether to try to check the subscription till success.</param>
        /// <param name="toVerify">Indicates whether to verify subscription file; also indicates whether to verify self package action during self updating.</param>
        /// <param name="toManualUpdate">Indicates whether to manually update self package during self updating.</param>
        public static void RunUpdaterInstance(bool toRunInBackground = true, 
                                              bool toTryTillSuccess = true, 
                                              bool toVerify = true,
                                              bool toManualUpdate = false)
        {
            try
            {
                // Launches a separate updater process. Each disabled option is formatted as an
                // empty string into RunInstanceParameterFormat, so only enabled flags appear in
                // the command line. A start failure is only logged, and the caller is not told.
                Process.Start(UpdateConfig.UpdaterInstanceName,
                              string.Format(
                                        UpdateConfig.RunInstanceParameterFormat,
                                        toRunInBackground ? UpdateConfig.RunInBackgroudArgument : "",
                                        toTryTillSuccess ? UpdateConfig.TryTilSuccessArgument : "",
                                        toVerify ? UpdateConfig.VerifyArgument : "",
                                        toManualUpdate ? UpdateConfig.ManualUpdateArgument : ""));
            }
            catch (Exception e)
            {
                _Logger.Error(e);
            }

            return;
        }

        /// <summary>
        /// Indicate whether it's a force to update
        /// </summary>
        public static bool IsForcedUpdate
        {
            get
            {
                // The subscription file is read and validated again on every get, so the value
                // follows whatever file is on disk now. A file that fails loading or validation
                // gives null and therefore false.
                Subscription subscription = _LoadSubscriptionXMLFile();
                return (subscription != null && subscription.Forced);
            }
        }

        /// <summary>
        /// Check whether update package file is available.
        /// </summary>
        /// <param name="updatePackageVersion">Output the version of update package file.</param>
        /// <returns>Update package file is available or not.</returns>
        public static bool IsUpdatePackageAvailable(out Version updatePackageVersion)
        {
            bool isUpdatePackageAvailable = false;
            // The out value starts at DefaultVersionValue and only changes once the package passes
            // the existence, trust and name checks below.
            updatePackageVersion = new Version(UpdateConfig.DefaultVersionValue);

            try
            {
                // The package must exist and pass FileValidator's trust check before its version
                // resources are read at all.
                if (File.Exists(UpdateConfig.PackageFilePath) &&
                    FileValidator.GetTrustStatus(UpdateConfig.PackageFilePath) == FileValidator.TrustStatus.FileTrusted)
                {
                    FileVersionInfo updatePackageInfo = FileVersionInfo.GetVersionInfo(UpdateConfig.PackageFilePath);
                    // ProductName and CompanyName are matched case-insensitively by substring, and
                    // either of the two configured company names is accepted.
                    if (updatePackageInfo != null &&
                        updatePackageInfo.ProductName.ToLower().Contains(UpdateConfig.PackageProductName.ToLower()) &&
                        (updatePackageInfo.CompanyName.ToLower().Contains(UpdateConfig.PackageCompanyName.ToLower())||
                         updatePackageInfo.CompanyName.ToLower().Contains(UpdateConfig.PackageCompanyName1.ToLower())))
                    {
                        updatePackageVersion = new Version(updatePackageInfo.FileVersion.Trim());
                        Version updaterVersion = _GetAppVersion();
                        isUpdatePackageAvailable = (updatePackageVersion > updaterVersion);
                    }
                }
                else
                {
                    _Logger.Warn("update package file '{0}' is not there or not trusted.", UpdateConfig.PackageFilePath);
                }
            }
            catch (Exception e)
            {
                isUpdatePackageAvailable = false;
                _Logger.Error(e);
            }
            finally
            {
                // Whenever the package is not usable, including after an exception, files matching
                // the package filter are deleted from the storage folder, so a rejected file does
                // not stay behind for the next run.
                if (!isUpdatePackageAvailable)
                {
                    _TryToDeleteFiles(new DirectoryInfo(UpdateConfig.StorageFolder), 
                                      UpdateConfig.PackageFileFilterPattern);
                }
            }

            return isUpdatePackageAvailable;
        }

        /// <summary>
        /// Try to install update package file.
        /// </summary>
        public static void InstallUpdaterPackage(bool toInstallInSilentMode)
        {
            try
            {
                // Runs the downloaded package itself, with SilentInstallArgument in silent mode
                // and no arguments otherwise. Errors are only logged.
                Process.Start(UpdateConfig.PackageFilePath, toInstallInSilentMode ? UpdateConfig.SilentInstallArgument : "");
            }
            catch(Exception e)
            {
                _Logger.Error(e);
            }
        }

        public static void InstallUpdaterPackageForPrompt()
        {
            try
            {
                // Same as InstallUpdaterPackage, but always passes PromptInstallArgument.
                Process.Start(UpdateConfig.PackageFilePath, UpdateConfig.PromptInstallArgument);
            }
            catch (Exception e)
            {
                _Logger.Error(e);
            }
        }

        public static void ReportSelfUpdateSuccessfulStatus(string arg)
        {
            try
            {
                Version oldVersion = _ParseVersionFromArgument(arg);
                Version newVersion = _GetAppVersion();
                MetricsWrapper.ReportSelfUpdateStatus(oldVersion, newVersion, true);
            }
            catch (Exception e)
            {
                _Logger.Error(e);
            }
        }

        /// <summary>
        /// This is the prefix _ParseVersionFromArgument requires at index 0 of the argument. The
        /// version text follows directly after the colon.
        /// </summary>
        public static string UpdateArgumentFlag { get { return "/upgradefrom:"; } }
        /// <summary>
        /// Constructor
        /// </summary>
        public UpdateModel()
        {
            _Initialize();
        }

        /// <summary>
        /// Method for IDisposable interface.
        /// </summary>
        public void Dispose()
        {
            _Cleanup();
        }

        /// <summary>
        /// Indicates the update phase
        /// </summary>
        public UpdatePhase Phase { set; get; }

        /// <summary>
        /// Indicates whether an action has finished.
        /// </summary>
        public bool IsActionFinished { set; get; }

        /// <summary>
        /// Indicates whether an action has executed successful.
        /// </summary>
        public bool IsActionSuccessful { set; get; }

        /// <summary>
        /// Indicates the progress of the whole action.
        /// </summary>
        public double TotalProgress { set; get; }

        /// <summary>
        /// Indicates whether an update is needed.
        /// </summary>
        public bool IsUpdateNeeded { set; get; }

        /// <summary>
        /// The new Norvomex.Updater version
        /// </summary>
        public string NewVersionStr { set; get; }

        /// <summary>
        /// Reset the model
        /// </summary>
        public void Reset()
        {
            try
            {
                // _Cleanup sets _IsDisposed, which ends a running Wait loop at its next check, and
                // disposes the clients. After a one-second pause, _Initialize builds fresh clients
                // and clears the flag.
                _Cleanup();
                Thread.Sleep(1000);
                _Initialize();
            }
            catch(Exception e)
            {
                _Logger.Error(e);
            }
        }

        /// <summary>
        /// To wait till Internet connection is ready.
        /// </summary>
        /// <returns>Whether successful.</returns>
        public bool Wait()
        {
            bool isSuccessful = false;
            try
            {
                Phase = UpdatePhase.Waiting;
                IsActionFinished = false;
                IsActionSuccessful = false;
                // Wait resets TotalProgress to ProgressBegin, so it is the step that opens a new
                // run of the progress value.
                TotalProgress = UpdateConfig.ProgressBegin;
                _NotifyRegistersWhenStatusUpated();

                bool isInternetAccessible = false;
                // Polls until the subscription URL can be opened or the model is disposed. Either
                // way the loop ends, and the code below reports success.
                while(!_IsDisposed)
                {
                    try
                    {
                        // Opening the stream is the whole reachability test: the stream is closed
                        // at once, and any exception counts as no connection.
                        using (Stream stream = _CheckInternetConnectionClient.OpenRead(UpdateConfig.SubscriptionFileURL))
                        {
                            isInternetAccessible = (stream != null);
                        }
                    }
                    catch
                    {
                        isInternetAccessible = false;
                    }

                    if(isInternetAccessible)
                    {
                        break;
                    }

                    // Sleeps in WaitInternetConnectionIntervalTimes slices of
                    // CheckInternetConnectionIntervalSlice each and checks _IsDisposed between
                    // slices. Disposal therefore ends the wait within one slice instead of after
                    // the full interval.
                    for(int i=0; i<UpdateConfig.WaitInternetConnectionIntervalTimes && !_IsDisposed; ++i)
                    {
                        Thread.Sleep(UpdateConfig.CheckInternetConnectionIntervalSlice);
                    }
                }

                IsActionFinished = true;
                IsActionSuccessful = true;
                _NotifyRegistersWhenStatusUpated();
                isSuccessful = true;
            }
            catch(Exception e)
            {
                // Only an exception reaches here. Progress jumps to ProgressEnd, as in the failure
                // path of every other action.
                IsActionFinished = true;
                IsActionSuccessful = false;
                TotalProgress = UpdateConfig.ProgressEnd;
                _NotifyRegistersWhenStatusUpated();
                isSuccessful = false;

                _Logger.Error(e);
            }

            return isSuccessful;
        }

        /// <summary>
        /// To prepare the storage folder.
        /// </summary>
        /// <returns>Whether successful.</returns>
        public bool Prepare()
        {
            bool isSuccessful = false;
            try
            {
                Phase = UpdatePhase.Preparing;
                IsActionFinished = false;
                IsActionSuccessful = false;
                _NotifyRegistersWhenStatusUpated();

                // Creates the storage folder on first use, then removes subscription files left
                // from an earlier run before Check downloads a new one.
                if (!_StorageFolder.Exists)
                {
                    _StorageFolder.Create();
                }

                _TryToDeleteFiles(_StorageFolder, UpdateConfig.SubscriptionFileFilterPattern);

                IsActionFinished = true;
                IsActionSuccessful = true;
                // Success adds one ProgressUnit. The failure catches in Wait, Prepare, Check and
                // DownloadAsync set ProgressEnd instead.
                TotalProgress += UpdateConfig.ProgressUnit;
                _NotifyRegistersWhenStatusUpated();
                isSuccessful = true;
            }
            catch(Exception e)
            {
                IsActionFinished = true;
                IsActionSuccessful = false;
                TotalProgress = UpdateConfig.ProgressEnd;
                _NotifyRegistersWhenStatusUpated();
                isSuccessful = false;

                _Logger.Error(e);
            }

            return isSuccessful;
        }

        /// <summary>
        /// To check whether an update is needed.
        /// </summary>
        /// <returns>Whether successful.</returns>
        public bool Check()
        {
            var isSuccessful = false;
            // IsUpdateNeeded is cleared before the try, so any failure below leaves it false.
            IsUpdateNeeded = false;
            try
            {
                Phase = UpdatePhase.Checking;
                IsActionFinished = false;
                IsActionSuccessful = false;
                _NotifyRegistersWhenStatusUpated();

                // The current tick count is passed as the second WebRequestFormat argument, after
                // the subscription URL. The download is synchronous and overwrites
                // SubscriptionFilePath, and any network error goes to the catch.
                string arg = DateTime.Now.Ticks.ToString();
                _DownloadWebSubscriptionClient.DownloadFile(new Uri(string.Format(UpdateConfig.WebRequestFormat,
                                                                                   UpdateConfig.SubscriptionFileURL,
                                                                                   arg)),
                                                            UpdateConfig.SubscriptionFilePath);
                _Logger.Info("Download subscription file successfully.");
                

                // This is an intermediate notification: the action is still running, so both flags
                // stay false while progress moves by one unit.
                IsActionFinished = false;
                IsActionSuccessful = false;
                TotalProgress += UpdateConfig.ProgressUnit;
                _NotifyRegistersWhenStatusUpated();

                // _LoadSubscriptionXMLFile reads App.LocalSubscriptionFilePath instead of the file
                // just downloaded when that local file exists. A null result leaves NewVersionStr
                // unchanged and makes _IsValidUpdatePackage return false.
                Subscription subscription = _LoadSubscriptionXMLFile();
                if(subscription != null)
                {
                    NewVersionStr = subscription.Version;
                }

                IsActionFinished = false;
                IsActionSuccessful = false;
                TotalProgress += UpdateConfig.ProgressUnit;
                _NotifyRegistersWhenStatusUpated();

                // An update is needed only when a package matches and the install is outside the
                // keep-stable window. _IsValidUpdatePackage runs first and also stores the URL and
                // MD5 that DownloadAsync uses. Because of short-circuit evaluation,
                // _NeedToKeepStable runs only for a valid package.
                IsUpdateNeeded = _IsValidUpdatePackage(subscription) &&
                                 !_NeedToKeepStable(UpdateConfig.DefaultKeepStableDays);
                _Logger.Info("Installed package info: <version={0}, isUpdateNeeded={1}>.", _InstalledPackageVersion, IsUpdateNeeded);

                IsActionFinished = true;
                IsActionSuccessful = true;
                // When no update is needed the run is over, so progress jumps to ProgressEnd;
                // otherwise one more unit is added before downloading.
                TotalProgress = IsUpdateNeeded?(TotalProgress+UpdateConfig.ProgressUnit):UpdateConfig.ProgressEnd;
                _NotifyRegistersWhenStatusUpated();
                isSuccessful = true;
            }
            catch (Exception e)
            {
                IsActionFinished = true;
                IsActionSuccessful = false;
                TotalProgress = UpdateConfig.ProgressEnd;
                _NotifyRegistersWhenStatusUpated();
                isSuccessful = false;

                _Logger.Error(e);
            }

            return isSuccessful;
        }

        /// <summary>
        /// To start download asynchronously.
        /// </summary>
        /// <returns>Whether successful.</returns>
        public bool DownloadAsync()
        {
            bool isSuccessful;
            try
            {
                Phase = UpdatePhase.Downloading;
                IsActionFinished = false;
                IsActionSuccessful = false;
                _NotifyRegistersWhenStatusUpated();

                // A package already on disk is reused only when it matches the MD5 from the
                // subscription and passes the trust check. In that case the phase ends as Finished
                // at once, with no download. Unlike the completion handler, these checks run
                // whatever App.ToVerify says.
                if (!File.Exists(UpdateConfig.PackageFilePath) || 
                    !CheckPackageMD5.CheckInstallPackageMD5(UpdateConfig.PackageFilePath, _WebPackageMD5) || 
                    FileValidator.GetTrustStatus(UpdateConfig.PackageFilePath) != FileValidator.TrustStatus.FileTrusted)
                {
                    // Otherwise old package and temporary files are removed. A new temporary path
                    // is then built from PackageFilePath and the current tick count.
                    _TryToDeleteFiles(_StorageFolder, UpdateConfig.PackageFileFilterPattern);
                    _TryToDeleteFiles(_StorageFolder, UpdateConfig.PackageTempFileFilterPattern);

                    string arg = DateTime.Now.Ticks.ToString();
                    _PackageTempFilePath = string.Format(UpdateConfig.PackageTempFilePathFormamt,
                                                         UpdateConfig.PackageFilePath,
                                                         arg);

                    // Starts the asynchronous download and returns at once, so true here only
                    // means the download began. Progress and the final result arrive through the
                    // two handlers attached in _Initialize. _WebPackageURL and _WebPackageMD5 come
                    // from Check, which must have found a valid package first.
                    _DownloadWebPackageClient.DownloadFileAsync(new Uri(_WebPackageURL), _PackageTempFilePath);
                }
                else
                {
                    IsActionFinished = true;
                    IsActionSuccessful = true;
                    TotalProgress = UpdateConfig.ProgressEnd;
                    Phase = UpdatePhase.Finished;

                    _NotifyRegistersWhenStatusUpated();
                }
                isSuccessful = true;
            }
            catch (Exception e)
            {
                IsActionFinished = true;
                IsActionSuccessful = false;
                TotalProgress = UpdateConfig.ProgressEnd;
                _NotifyRegistersWhenStatusUpated();
                isSuccessful = false;

                _Logger.Error(e);
            }

            return isSuccessful;
        }

        /// <summary>
        /// Event to notify models status has been changed.
        /// </summary>
        public event EventHandler StatusUpdated;

        /// <summary>
        /// Initialize model
        /// </summary>
        private void _Initialize()
        {
            try
            {
                // Clearing _IsDisposed lets a later _Cleanup run again and lets Wait loop. The web
                // package fields stay empty until _IsValidUpdatePackage fills them.
                _IsDisposed = false;

                _StorageFolder = new DirectoryInfo(UpdateConfig.StorageFolder);
                _InstalledPackageVersion = _GetAppVersion();
                _WebPackageVersion = new Version(UpdateConfig.DefaultVersionValue);
                _WebPackageMD5 = "";
                _WebPackageURL = "";

                _CheckInternetConnectionClient = new WebClient();
                _DownloadWebSubscriptionClient = new WebClient();
                _DownloadWebPackageClient = new WebClient();
                _DownloadWebPackageProgress = 0.0;
                _PackageTempFilePath = "";

                Phase = UpdatePhase.Waiting;
                IsActionFinished = false;
                IsActionSuccessful = false;
                TotalProgress = 0.0;
                IsUpdateNeeded = false;
                
                // Only the package client gets handlers, and _Cleanup removes these same two
                // before cancelling.
                _DownloadWebPackageClient.DownloadProgressChanged += _OnDownloadWebPackageProgressChanged;
                _DownloadWebPackageClient.DownloadFileCompleted += _OnDownloadWebPackageCompleted;
            }
            catch (Exception e)
            {
                _Logger.Error(e, "_Initialize: Caught unexpected exception");
            }
        }

        /// <summary>
        /// Cleanup model
        /// </summary>
        private void _Cleanup()
        {
            try
            {
                // The guard makes a second call do nothing until _Initialize has run again.
                if (!_IsDisposed)
                {
                    _IsDisposed = true;

                    // The handlers are detached before CancelAsync, so cancelling a running
                    // download does not reach _OnDownloadWebPackageCompleted or send a failure to
                    // metrics.
                    _DownloadWebPackageClient.DownloadProgressChanged -= _OnDownloadWebPackageProgressChanged;
                    _DownloadWebPackageClient.DownloadFileCompleted -= _OnDownloadWebPackageCompleted;
                    _DownloadWebPackageClient.CancelAsync();

                    _StorageFolder = null;
                    _InstalledPackageVersion = null;
                    _WebPackageVersion = null;
                    _WebPackageMD5 = null;
                    _WebPackageURL = null;

                    // After this the clients are null, so Check and DownloadAsync can only succeed
                    // again once _Initialize has run.
                    _CheckInternetConnectionClient.Dispose(); 
                    _CheckInternetConnectionClient = null;
                    _DownloadWebSubscriptionClient.Dispose();
                    _DownloadWebSubscriptionClient = null;
                    _DownloadWebPackageClient.Dispose();
                    _DownloadWebPackageClient = null;
                    _DownloadWebPackageProgress = 0.0;
                    _PackageTempFilePath = "";
                            
                    Phase = UpdatePhase.Waiting;
                    IsActionFinished = false;
                    IsActionSuccessful = false;
                    TotalProgress = 0.0;
                    IsUpdateNeeded = false;
                }
            }
            catch (Exception e)
            {
                _Logger.Error(e, "_Cleanup: Caught unexpected exception");
            }
        }

        /// <summary>
        /// Notify all registered objects that at least one state has been updated.
        /// </summary>
        private void _NotifyRegistersWhenStatusUpated()
        {
            try
            {
                // Copying the delegate first means a handler removed on another thread between the
                // null check and the call cannot cause a null invocation. Handlers receive null
                // EventArgs. An exception from one handler stops the rest of the invocation list
                // and is only logged.
                EventHandler statusChanged = StatusUpdated;
                if (statusChanged != null)
                {
                    statusChanged(this, null);
                }
            }
            catch (Exception e)
            {
                _Logger.Error(e, "_NotifyRegistersWhenStatusUpated: Caught unexpected exception");
            }
        }

        /// <summary>
        /// A method to handle the DownloadProgressChanged Event of the download client
        /// </summary>
        /// <param name="sender">The Object which send out the event.</param>
        /// <param name="e">The Event Arguments</param>
        private void _OnDownloadWebPackageProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            try
            {
                // This is the download percentage of this callback, from 0 to 100. The difference
                // from the cached percentage is added at a weight of 0.75; for example, going from
                // 40 to 50 percent adds 7.5 to TotalProgress.
                double thisProgress = (double)e.BytesReceived / (double)e.TotalBytesToReceive * 100.0;
                double progressChanged = thisProgress - _DownloadWebPackageProgress;

                // A change of 0.0099 percentage points or less causes no update. A negative
                // difference is skipped too, such as when TotalBytesToReceive is -1 for an unknown
                // length.
                if (progressChanged > 0.0099)
                {
                    _DownloadWebPackageProgress = thisProgress;
                    IsActionFinished = false;
                    IsActionSuccessful = false;
                    TotalProgress += progressChanged*0.75;
                    _NotifyRegistersWhenStatusUpated();
                }
            }
            catch(Exception exception)
            {
                _Logger.Error(exception, "_OnDownloadWebPackageProgressChanged: Caught unexpected exception");
            }
        }

        /// <summary>
        /// A method to handle the DownloadFileCompleted Event of the download client
        /// </summary>
        /// <param name="sender">The Object which send out the event.</param>
        /// <param name="e">The Event Arguments</param>
        private void _OnDownloadWebPackageCompleted(object sender, AsyncCompletedEventArgs e)
        {
            try
            {
                bool isRenamed = false;
                if (e.Error == null)
                {
                    // File.Move below fails if the target exists, so a previous package file is
                    // removed first.
                    if (File.Exists(UpdateConfig.PackageFilePath))
                    {
                        _TryToDeleteFiles(_StorageFolder, Path.GetFileName(UpdateConfig.PackageFilePath));
                    }

                    // Both checks always run so the failure metric can name each result. They
                    // decide the outcome only when App.ToVerify is set; otherwise the downloaded
                    // file is renamed into place regardless.
                    bool isCheckPackageMD5Valid = CheckPackageMD5.CheckInstallPackageMD5(_PackageTempFilePath, _WebPackageMD5);
                    bool isTrustStatusValid = FileValidator.GetTrustStatus(_PackageTempFilePath) == FileValidator.TrustStatus.FileTrusted;
                    if (App.ToVerify ? (isCheckPackageMD5Valid && isTrustStatusValid) : true)
                    {
                        _TryToRenameFile(_PackageTempFilePath, UpdateConfig.PackageFilePath);
                        // The rename counts only if the temporary file is gone and the final file
                        // exists, because _TryToRenameFile logs errors instead of throwing. Phase
                        // becomes Finished only in that case.
                        isRenamed = !File.Exists(_PackageTempFilePath) && File.Exists(UpdateConfig.PackageFilePath);
                        Phase = isRenamed ? UpdatePhase.Finished : UpdatePhase.Failed;
                    }
                    else
                    {
                        // Verification failed, so the metric detail states whether the MD5 check
                        // and the trust check each came out valid or invalid.
                        Phase = UpdatePhase.Failed;
                        MetricsWrapper.ReportSelfUpdateStatus(_InstalledPackageVersion, 
                                                              _WebPackageVersion, 
                                                              false, 
                                                              string.Format("package MD5 is {0}, and Package Certificate is {1}.", 
                                                                            isCheckPackageMD5Valid?"valid":"invalid",
                                                                            isTrustStatusValid?"valid":"invalid"));
                    }
                }
                else
                {
                    // A download error is logged and reported as a failure, and Phase is not
                    // changed on this path.
                    _Logger.Warn("_OnDownloadWebPackageCompleted Error Message = " + e.Error.Message);
                    MetricsWrapper.ReportSelfUpdateStatus(_InstalledPackageVersion, _WebPackageVersion, false, e.Error.Message);
                }

                // Every outcome finishes the action; only a package renamed into place succeeds.
                IsActionFinished = true;
                IsActionSuccessful = isRenamed;
                TotalProgress = UpdateConfig.ProgressEnd;
                _NotifyRegistersWhenStatusUpated();

                // Temporary download files are removed on every outcome that reaches this line,
                // whether or not the rename worked.
                _TryToDeleteFiles(_StorageFolder, UpdateConfig.PackageTempFileFilterPattern);
            }
            catch (Exception exception)
            {
                // If anything above throws, this handler raises no status notification; the
                // failure goes only to metrics and the log.
                MetricsWrapper.ReportSelfUpdateStatus(_InstalledPackageVersion, _WebPackageVersion, false, exception.Message);
                _Logger.Error(exception);
            }
        }

        /// <summary>
        /// To judge whether the wep package is valid.
        /// </summary>
        /// <param name="subscription">The subscription</param>
        /// <returns>Whether the web package is valid.</returns>
        private bool _IsValidUpdatePackage(Subscription subscription)
        {
            bool isValid = false;
            try
            {
                if (subscription != null && subscription.PublishTargets != null && subscription.PublishTargets.Count > 0)
                {
                    // With publish targets, SubscriptionValidator.GetMatchedTarget chooses by app
                    // version, OS version, channel, language and region. A match supplies the
                    // package address and MD5 as given, and _WebPackageVersion keeps its default.
                    PublishTarget target = SubscriptionValidator.GetMatchedTarget(subscription.PublishTargets, _GetAppVersion().ToString(), _GetOSVersion().ToString(), _GetAppChannel(), _GetOSLanguage(), _GetOSRegion());
                    isValid = target != null;
                    if(isValid)
                    {
                        _WebPackageURL = target.WebPackage.Address;
                        _WebPackageMD5 = target.WebPackage.MD5;
                    }
                }
                else if (subscription != null)
                {
                    Version webPackageVersion = new Version(subscription.Version);

                    if (!webPackageVersion.Equals(new Version(UpdateConfig.DefaultVersionValue)) &&
                    webPackageVersion > _InstalledPackageVersion)
                    {
                        // In this branch the address goes through WebRequestFormat with the
                        // current tick count, unlike in the target branch.
                        _WebPackageURL = string.Format(UpdateConfig.WebRequestFormat, subscription.Address, DateTime.Now.Ticks);
                        _WebPackageMD5 = subscription.MD5;
                        _WebPackageVersion = webPackageVersion;
                        isValid = true;
                    }
                }
            }
            catch(Exception e)
            {
                isValid = false;
                _Logger.Error(e);
            }

            return isValid;
        }

        /// <summary>
        /// Judge whether we need to keep the product stable.
        /// </summary>
        /// <param name="days">The days we need to keep stable </param>
        /// <returns>True if need to keep stable, otherwise false.</returns>
        private bool _NeedToKeepStable(int days)
        {
            bool toKeepStable = false;
            try
            {
                // Zero or negative days turn the check off, and the finally block still logs the
                // result.
                if(days <= 0)
                {
                    toKeepStable = false;
                    return toKeepStable;
                }

                string strInstallDate;
                // A missing key or value throws on dereference, and unparsable text throws at
                // ParseExact. Both count as not keeping stable, so the update can proceed.
                using (RegistryKey installDateKey = Registry.LocalMachine.OpenSubKey(UpdateConfig.InstallDateTimeKey))
                {
                    strInstallDate = ((string)installDateKey.GetValue(UpdateConfig.InstallDateTimeValueName)).Trim();
                }
                // The stored text must be in the invariant culture's general "G" format: month,
                // day and year followed by the time.
                DateTime installDate = DateTime.ParseExact(strInstallDate, "G", CultureInfo.InvariantCulture);
                // Example: installed 3 days ago with days = 7 gives 3 < 7, so the install is kept
                // stable and Check reports no update needed.
                toKeepStable = (DateTime.Now - installDate).TotalDays < days;
            }
            catch
            {
                toKeepStable = false;
            }
            finally
            {
                _Logger.Info("toKeepStable={0}, keepStableDays={1}.", toKeepStable, days);
            }

            return toKeepStable;
        }

        #region  Helper methods
        /// <summary>
        /// Helper function to load and validate subscription xml file.
        /// </summary>
        /// <returns>The subscription xml file</returns>
        private static Subscription _LoadSubscriptionXMLFile() 
        {
            Subscription subscription = null;
            try
            {
                // A local subscription file, when present, takes priority over the downloaded one.
                string xmlPath = System.IO.File.Exists(App.LocalSubscriptionFilePath) ? App.LocalSubscriptionFilePath : UpdateConfig.SubscriptionFilePath;
                // The trust check applies only when App.ToVerify is set, but XSD validation always
                // runs. Parsing happens only after both pass, and any exception gives null.
                if ((App.ToVerify ? XMLFileValidator.GetTrustStatus(xmlPath) == XMLFileValidator.TrustStatus.FileTrusted : true) &&
                    SubscriptionValidator.ValidateXmlByXsd(xmlPath, UpdateConfig.SubscriptionXsdFilePath))
                {
                    subscription = SubscriptionValidator.ParseSubscriptionFromXml(xmlPath);
                }
            }
            catch(Exception e)
            {
                subscription = null;
                _Logger.Error(e);
            }

            return subscription;
        }

        /// <summary>
        /// Helper function to delete the files in a folder which match the filter pattern.
        /// </summary>
        /// <param name="folder">The folder to search in.</param>
        /// <param name="filterPattern">The search pattern of the files to delete.</param>
        private static void _TryToDeleteFiles(DirectoryInfo folder, string filterPattern)
        {
            try
            {
                if (folder != null && folder.Exists)
                {
                    // The pattern is a file-name pattern for GetFiles, not a regular expression. A
                    // failed delete leaves the loop, so the files after it in the list remain.
                    FileInfo[] matchedFiles = folder.GetFiles(filterPattern);
                    foreach (FileInfo matchedFile in matchedFiles)
                    {
                        matchedFile.Delete();
                    }
                }
            }
            catch (Exception e)
            {
                _Logger.Error(e);
            }
        }

        /// <summary>
        /// Helper function to rename a file.
        /// </summary>
        /// <param name="oldName">The current file path.</param>
        /// <param name="newName">The new file path.</param>
        private static void _TryToRenameFile(string oldName, string newName)
        {
            try
            {
                // File.Move throws when the target exists or the source is missing. The error is
                // only logged, so callers must check the files themselves, as the download
                // completion does.
                File.Move(oldName, newName);
            }
            catch (Exception e)
            {
                _Logger.Error(e);
            }
        }

        /// <summary>
        /// Helper function to get the old version from the upgrade argument.
        /// </summary>
        /// <param name="argument">The command line argument.</param>
        /// <returns>The parsed version, or null if the argument has no version.</returns>
        private static Version _ParseVersionFromArgument(string argument)
        {
            Version parsedVersion = null;
            try
            {
                if (argument.IndexOf(UpdateArgumentFlag) == 0)
                {
                    string versionText = argument.Substring(UpdateArgumentFlag.Length);
                    parsedVersion = new Version(versionText);
                }
            }
            catch (Exception e)
            {
                parsedVersion = null;
                _Logger.Error(e, "_ParseVersionFromArgument: Caught unexpected exception");
            }

            return parsedVersion;
        }

        /// <summary>
        /// Helper function to get the version of the running application.
        /// </summary>
        /// <returns>The application version.</returns>
        private static Version _GetAppVersion()
        {
            Version appVersion = new Version(UpdateConfig.DefaultVersionValue);
            try
            {
                // This is the version of the entry assembly, the executable that started the
                // process. When there is none, the call throws and the default version is used.
                appVersion = Assembly.GetEntryAssembly().GetName().Version;
            }
            catch
            {
                appVersion = new Version(UpdateConfig.DefaultVersionValue);
            }

            return appVersion;
        }

        /// <summary>
        /// Helper function to get the OS version from the OS core file.
        /// </summary>
        /// <returns>The OS version.</returns>
        private static Version _GetOSVersion()
        {
            Version osVersion = new Version(UpdateConfig.DefaultVersionValue);
            try
            {
                // VersionRegularPattern picks the version part out of the core file's FileVersion
                // text. No match or an unreadable file makes the Version constructor or the read
                // throw, so DefaultVersionValue is returned.
                Regex versionRegex = new Regex(UpdateConfig.VersionRegularPattern);
                string coreFileVersion = FileVersionInfo.GetVersionInfo(UpdateConfig.OSCoreFileFullPath).FileVersion;
                osVersion = new Version(versionRegex.Match(coreFileVersion).Value);
            }
            catch
            {
                osVersion = new Version(UpdateConfig.DefaultVersionValue);
            }

            return osVersion;
        }

        /// <summary>
        /// Helper function to get the channel of the installed package.
        /// </summary>
        /// <returns>The channel.</returns>
        private static string _GetAppChannel()
        {
            string channel = UpdateConfig.DefaultChannelValue;
            try
            {
                // A missing key or value throws on dereference and falls back to
                // DefaultChannelValue.
                using (RegistryKey channelKey = Registry.LocalMachine.OpenSubKey(UpdateConfig.InstalledPackageChannelKey))
                {
                    channel = ((string)channelKey.GetValue(UpdateConfig.InstalledPackageChannelValueName)).Trim();
                }
            }
            catch
            {
                channel = UpdateConfig.DefaultChannelValue;
            }

            return channel;
        }

        /// <summary>
        /// Helper function to get the UI language.
        /// </summary>
        /// <returns>The language.</returns>
        private static string _GetOSLanguage()
        {
            string language = "en";
            try
            {
                // The language is taken from the resource text Common.Lang, not from OS settings,
                // and "en" is used if reading it fails.
                language = Norvomex.Resource.Text.Common.Lang;
            }
            catch
            {
                language = "en";
            }

            return language;
        }

        /// <summary>
        /// Helper function to get the region of the current culture.
        /// </summary>
        /// <returns>The locale id.</returns>
        private static int _GetOSRegion()
        {
            // This is the locale identifier of the current thread's culture, for example 1033 for
            // en-US. It is passed to GetMatchedTarget as the region.
            return CultureInfo.CurrentCulture.LCID;
        }
        #endregion

        #region  Helper properties
        /// <summary>
        /// property to store the storage folder info.
        /// </summary>
        private DirectoryInfo _StorageFolder { set; get; }

        /// <summary>
        /// property to store the installed package version.
        /// </summary>
        private Version _InstalledPackageVersion { set; get; }

        /// <summary>
        /// property to store the web package version.
        /// </summary>
        private Version _WebPackageVersion { set; get; }

        /// <summary>
        /// property to store the web package md5.
        /// </summary>
        private string _WebPackageMD5 { set; get; }

        /// <summary>
        /// property to store the web package url.
        /// </summary>
        private string _WebPackageURL { set; get; }

        /// <summary>
        /// The web client to check Internet connection.
        /// </summary>
        private WebClient _CheckInternetConnectionClient { set; get; }

        /// <summary>
        /// The web client to download web subscription.
        /// </summary>
        private WebClient _DownloadWebSubscriptionClient { set; get; }

        /// <summary>
        /// The web client to download web update package.
        /// </summary>
        private WebClient _DownloadWebPackageClient { set; get; }

        /// <summary>
        /// Cached progress value of download client.
        /// </summary>
        private double _DownloadWebPackageProgress { set; get; }

        /// <summary>
        /// cache the temp download file path.
        /// </summary>
        private string _PackageTempFilePath { set; get; }

        /// <summary>
        /// indicates whether the model is disposed.
        /// </summary>
        private bool _IsDisposed { set; get; }

        /// <summary>
        /// NLog variable
        /// </summary>
        private static readonly Logger _Logger = NLog.LogManager.GetCurrentClassLogger();


        #endregion
    }
}
