/*
 * Keeps Windows from sleeping on demand through SetThreadExecutionState, exposed both as methods
 * and as lazily created RelayCommands for binding. Both calls are posted to the UI thread because
 * the execution state belongs to the calling thread. The System plus Continus flags set there stay
 * in force until the UI thread calls again with Continus alone, which drops the system
 * requirement.
 */
using System;
using System.Runtime.InteropServices;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Threading;
using NLog;

namespace Norvomex.Helper
{
    /// <summary>
    /// 系统睡眠管理
    /// </summary>
    public static class SystemSleepManagement
    {
        #region Public Methods

        /// <summary>
        ///     防止系统睡眠
        /// </summary>
        public static void PreventSleep()
        {
            try
            {
                // When this is called off the UI thread, the native call runs later through the
                // dispatcher, so errors inside it are not caught here. The returned previous state
                // is not used.
                DispatcherHelper.CheckBeginInvokeOnUI(() => { SetThreadExecutionState(ExecutionFlag.System | ExecutionFlag.Continus); });
            }
            catch (Exception e)
            {
                Logger.Error(e, "PreventSleep fail.");
            }
        }

        /// <summary>
        ///     恢复系统睡眠
        /// </summary>
        public static void ResotreSleep()
        {
            try
            {
                DispatcherHelper.CheckBeginInvokeOnUI(() => { SetThreadExecutionState(ExecutionFlag.Continus); });
            }
            catch (Exception e)
            {
                Logger.Error(e, "ResotreSleep fail.");
            }
        }

        /// <summary>
        ///     防止系统睡眠命令
        /// </summary>
        public static RelayCommand PreventSleepCommand
        {
            // Created on first access and reused after that.
            get { return _PreventSleepCommand ?? (_PreventSleepCommand = new RelayCommand(PreventSleep)); }
        }

        /// <summary>
        ///     恢复系统睡眠命令
        /// </summary>
        public static RelayCommand ResotreSleepCommand
        {
            get { return _ResotreSleepCommand ?? (_ResotreSleepCommand = new RelayCommand(ResotreSleep)); }
        }

        #endregion Public Methods

        #region Private Fields

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private static RelayCommand _PreventSleepCommand;
        private static RelayCommand _ResotreSleepCommand;

        #endregion Private Fields

        #region Flags

        [Flags]
        private enum ExecutionFlag : uint
        {
            /// <summary>
            /// Windows execution-state flags: System keeps the system awake, Display keeps the
            /// screen on, and Continus keeps the setting until it is changed.
            /// </summary>
            System = 0x00000001,
            Display = 0x00000002,
            Continus = 0x80000000,
        }

        #endregion Flags

        #region Native Methods

        /// <summary>
        ///     设置线程执行状态
        /// </summary>
        /// <param name="flags">线程执行状态枚举</param>
        /// <returns>线程执行状态</returns>
        [DllImport("kernel32.dll")]
        private static extern uint SetThreadExecutionState(ExecutionFlag flags);

        #endregion Native Methods
    }
}
