// Stand-in for the support library's NotificationCompat.Builder: fills an Android.App.Notification (the device shows
// its title, text and content intent; sound, lights and vibration are not played).
using Android.App;
using Android.Content;

namespace Android.Support.V4.App
{
    public class NotificationCompat
    {
        public class Builder : Java.Lang.Object
        {
            private readonly Notification notification = new Notification();

            public Builder(Context context)
            {
            }

            public Builder SetContentIntent(PendingIntent intent) { this.notification.ContentIntent = intent; return this; }

            /// <summary>
            /// The icon, like the ticker and the time, is dropped.
            /// </summary>
            public Builder SetSmallIcon(int icon) { return this; }

            public Builder SetTicker(string tickerText) { return this; }

            public Builder SetWhen(long when) { return this; }

            public Builder SetAutoCancel(bool autoCancel)
            {
                this.notification.Flags = autoCancel ? this.notification.Flags | NotificationFlags.AutoCancel : this.notification.Flags & ~NotificationFlags.AutoCancel;
                return this;
            }

            public Builder SetContentTitle(string title) { this.notification.ContentTitle = title; return this; }

            public Builder SetContentText(string text) { this.notification.ContentText = text; return this; }

            public Builder SetLights(int argb, int onMs, int offMs) { this.notification.Flags |= NotificationFlags.ShowLights; return this; }

            /// <summary>
            /// Sets the default-sound flag and drops the URI, where the real builder stores the URI
            /// as the notification's sound.
            /// </summary>
            public Builder SetSound(Android.Net.Uri sound) { this.notification.Defaults |= NotificationDefaults.Sound; return this; }

            public Builder SetVibrate(long[] pattern) { this.notification.Defaults |= NotificationDefaults.Vibrate; return this; }

            public Notification Build() { return this.notification; }
        }
    }
}
