/*
 * Registers a device's push channel address with the backend, changes it later under an identity
 * string, and adds, removes or lists flight subscriptions under that identity. Every
 * caller-supplied path segment is escaped with Uri.EscapeDataString. JSON bodies are built with
 * JObject, so the channel address is quoted and escaped as a JSON string. Results reach the
 * callbacks through the BaseService helpers.
 */
using System;
using SydaRa.Talratro.Client.Core.Business.Model;
using SydaRa.Talratro.Client.Core.Configuration.Interfaces;
using SydaRa.Talratro.Client.Core.ServiceAccess.Interfaces;
using Newtonsoft.Json.Linq;

namespace SydaRa.Talratro.Client.Core.ServiceAccess
{
    /// <summary>
    /// Push registrations and their flight subscriptions; subscribe and unsubscribe answer with
    /// an empty body or the flight id as a JSON string.
    /// </summary>
    public class PushNotificationService : BaseService, IPushNotificationService
    {
        public PushNotificationService(ISerializationManager manager, IConfiguration configuration)
            : base(manager, configuration)
        {
        }

        public void Register(string channelAddress, Action<RegistrationDto, Exception> callback)
        {
            PostAsync("registration", new JObject { { "channelAddress", channelAddress } }.ToString(), callback);
        }

        public void Update(string identity, string channelAddress, Action<RegistrationDto, Exception> callback)
        {
            PutAsync("registration/" + Uri.EscapeDataString(identity), new JObject { { "channelAddress", channelAddress } }.ToString(), callback);
        }

        public void Subscribe(string identity, string flightId, Action<string, Exception> callback)
        {
            // Posts an empty body; the flight id travels only in the path.
            PostAsync(string.Format("registration/{0}/subscription/{1}", Uri.EscapeDataString(identity), Uri.EscapeDataString(flightId)), string.Empty, callback);
        }

        public void Unsubscribe(string identity, string flightId, Action<string, Exception> callback)
        {
            DeleteAsync(string.Format("registration/{0}/subscription/{1}", Uri.EscapeDataString(identity), Uri.EscapeDataString(flightId)), callback);
        }

        public void GetSubscriptions(string identity, Action<string[], Exception> callback)
        {
            GetAsync(string.Format("registration/{0}/subscription", Uri.EscapeDataString(identity)), callback);
        }
    }
}
