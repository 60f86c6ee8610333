/*
 * Runs the reporter as a one-shot command: on startup it reads the command-line arguments, picks a
 * handler by flag (install, uninstall, or anything else), and shuts the application down with exit
 * code 0 when the handler returns true and 1 otherwise. Each handler reports through
 * MetricsWrapper, can show a warning box on failure, and requests shutdown through its out
 * parameter. Exceptions are caught at each level: the handlers and _Initialize log them, while
 * OnStartup and OnExit discard them.
 */
using NLog;
using System;
using System.Configuration;
using System.Diagnostics;
using System.Windows;
using System.Windows.Threading;

using Windows = Norvomex.Foundation.Core.ConfigurationManager;
using Win32 = Microsoft.Win32;
using Norvomex.Reporter.Helpers;
using Norvomex.Reporter.Models;
using Norvomex.Reporter.Assets.Strings;
using Path = System.IO.Path;

namespace Norvomex.Reporter
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private static readonly Logger _Logger = LogManager.GetCurrentClassLogger();

        protected override void OnStartup(StartupEventArgs e)
        {
            try
            {
                base.OnStartup(e);
                // Startup work runs only after base.OnStartup. _Initialize catches its own
                // exceptions and shuts down with code 1, so this outer catch only covers what
                // escapes that.
                _Initialize(e);
            }
            catch { }
        }

        protected override void OnExit(ExitEventArgs e)
        {
            try
            {
                // Cleanup runs before base.OnExit. An exception from either is discarded, so exit
                // still proceeds.
                _Cleanup();

                base.OnExit(e);
            }
            catch { }
        }

        private void _Initialize(StartupEventArgs e)
        {
            try
            {
                // Joins the arguments with a trailing space after each one, so args [a, b] give "a
                // b ". The result is used only for the trace log.
                var cmdArgs = "";
                foreach (var item in e.Args)
                {
                    cmdArgs += item + " ";
                }
                _Logger.Trace("Args is " + cmdArgs);

                var result = false;
                var toAutoShutdown = true;
                var toReportDirectly = ArgumentHelper.HasFlag(e, StartupEventFlags.DirectFlag);
                var toShowError = ArgumentHelper.HasFlag(e, StartupEventFlags.ShowErrorFlag);

                // Install is checked before uninstall, so when both flags are passed only the
                // install handler runs.
                if (ArgumentHelper.HasFlag(e, StartupEventFlags.InstallFlag))
                {
                    // Install
                    result = _InstallHandler(toReportDirectly, toShowError, out toAutoShutdown);
                }
                else if (ArgumentHelper.HasFlag(e, StartupEventFlags.UninstallFlag))
                {
                    // Uninstall
                    result = _UninstallHandler(toReportDirectly, toShowError, out toAutoShutdown);
                }
                else
                {
                    // Unknown cmd flag, nothing is reported; show error if requested because this case is abnormal.
                    result = _DefaultHandler(toReportDirectly, toShowError, out toAutoShutdown);
                }

                // Every handler sets toAutoShutdown to true, so this line always shuts down. The
                // exit code is 0 only when the handler returned true.
                if (toAutoShutdown) { Shutdown(result ? 0 : 1); }
            }
            catch (Exception ex)
            {
                _Logger.Error(ex);

                // Any exception while reading flags or running a handler ends the app with exit
                // code 1.
                Shutdown(1);
            }
        }

        private void _Cleanup()
        {
        }

        private bool _InstallHandler(bool toReportDirectly, bool toShowError, out bool toAutoShutdown)
        {
            var isActionOK = false;
            try
            {
                isActionOK = MetricsWrapper.ReportInstallMessage(toReportDirectly);
                // The warning box appears only when reporting returned false and the show-error
                // flag was passed. Its message is formatted with the install flag.
                if (!isActionOK & toShowError)
                {
                    MessageBox.Show(string.Format(Resource.ErrorRunCommandTips, StartupEventFlags.InstallFlag), string.Format(Resource.ErrorCaption, Resource.AppName), MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
            catch (Exception ex)
            {
                _Logger.Error(ex);

                isActionOK = false;
            }
            finally
            {
                // This is set in finally, so the out parameter is assigned and shutdown is
                // requested even when reporting threw.
                toAutoShutdown = true;

                _Logger.Trace("Report install message status: isActionOK={0}, toReportDirectly={1}, toShowError={2}, toAutoShutdown={3}", isActionOK, toReportDirectly, toShowError, toAutoShutdown);
            }

            return isActionOK;
        }

        private bool _UninstallHandler(bool toReportDirectly, bool toShowError, out bool toAutoShutdown)
        {
            var isActionOK = false;
            try
            {
                isActionOK = MetricsWrapper.ReportUninstallMessage(toReportDirectly);
                if (!isActionOK & toShowError)
                {
                    MessageBox.Show(string.Format(Resource.ErrorRunCommandTips, StartupEventFlags.UninstallFlag), string.Format(Resource.ErrorCaption, Resource.AppName), MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
            catch (Exception ex)
            {
                _Logger.Error(ex);

                isActionOK = false;
            }
            finally
            {
                toAutoShutdown = true;
                // When IsMainFamilly is false, a channel-specific uninstall page is started
                // through Process.Start. Because this sits in finally, it runs whether reporting
                // succeeded or threw.
                if (!Norvomex.Foundation.Core.ConfigurationManager.CurrentConfiguration.IsMainFamilly)
                {
                    Process.Start(new ProcessStartInfo(
                        string.Format("http://cdn.example/w/pc/{0}/uninstall.html", Norvomex.Foundation.Core.ConfigurationManager.CurrentConfiguration.Channel)
                        ));
                }

                _Logger.Trace("Report uninstall message status: isActionOK={0}, toReportDirectly={1}, toShowError={2}, toAutoShutdown={3}", isActionOK, toReportDirectly, toShowError, toAutoShutdown);
            }

            return isActionOK;
        }

        private bool _DefaultHandler(bool toReportDirectly, bool toShowError, out bool toAutoShutdown)
        {
            // Nothing is reported here and isActionOK is never set to true, so an unrecognized
            // command always returns false and the app exits with code 1.
            var isActionOK = false;
            try
            {
                if (toShowError)
                {
                    MessageBox.Show(string.Format(Resource.ErrorRunCommandTips, "unknown"), string.Format(Resource.ErrorCaption, Resource.AppName), MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
            catch (Exception ex)
            {
                _Logger.Error(ex);

                isActionOK = false;
            }
            finally
            {
                toAutoShutdown = true;
            }

            return isActionOK;
        }

        private void _OnDispatcherUnhandledExceptionHappened(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            try
            {
                // Marking the exception handled stops WPF from ending the app because of it.
                // Nothing is logged.
                e.Handled = true;
            }
            catch { }
        }
    }
}
