using System;

namespace QUALANIX.WinQI.Common.Logging
{
    /// <summary>
    /// Severity of a log message. The order matters: ConsoleLogger sends Warning and everything
    /// above it to standard error.
    /// </summary>
    public enum LogLevel
    {
        Trace,
        Debug,
        Information,
        Warning,
        Error,
        Critical
    }

    public interface ILogger
    {
        void Log(LogLevel level, IFormattable message, Exception exception);
    }
}
