/*
 * Forwards errors, warnings and fatal messages to an analytics tracker as exception reports, and
 * drops debug and info messages. Fatal calls pass true to TrackException, while error and warning
 * calls pass false, so the tracker receives errors and warnings alike. The Is*Enabled flags match
 * this: error, warn and fatal report true, and debug and info report false.
 */
using System;
using System.Globalization;
using SydaRa.Talratro.Client.Core.Crosscutting.Analytics.Interfaces;
using SydaRa.Talratro.Client.Core.Crosscutting.Logging.Interfaces;

namespace SydaRa.Talratro.Client.Core.Crosscutting.Logging
{
    public class AnalyticsLoggingService : ILoggingService
    {
        private readonly IAnalyticsTracker tracker;

        public AnalyticsLoggingService(IAnalyticsTracker tracker)
        {
            this.tracker = tracker;
        }

        public bool IsDebugEnabled
        {
            get { return false; }
        }

        public bool IsErrorEnabled
        {
            get { return true; }
        }

        public bool IsFatalEnabled
        {
            get { return true; }
        }

        public bool IsInfoEnabled
        {
            get { return false; }
        }

        public bool IsWarnEnabled
        {
            get { return true; }
        }

        public void Debug(object message)
        {
            return;
        }

        public void DebugFormatted(string format, params object[] args)
        {
            return;
        }

        /// <summary>
        /// A null message sends nothing; otherwise its ToString text is reported as non-fatal.
        /// </summary>
        public void Error(object message)
        {
            if (message != null)
            {
                this.tracker.TrackException(false, message.ToString());
            }               
        }

        /// <summary>
        /// Unlike the one-argument form, a null message is not skipped: it formats as empty, so the
        /// report starts with ". " and then the exception's text. This form uses the current
        /// culture, while the Formatted methods use the invariant culture.
        /// </summary>
        public void Error(object message, Exception exception)
        {
            string info = string.Format("{0}. {1}", message, exception);
            this.tracker.TrackException(false, info);
        }

        /// <summary>
        /// Formats with the invariant culture, so numbers and dates in args read the same on every
        /// device; a format string that doesn't match args throws FormatException to the caller.
        /// </summary>
        public void ErrorFormatted(string format, params object[] args)
        {
            string info = string.Format(CultureInfo.InvariantCulture, format, args);
            this.tracker.TrackException(false, info);            

        }

        public void Fatal(object message)
        {
            if (message != null)
            {
                this.tracker.TrackException(true, message.ToString());
            }
        }

        public void Fatal(object message, Exception exception)
        {
            string info = string.Format("{0}. {1}", message, exception);
            this.tracker.TrackException(true, info);
        }

        public void FatalFormatted(string format, params object[] args)
        {
            string info = string.Format(CultureInfo.InvariantCulture, format, args);
            this.tracker.TrackException(true, info); 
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
            if (message != null)
            {
                this.tracker.TrackException(false, message.ToString());
            }
        }

        public void Warn(object message, Exception exception)
        {
            string info = string.Format("{0}. {1}", message, exception);
            this.tracker.TrackException(false, info);
        }

        public void WarnFormatted(string format, params object[] args)
        {
            string info = string.Format(CultureInfo.InvariantCulture, format, args);
            this.tracker.TrackException(false, info); 
        }
    }
}
