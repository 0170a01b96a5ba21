/*
 * Logger that records nothing: every Is*Enabled flag is false and every method returns without
 * output. It fits where an ILoggingService is required and no output is wanted.
 */
using System;
using System.Globalization;
using SydaRa.Talratro.Client.Core.Crosscutting.Logging.Interfaces;

namespace SydaRa.Talratro.Client.Core.Crosscutting.Logging
{
    /// <summary>
    /// Internal, so only this assembly can create it.
    /// </summary>
    internal class StubLoggingService : ILoggingService
    {
        public bool IsDebugEnabled
        {
            get { return false; }
        }

        public bool IsErrorEnabled
        {
            get { return false; }
        }

        public bool IsFatalEnabled
        {
            get { return false; }
        }

        public bool IsInfoEnabled
        {
            get { return false; }
        }

        public bool IsWarnEnabled
        {
            get { return false; }
        }

        public void Debug(object message)
        {
            return;
        }

        public void DebugFormatted(string format, params object[] args)
        {
            return;
        }

        public void Error(object message)
        {
            return;
        }

        /// <summary>
        /// The text is built and then dropped, so this overload still pays for a format call
        /// although it has no effect.
        /// </summary>
        public void Error(object message, Exception exception)
        {
            string info = string.Format("{0}. {1}", message, exception);
        }

        /// <summary>
        /// Also formats before dropping the result, so a format string that doesn't match args
        /// still throws FormatException here, just as in AnalyticsLoggingService.
        /// </summary>
        public void ErrorFormatted(string format, params object[] args)
        {
            string info = string.Format(CultureInfo.InvariantCulture, format, args);
        }

        public void Fatal(object message)
        {
            return;
        }

        public void Fatal(object message, Exception exception)
        {
            string info = string.Format("{0}. {1}", message, exception);
        }

        public void FatalFormatted(string format, params object[] args)
        {
            string info = string.Format(CultureInfo.InvariantCulture, format, args);
        }

        public void Info(object message)
        {
            return;
        }

        public void InfoFormatted(string format, params object[] args)
        {
            return;
        }

        public void Warn(object message)
        {
            return;
        }

        public void Warn(object message, Exception exception)
        {
            string info = string.Format("{0}. {1}", message, exception);
        }

        public void WarnFormatted(string format, params object[] args)
        {
            string info = string.Format(CultureInfo.InvariantCulture, format, args);
        }
    }
}
