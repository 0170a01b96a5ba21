/*
 * Declares a push client with an identity: per-flight subscribe and unsubscribe calls reporting
 * through callbacks, a URL check, start, and subscription listing.
 */
using System;
using System.Collections.Generic;
namespace SydaRa.Talratro.Client.Core.PushNotification.Interfaces
{
    public interface IPushNotificationManager
    {
        string Identity { get; }
        bool Subscribe(string flightId, Action<string, Exception> callback);
        bool Unsubscribe(string flightId, Action<string, Exception> callback);
        /// <summary>
        /// The batch form takes several flight ids and reports back with a list of strings instead
        /// of one.
        /// </summary>
        bool Unsubscribe(string[] flightIds, Action<IList<string>, Exception> callback);
        void CheckUrl(string url);
        void Start();
        void GetSubscriptions(Action<string[]> callback);
    }
}
