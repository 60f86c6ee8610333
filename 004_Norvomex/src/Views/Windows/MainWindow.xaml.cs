/*
 * Main application window. On load it reports an app launch to MetricsCollection. On close it runs
 * view-model cleanup, closes ChooseRolePage.Sem when it is set, and then lets the base window
 * finish closing, with log entries at the start and end of that sequence.
 */
using System;
using System.Windows;
using Norvomex.Common.Log;
using Norvomex.Helper;
using Norvomex.ViewModels;
using Norvomex.Views.Pages;

namespace Norvomex.Views.Windows
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {
        #region constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="MainWindow"/> class.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();

            Initialize();
        }

        #endregion constructors

        protected override void OnClosed(EventArgs e)
        {
            try
            {
                Logger.Log("MainWindow.OnClosed--------------------------start", LOGSEVERITY.INFO);
                // If Cleanup, ViewModelLocator.Cleanup or closing Sem throws, the remaining steps,
                // base.OnClosed and the end log entry are skipped, and only the exception message
                // is logged.
                Cleanup();

                ViewModelLocator.Cleanup();

                if (ChooseRolePage.Sem != null)
                {
                    ChooseRolePage.Sem.Close();
                }
                base.OnClosed(e);
                Logger.Log("MainWindow.OnClosed--------------------------end", LOGSEVERITY.INFO);

            }
            catch (Exception ex)
            {
                Logger.LogMethodException(ex.Message, LOGSEVERITY.ERROR);
            }

        }

        //when this window loaded
        private void OnWindowLoaded(object sender, RoutedEventArgs e)
        {
            try
            {
                Logger.LogMethodEntry(LOGSEVERITY.INFO);
                // An exception from launch metrics is swallowed by the empty catch, so it does not
                // stop the window from loading; in that case the exit log entry is skipped.
                MetricsCollection.GetMetricsInstance().LaunchApp();
                Logger.LogMethodExit(LOGSEVERITY.INFO);
            }
            catch {
                //nothing to do
            }
        }

        //when this window unloaded
        private void OnWindowUnloaded(object sender, RoutedEventArgs e)
        {
        }

        #region methods

        private void Initialize()
        {
        }

        private void Cleanup()
        {
        }

        #endregion methods
    }
}
