/*
 * Keeps the device's push-notification registration current with the push service and sends flight
 * subscription requests under the identity that registration returns. CheckUrl records the latest
 * channel URL and starts a registration. ResponseHandler stores the identity and the confirmed URL
 * in local preferences. Under the shared lock it re-runs CheckUrl for an update that arrived
 * meanwhile or after a failure, up to three retries in a row. Subscribe, both Unsubscribe forms
 * and GetSubscriptions read the stored identity and return without contacting the service when it
 * is empty.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using SydaRa.Talratro.Client.Core.Configuration.Interfaces;
using SydaRa.Talratro.Client.Core.DataAccess.Interfaces;
using SydaRa.Talratro.Client.Core.PushNotification.Interfaces;
using SydaRa.Talratro.Client.Core.ServiceAccess.Interfaces;

namespace SydaRa.Talratro.Client.Core.PushNotification
{
    internal class PushNotificationManager : IPushNotificationManager
    {
        private const string ConfirmedPushNotificationUrl = "ConfirmedPushNotificationUrl";
        private const string PushNotificationIdentity = "PushNotificationIdentity";
        /// <summary>
        /// Guards currentUrl, scheduleUpdate, updateInProgress and tryCount, which CheckUrl and the
        /// service callback in ResponseHandler both change.
        /// </summary>
        private readonly object syncObject = new object();
        private readonly ILocalPreferences preferences;
        private readonly IPushNotificationService service;

        private string currentUrl;
        private bool isInitialized;
        /// <summary>
        /// Holds 0 or 1 and is set and cleared with Interlocked, so only one GetSubscriptions
        /// request is pending at a time.
        /// </summary>
        private int refreshingSubscriptions;
        private bool scheduleUpdate;
        private int tryCount;
        private bool updateInProgress;

        public PushNotificationManager(
            IPushNotificationService service,
            ILocalPreferences preferences)
        {
            this.service = service;
            this.preferences = preferences;
        }

        public string Identity => preferences.GetProperty(PushNotificationIdentity);

        public void CheckUrl(string url)
        {
            lock (syncObject)
            {
                currentUrl = url;
                // Cleared before BeginUrlUpdate, which sets it again if a registration is already
                // running, so the newest URL is sent once that registration finishes.
                scheduleUpdate = false;
                preferences.GetProperty(ConfirmedPushNotificationUrl);
                BeginUrlUpdate(url);
            }
        }

        public void GetSubscriptions(Action<string[]> callback)
        {
            // A call made while a request is pending returns at once, and its callback is never
            // invoked.
            if (Interlocked.CompareExchange(
                ref refreshingSubscriptions,
                1,
                0)
                    != 0)
            {
                return;
            }

            var identity = preferences.GetProperty(PushNotificationIdentity);
            if (!string.IsNullOrEmpty(identity))
            {
                service.GetSubscriptions(
                    identity,
                    (strings, exception) =>
                    {
                        if (exception == null)
                        {
                            // A null result reaches the callback as an empty array; on error the
                            // callback is not called, but the flag below is reset in both cases.
                            callback(strings ?? new string[0]);
                        }
                        else
                        {
                            Shell.LoggingService.Error("PushNotificationManager.GetSubscriptions error", exception);
                        }

                        Interlocked.Exchange(ref refreshingSubscriptions, 0);
                    }
                    );
            }
            else
            {
                Shell.LoggingService.Warn("PushNotificationManager.GetSubscriptions no push identity exist");
                Interlocked.Exchange(ref refreshingSubscriptions, 0);
            }
        }

        public void Start()
        {
            InitializePushNotificationChannel();
        }

        /// <summary>
        /// Returns true when the request was sent, not when it succeeded; the outcome and any error
        /// arrive through the callback, which is not called when false is returned.
        /// </summary>
        public bool Subscribe(string flightId, Action<string, Exception> callback)
        {
            var identity = preferences.GetProperty(PushNotificationIdentity);
            if (!string.IsNullOrEmpty(identity))
            {
                service.Subscribe(
                    identity,
                    flightId,
                    (s, exception) =>
                    {
                        if (exception != null)
                        {
                            Shell.LoggingService.Error("PushNotificationManager.Subscribe error", exception);
                        }
                        callback(s, exception);
                    });
                return true;
            }
            Shell.LoggingService.Warn("PushNotificationManager.Subscribe no push identity exist");
            return false;
        }

        public bool Unsubscribe(string flightId, Action<string, Exception> callback)
        {
            var identity = preferences.GetProperty(PushNotificationIdentity);
            if (!string.IsNullOrEmpty(identity))
            {
                service.Unsubscribe(
                    identity,
                    flightId,
                    (s, exception) =>
                    {
                        if (exception != null)
                        {
                            Shell.LoggingService.Error("PushNotificationManager.Unsubscribe error", exception);
                        }
                        callback(s, exception);
                    });
                return true;
            }

            Shell.LoggingService.Warn("PushNotificationManager.Unsubscribe no push identity exist");
            return false;
        }

        public bool Unsubscribe(string[] flightIds, Action<IList<string>, Exception> callback)
        {
            var identity = preferences.GetProperty(PushNotificationIdentity);
            if (!string.IsNullOrEmpty(identity))
            {
                // With an empty array nothing is sent and the callback never runs, yet true is
                // still returned.
                if (flightIds.Length > 0)
                {
                    var id = flightIds[0];
                    Unsubscribe(id, (s, exception) => UnsubscribeHandler(exception != null, 1, flightIds, callback, new List<string>()));
                }
                return true;
            }

            Shell.LoggingService.Warn("PushNotificationManager.Unsubscribe no push identity exist");
            return false;
        }

        private void BeginUrlUpdate(string url)
        {
            if (!updateInProgress)
            {
                // Only one Register call is outstanding at a time; ResponseHandler clears this
                // flag when the reply arrives.
                updateInProgress = true;
                service.Register(
                    url,
                    (model, exception) => ResponseHandler(true, url, model, exception));
            }
            else
            {
                scheduleUpdate = true;
            }
        }

        private void InitializePushNotificationChannel()
        {
            if (isInitialized)
            {
                return;
            }
            isInitialized = true;
        }

        private void ResponseHandler(
            bool isRegistration,
            string url,
            Business.Model.RegistrationDto model,
            Exception exception)
        {
            lock (syncObject)
            {
                if (exception != null)
                {
                    Shell.LoggingService.Error(
                        "PushNotificationManager." + (isRegistration ? "Registration" : "RegistrationUpdate") + " error", 
                        exception);
                    scheduleUpdate = true;
                }
                else
                {
                    if (isRegistration)
                    {
                        // BeginUrlUpdate passes isRegistration as true, so each successful reply
                        // stores the identity carried by the model.
                        preferences.SetProperty(PushNotificationIdentity, model.Identity);
                    }
                    preferences.SetProperty(ConfirmedPushNotificationUrl, url);
                    tryCount = 0;
                }
                updateInProgress = false;

                // Worked case: the first three failures in a row raise tryCount to 1, 2 and 3 and
                // start three retries. After the fourth failure, 3 < 3 is false, and no further
                // retries start until a success resets tryCount.
                if (scheduleUpdate && tryCount < 3)
                {
                    tryCount++;
                    // Called inside the lock, which CheckUrl takes again; it clears
                    // scheduleUpdate.
                    CheckUrl(currentUrl);
                }
            }
        }

        /// <summary>
        /// index counts finished requests, so flightIds[index - 1] is the flight just handled. With
        /// ["A","B","C"], A finishes at index 1 and B is sent, B at 2 sends C, and C at 3 ends the
        /// chain. The callback then gets only the flights that succeeded, with a null exception.
        /// </summary>
        private void UnsubscribeHandler(bool isFailed, int index, string[] flightIds, Action<IList<string>, Exception> callback, IList<string> unsubscribedFrom)
        {
            if (!isFailed)
            {
                unsubscribedFrom.Add(flightIds[index - 1]);
            }
            if (index < flightIds.Length)
            {
                var indexNext = index + 1;
                Unsubscribe(flightIds[index],
                    (s, exception) => UnsubscribeHandler(exception != null, indexNext, flightIds, callback, unsubscribedFrom));
            }
            else
            {
                callback(unsubscribedFrom, null);
            }

        }
    }
}
