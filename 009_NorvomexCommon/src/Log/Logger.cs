using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using NLog;
using NLog.Config;
using NLog.Targets;

namespace Norvomex.Common.Log
{
    /// <summary>
    /// Log of the share and discovery stack and its client: one file a process under
    /// %LOCALAPPDATA%\NorvoMex\Logs, written through its own NLog factory so that the
    /// configuration of the application's NLog loggers is left as it is.
    /// </summary>
    public static class Logger
    {
        private static readonly NLog.Logger _logger;

        static Logger()
        {
            LogTypes = LOGSEVERITY.DEBUG | LOGSEVERITY.DETAIL | LOGSEVERITY.INFO | LOGSEVERITY.WARN | LOGSEVERITY.ERROR | LOGSEVERITY.FATAL;
            var logLocation = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "NorvoMex", "Logs");

            var target = new FileTarget("common")
            {
                FileName = Path.Combine(logLocation, Path.GetFileNameWithoutExtension(AppDomain.CurrentDomain.FriendlyName) + ".log"),
                Layout = "${longdate} ${level:uppercase=true} [${threadid}] ${message}",
            };
            var config = new LoggingConfiguration();
            config.AddRule(LogLevel.Trace, LogLevel.Fatal, target);
            _logger = new LogFactory(config).GetLogger("Norvomex");
        }

        /// <summary>
        /// The kinds of lines that are written; the share SDK is initialised with the same set.
        /// </summary>
        public static LOGSEVERITY LogTypes { get; set; }

        public static void Log(string message, LOGSEVERITY severity = LOGSEVERITY.DEBUG)
        {
            if ((LogTypes & severity) == 0)
            {
                return;
            }

            _logger.Log(ToLevel(severity), message);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void LogMethodEntry(LOGSEVERITY severity = LOGSEVERITY.DEBUG)
        {
            Log("Enter " + CallerName(), severity);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void LogMethodExit(LOGSEVERITY severity = LOGSEVERITY.DEBUG)
        {
            Log("Exit " + CallerName(), severity);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void LogMethodException(string message, LOGSEVERITY severity = LOGSEVERITY.ERROR)
        {
            Log("Exception in " + CallerName() + ": " + message, severity);
        }

        /// <summary>
        /// Type and name of the method that called the public Logger method.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string CallerName()
        {
            var method = new StackFrame(2).GetMethod();
            if (method == null)
            {
                return string.Empty;
            }

            return method.DeclaringType == null ? method.Name : method.DeclaringType.FullName + "." + method.Name;
        }

        private static LogLevel ToLevel(LOGSEVERITY severity)
        {
            switch (severity)
            {
                case LOGSEVERITY.DETAIL: return LogLevel.Trace;
                case LOGSEVERITY.INFO: return LogLevel.Info;
                case LOGSEVERITY.WARN: return LogLevel.Warn;
                case LOGSEVERITY.ERROR: return LogLevel.Error;
                case LOGSEVERITY.FATAL: return LogLevel.Fatal;
                default: return LogLevel.Debug;
            }
        }
    }
}
