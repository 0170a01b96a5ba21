// Stand-in for Android.App Notification, NotificationManager and PendingIntent: the device lists posted notifications
// in a dump (`notification:N`) and a tap sends the PendingIntent.
using System;
using Android.Content;
using Android.OS;

namespace Android.App
{
    [Flags]
    public enum NotificationFlags
    {
        ShowLights = 1,
        OngoingEvent = 2,
        OnlyAlertOnce = 8,
        AutoCancel = 16,
        NoClear = 32,
    }

    [Flags]
    public enum NotificationDefaults
    {
        Sound = 1,
        Vibrate = 2,
        Lights = 4,
        All = -1,
    }

    [Flags]
    public enum PendingIntentFlags
    {
        OneShot = 1073741824,
        NoCreate = 536870912,
        CancelCurrent = 268435456,
        UpdateCurrent = 134217728,
    }

    public class Notification : Java.Lang.Object
    {
        public Notification()
        {
        }

        public Notification(int icon, string tickerText)
        {
            this.Icon = icon;
            this.TickerText = tickerText;
        }

        public int Icon { get; set; }

        public string TickerText { get; set; }

        public NotificationFlags Flags { get; set; }

        public NotificationDefaults Defaults { get; set; }

        public long When { get; set; }

        public PendingIntent ContentIntent { get; set; }

        public string ContentTitle { get; set; }

        public string ContentText { get; set; }

        public Android.Net.Uri Sound { get; set; }

        public long[] Vibrate { get; set; }

        public void SetLatestEventInfo(Context context, string contentTitle, string contentText, PendingIntent contentIntent)
        {
            this.ContentTitle = contentTitle;
            this.ContentText = contentText;
            this.ContentIntent = contentIntent;
        }
    }

    public class PendingIntent : Java.Lang.Object
    {
        private PendingIntent(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            this.Context = context;
            this.RequestCode = requestCode;
            this.Intent = new Intent(intent);
        }

        public Context Context { get; private set; }

        public int RequestCode { get; private set; }

        internal Intent Intent { get; private set; }

        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            return new PendingIntent(context, requestCode, intent, flags);
        }

        public void Send()
        {
            DeviceHost.StartActivity(this.Context, this.Intent);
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
                var entry = new System.Collections.Generic.KeyValuePair<int, Notification>(id, notification);
                if (index >= 0)
                {
                    DeviceHost.Notifications[index] = entry;
                }
                else
                {
                    DeviceHost.Notifications.Add(entry);
                }
            }

            DeviceHost.Print("notification: title=\"" + notification.ContentTitle + "\" text=\"" + notification.ContentText + "\"");
        }

        public void Cancel(int id)
        {
            lock (DeviceHost.Notifications)
            {
                DeviceHost.Notifications.RemoveAll(n => n.Key == id);
            }
        }

        public void CancelAll()
        {
            lock (DeviceHost.Notifications)
            {
                DeviceHost.Notifications.Clear();
            }
        }
    }
}
