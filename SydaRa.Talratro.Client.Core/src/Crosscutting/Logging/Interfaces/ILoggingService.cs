/*
 * Declares leveled logging at Debug, Info, Warn, Error and Fatal. Each level has a plain message
 * method and a Formatted one, and Warn, Error and Fatal also take an Exception. An Is...Enabled
 * flag for each level lets callers test that level before building a message.
 */
using System;
namespace SydaRa.Talratro.Client.Core.Crosscutting.Logging.Interfaces
{
    /// <summary>
    /// Leveled logger; the Formatted methods take a format string and its arguments.
    /// </summary>
    public interface ILoggingService
    {
        bool IsDebugEnabled { get; }
        bool IsErrorEnabled { get; }
        bool IsFatalEnabled { get; }
        bool IsInfoEnabled { get; }
        bool IsWarnEnabled { get; }
        void Debug(object message);
        void DebugFormatted(string format, params object[] args);
        void Error(object message);
        void Error(object message, Exception exception);
        void ErrorFormatted(string format, params object[] args);
        void Fatal(object message);
        void Fatal(object message, Exception exception);
        void FatalFormatted(string format, params object[] args);
        void Info(object message);
        void InfoFormatted(string format, params object[] args);
        void Warn(object message);
        void Warn(object message, Exception exception);
        void WarnFormatted(string format, params object[] args);
    }
}
