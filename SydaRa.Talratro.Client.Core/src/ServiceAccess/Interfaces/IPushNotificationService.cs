/*
 * Declares callback-based service calls for push registration: register a channel address, update
 * it under an identity, subscribe or unsubscribe a flight for that identity, and list its
 * subscriptions.
 */
using System;
using SydaRa.Talratro.Client.Core.Business.Model;
namespace SydaRa.Talratro.Client.Core.ServiceAccess.Interfaces
{
    public interface IPushNotificationService
    {
        void Register(string channelAddress, Action<RegistrationDto, Exception> callback);
        void Update(string identity, string channelAddress, Action<RegistrationDto, Exception> callback);
        void Subscribe(string identity, string flightId, Action<string, Exception> callback);
        void Unsubscribe(string identity, string flightId, Action<string, Exception> callback);
        void GetSubscriptions(string identity, Action<string[], Exception> callback);
    }
}
