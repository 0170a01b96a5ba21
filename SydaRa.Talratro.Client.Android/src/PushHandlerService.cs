/*
 * Turns incoming push messages into Android status-bar notifications and passes registration ids
 * on. OnMessage writes every extra of the incoming intent into one log entry, picks out the
 * "Message" text and the "FlightId", and hands them with the app name to CreateNotification.
 * CreateNotification builds a notification that opens SplashScreenActivity with the flight id when
 * tapped, using the legacy API before Honeycomb and NotificationCompat after it. OnRegistered
 * passes each new registration id to the IPushNotificationManager taken from the service locator,
 * while the error and unregister callbacks only log.
 */
using System;
using System.Text;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Media;
using Android.OS;
using Android.Provider;
using Android.Support.V4.App;
using Android.Util;
using JavaSystem = Java.Lang.JavaSystem;
using SydaRa.Talratro.Client.Core.PushNotification.Interfaces;
using CommonServiceLocator;
using PushSharp.Client;


namespace SydaRa.Talratro.Client.Android
{
    [Service]
    public class PushHandlerService : PushHandlerServiceBase
    {
        /// <summary>
        /// The sender id list held by PushHandlerBroadcastReceiver is handed to the base class, so
        /// both work from the same ids.
        /// </summary>
        public PushHandlerService()
            : base(PushHandlerBroadcastReceiver.SenderIds)
        {
        }

        protected override void OnError(Context context, string errorId)
        {
            Log.Error("TALRATRO", "GCM Error: " + errorId);
        }

        protected override void OnMessage(Context context, Intent intent)
        {
            Log.Info("TALRATRO", "GCM Message Received!");

            var message = new StringBuilder();
            string desc = string.Empty;
            string flightId = string.Empty;

            // Either extra may be absent, and then its variable stays empty. A message with no
            // "Message" key shows an empty text, and one with no "FlightId" opens the app without
            // a flight.
            if (intent != null && intent.Extras != null)
            {
                foreach (var key in intent.Extras.KeySet())
                {
                    message.AppendLine(key + "=" + intent.Extras.Get(key));
                    if (key.Equals("Message"))
                    {
                        desc = intent.Extras.Get(key).ToString();
                    }

                    if (key.Equals("FlightId"))
                    {
                        flightId = intent.Extras.Get(key).ToString();
                    }
                }
            }

            Log.Info("TALRATRO", message.ToString());
            // The notification title is always the app_name string resource, not anything taken
            // from the message.
            CreateNotification(Resources.GetString(SydaRa.Talratro.Client.Android.Resource.String.app_name), desc, flightId);
        }

        protected override bool OnRecoverableError(Context context, string errorId)
        {
            Log.Warn("TALRATRO", "Recoverable Error: " + errorId);

            return base.OnRecoverableError(context, errorId);
        }

        protected override void OnRegistered(Context context, string registrationId)
        {
            Log.Verbose("TALRATRO", "GCM Registered: " + registrationId);
            // CheckUrl receives the registration id each time registration succeeds.
            ServiceLocator.Current.GetInstance<IPushNotificationManager>().CheckUrl(registrationId);
        }

        protected override void OnUnRegistered(Context context, string registrationId)
        {
            Log.Verbose("TALRATRO", "GCM Unregistered: " + registrationId);
        }

        private void CreateNotification(string title, string desc, string flightId)
        {
            var notificationManager = GetSystemService(NotificationService) as NotificationManager;
            // Tapping goes through the splash screen, not straight to the main screen, so the core
            // is initialized first when needed. The flight id travels along as an extra.
            var uiIntent = new Intent(this, typeof(SplashScreenActivity));
            uiIntent.PutExtra("FlightId", flightId);

            Notification notification = null;
            // Taken from the flight id and used as both the pending-intent request code and the
            // notification id, so UpdateCurrent only replaces the extras of the same flight's
            // notification.
            int id = string.Intern(flightId).GetHashCode();

            // Devices below Honeycomb get the legacy constructor plus SetLatestEventInfo, and all
            // later versions use the support-library builder with the same intent and id.
            if (Build.VERSION.SdkInt < BuildVersionCodes.Honeycomb)
            {
                notification = new Notification(SydaRa.Talratro.Client.Android.Resource.Drawable.Icon, title) { Flags = NotificationFlags.AutoCancel, Defaults = NotificationDefaults.Sound | NotificationDefaults.Lights |  NotificationDefaults.Vibrate };
                notification.SetLatestEventInfo(this, title, desc, PendingIntent.GetActivity(this, id, uiIntent, PendingIntentFlags.UpdateCurrent));
                // The as cast yields null when the service is not a NotificationManager, and then
                // the notification is skipped instead of throwing.
                if (notificationManager != null)
                {
                    notificationManager.Notify(id, notification);
                }
            }
            else 
            {
                var builder = new NotificationCompat.Builder(this);
                // The pattern is in milliseconds: start at once, vibrate for 800, then pause for
                // 1000. The lights below blink blue, 1000 ms on and 1000 ms off.
                long[] pattern = { 0, 800, 1000 };
                notification = builder.SetContentIntent(PendingIntent.GetActivity(this, id, uiIntent, PendingIntentFlags.UpdateCurrent))
                        .SetSmallIcon(SydaRa.Talratro.Client.Android.Resource.Drawable.Icon)
                        .SetTicker(desc)
                        .SetWhen(JavaSystem.CurrentTimeMillis())
                        .SetAutoCancel(true)
                        .SetContentTitle(title)
                        .SetContentText(desc)
                        .SetLights(Color.Blue, 1000, 1000)
                        .SetSound(Settings.System.DefaultNotificationUri)
                        .SetVibrate(pattern)
                        .Build();
                if (notificationManager != null)
                {
                    notificationManager.Notify(id, notification);
                }
            }
        }
    }
}
