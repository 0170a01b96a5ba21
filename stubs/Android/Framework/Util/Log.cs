// Stand-in for Android.Util.Log: each entry is one device output line "log X/TAG: message".
using System;

namespace Android.Util
{
    public static class Log
    {
        private static int Write(string level, string tag, string format, object[] args)
        {
            var message = format;
            if (args != null && args.Length > 0)
            {
                try
                {
                    message = string.Format(format, args);
                }
                catch (FormatException)
                {
                    message = format + " " + string.Join(" ", args);
                }
            }

            Android.OS.DeviceHost.Print("log " + level + "/" + tag + ": " + (message ?? string.Empty).TrimEnd().Replace("\r", string.Empty).Replace("\n", "\\n"));
            // Always 0, where Android's Log methods return the number of bytes written.
            return 0;
        }

        public static int Verbose(string tag, string format, params object[] args) { return Write("V", tag, format, args); }

        public static int Info(string tag, string format, params object[] args) { return Write("I", tag, format, args); }

        public static int Warn(string tag, string format, params object[] args) { return Write("W", tag, format, args); }

        public static int Error(string tag, string format, params object[] args) { return Write("E", tag, format, args); }
    }
}
