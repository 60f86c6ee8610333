using System;
using System.Globalization;
using System.Threading;
using System.Windows;
using GalaSoft.MvvmLight.Threading;
using Norvomex.Foundation.Native;
using Norvomex.Foundation.WaitFile;
using Norvomex.ViewModel;

namespace Norvomex
{
    /// <summary>
    /// The desktop client. Its start window is View/MainWindow; a later start hands its files to
    /// the running client and ends without a window.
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
            if (WaitFileServer.Send(e.Args))
            {
                // WM_SHOWME brings the running client's window to the front.
                NativeMethods.PostMessage(NativeMethods.HwndBroadcast, NativeMethods.WmShowme, IntPtr.Zero, IntPtr.Zero);
                Shutdown();
                return;
            }
            WaitFileServer.Instance.Start();
            // Files handed over on the command line (e.g. Explorer's "Send to") wait for a peer.
            foreach (var file in e.Args)
            {
                WaitFileServer.Instance.Add(file);
            }
            // The keyed locator is made on its first look-up, and its static constructor sets the
            // ServiceLocator provider that MainWindow_Loaded needs whatever page the window opens on.
            FindResource("Locator");
            base.OnStartup(e);
            new View.MainWindow().Show();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            ViewModelLocator.Cleanup();
            base.OnExit(e);
        }
    }
}
