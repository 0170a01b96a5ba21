// Stand-in for Android.App Notification, NotificationManager and PendingIntent: the device lists posted notifications
// in a dump (`notification:N`) and a tap sends the PendingIntent.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.OS;

namespace Android.App
{
    [Flags]
    public enum NotificationFlags
    {
        ShowLights = 1,
        AutoCancel = 16,
    }

    [Flags]
    public enum NotificationDefaults
    {
        Sound = 1,
        Vibrate = 2,
        Lights = 4,
    }

    [Flags]
    public enum PendingIntentFlags
    {
        UpdateCurrent = 134217728,
    }

    public class Notification : Java.Lang.Object
    {
        internal Notification()
        {
        }

        /// <summary>
        /// The icon and ticker text are ignored here, while Android stores them on the
        /// notification.
        /// </summary>
        public Notification(int icon, string tickerText)
        {
        }

        public NotificationFlags Flags { get; set; }

        public NotificationDefaults Defaults { get; set; }

        internal PendingIntent ContentIntent { get; set; }

        internal string ContentTitle { get; set; }

        internal string ContentText { get; set; }

        public void SetLatestEventInfo(Context context, string contentTitle, string contentText, PendingIntent contentIntent)
        {
            this.ContentTitle = contentTitle;
            this.ContentText = contentText;
            this.ContentIntent = contentIntent;
        }

        public override string ToString()
        {
            return "title=\"" + this.ContentTitle + "\" text=\"" + this.ContentText + "\"";
        }
    }

    public class PendingIntent : Java.Lang.Object
    {
        private readonly Context context;
        private readonly Intent intent;

        private PendingIntent(Context context, Intent intent)
        {
            this.context = context;
            this.intent = new Intent(intent);
        }

        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            // requestCode and flags are ignored, and every call makes a new PendingIntent holding
            // a copy of the intent. Android returns an existing matching one, and UpdateCurrent
            // refreshes its extras.
            return new PendingIntent(context, intent);
        }

        public void Send()
        {
            DeviceHost.StartActivity(this.context, this.intent);
        }
    }

    public class NotificationManager : Java.Lang.Object
    {
        internal static readonly NotificationManager Instance = new NotificationManager();

        public void Notify(int id, Notification notification)
        {
            lock (DeviceHost.Notifications)
            {
                var index = DeviceHost.Notifications.FindIndex(n => n.Key == id);
                var entry = new KeyValuePair<int, Notification>(id, notification);
                if (index >= 0)
                {
                    DeviceHost.Notifications[index] = entry;
                }
                else
                {
                    DeviceHost.Notifications.Add(entry);
                }
            }

            DeviceHost.Print("notification: " + notification);
        }
    }
}
