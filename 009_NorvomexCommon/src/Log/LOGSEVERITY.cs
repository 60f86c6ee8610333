using System;

namespace Norvomex.Common.Log
{
    /// <summary>
    /// Kinds of log lines. Single bits, so that Logger.LogTypes can hold the set that is written.
    /// </summary>
    [Flags]
    public enum LOGSEVERITY
    {
        DEBUG = 1,
        DETAIL = 2,
        INFO = 4,
        WARN = 8,
        ERROR = 16,
        FATAL = 32,
        LOG_INFO = INFO,
        LOG_ERROR = ERROR,
    }
}
