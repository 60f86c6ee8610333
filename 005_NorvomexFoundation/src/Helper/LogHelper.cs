/*
 * Sends every logger's output to the debugger and to daily UTF-8 files under a given folder, at or
 * above the LogLevel property, which should be set before InitiateLogger runs.
 */
using NLog;

namespace Norvomex.Foundation.Helper
{
    using System.IO;
    using System.Text;
    using NLog.Config;
    using NLog.Targets;

    /// <summary>
    /// LogHelper
    /// </summary>
    public static class LogHelper
    {
        /// <summary>
        /// The exception and its stack trace are appended on a new line only when an exception is
        /// logged.
        /// </summary>
        private const string LogLayout = "${longdate}|${threadid}|${level:uppercase=true}|${logger:shortName=true}|${message}${onexception:inner=${newline}${exception:format=tostring,stacktrace}}";

        public static LogLevel LogLevel { get; set; }
        /// <summary>
        /// 初始化日志
        /// </summary>
        /// <param name="logPath">日志路径</param>
        public static void InitiateLogger(string logPath)
        {
            var config = new LoggingConfiguration();

            var debuggerTarget = new DebuggerTarget { Layout = LogLayout };
            config.AddTarget("debug", debuggerTarget);

            // The ${shortdate} file name gives one file per day inside logPath.
            var fileTarget = new FileTarget()
            {
                Layout = LogLayout,
                FileName = Path.Combine(logPath, "${shortdate}.log"),
                Encoding = Encoding.UTF8
            };
            config.AddTarget("file", fileTarget);

            // An unset level falls back to Error.
            if (LogLevel == default(LogLevel))
            {
                LogLevel = LogLevel.Error;
            }

            var rule1 = new LoggingRule("*", LogLevel, debuggerTarget);
            var rule2 = new LoggingRule("*", LogLevel, fileTarget);

            config.LoggingRules.Add(rule1);
            config.LoggingRules.Add(rule2);

            // Assigning this replaces any earlier configuration, so calling again resets both
            // targets.
            LogManager.Configuration = config;
        }
    }
}
