using System.Globalization;
using System.Threading;
using System.Windows;
using GalaSoft.MvvmLight.Threading;
using Norvomex.Foundation.WaitFile;
using Norvomex.ViewModel;

namespace Norvomex
{
    /// <summary>
    /// The desktop client. Its start window is View/MainWindow (StartupUri).
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// The UI culture chosen in Settings; worker threads take it over.
        /// </summary>
        public static CultureInfo cuf;

        /// <summary>
        /// Runs before the resources (and so the view model locator) are created.
        /// </summary>
        public App()
        {
            DispatcherHelper.Initialize();
            cuf = new CultureInfo(Norvomex.Properties.Settings.Default.CultureInfoStr);
            Thread.CurrentThread.CurrentUICulture = cuf;
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            // Files handed over on the command line (e.g. Explorer's "Send to") wait for a peer.
            foreach (var file in e.Args)
            {
                WaitFileServer.Instance.Add(file);
            }
            base.OnStartup(e);
        }

        protected override void OnExit(ExitEventArgs e)
        {
            ViewModelLocator.Cleanup();
            base.OnExit(e);
        }
    }
}
