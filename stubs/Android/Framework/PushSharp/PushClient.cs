// Stand-in for PushSharp's GCM client (PushSharp.Client) and for the GCM service behind it. Register makes a
// registration id on the device, keeps it in the device prefs and hands it to the app's push service (found through its
// PushHandlerBroadcastReceiverBase<T> receiver); GcmDevice.Deliver (the device's `push` command) hands a message to OnMessage.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Android.App;
using Android.Content;
using Android.OS;

namespace PushSharp.Client
{
    public static class PushClient
    {
        private const string Prefs = "push_client";
        private const string RegistrationKey = "registration_id";

        /// <summary>
        /// Empty in this stub; PushSharp's CheckDevice throws when the device cannot use GCM.
        /// </summary>
        public static void CheckDevice(Context context)
        {
        }

        public static void CheckManifest(Context context)
        {
            if (GcmDevice.ServiceType == null)
            {
                throw new InvalidOperationException("No PushHandlerBroadcastReceiverBase<T> receiver found in the application");
            }
        }

        public static bool IsRegistered(Context context)
        {
            return !string.IsNullOrEmpty(GetRegistrationId(context));
        }

        public static string GetRegistrationId(Context context)
        {
            return context.GetSharedPreferences(Prefs, FileCreationMode.Private).GetString(RegistrationKey, string.Empty);
        }

        public static void Register(Context context, params string[] senderIds)
        {
            var id = "device-" + Guid.NewGuid().ToString("N");
            context.GetSharedPreferences(Prefs, FileCreationMode.Private).Edit().PutString(RegistrationKey, id).Commit();
            DeviceHost.Print("gcm: registered for senders " + string.Join(",", senderIds ?? new string[0]) + " id=" + id);
            // PushSharp instead sends a registration request to GCM, and the id reaches
            // OnRegistered later through a REGISTRATION intent to the receiver.
            GcmDevice.RunService(service => service.OnRegisteredInternal(id));
        }
    }

    public abstract class PushHandlerServiceBase : Service
    {
        protected PushHandlerServiceBase(params string[] senderIds)
        {
        }

        protected abstract void OnRegistered(Context context, string registrationId);

        protected abstract void OnUnRegistered(Context context, string registrationId);

        protected abstract void OnMessage(Context context, Intent intent);

        protected abstract void OnError(Context context, string errorId);

        protected virtual bool OnRecoverableError(Context context, string errorId)
        {
            return true;
        }

        internal void OnRegisteredInternal(string id) { this.OnRegistered(this.ApplicationContext, id); }

        internal void OnMessageInternal(Intent intent) { this.OnMessage(this.ApplicationContext, intent); }
    }

    public abstract class PushHandlerBroadcastReceiverBase<TService> : BroadcastReceiver where TService : PushHandlerServiceBase
    {
        /// <summary>A GCM intent for the app: handed to the push service (on a worker thread).</summary>
        public override void OnReceive(Context context, Intent intent)
        {
            // Every intent reaches OnMessage here, whatever its action; in PushSharp the service
            // routes intents by action, so registration results go to OnRegistered or OnError and
            // only received messages go to OnMessage.
            GcmDevice.RunService(service => service.OnMessageInternal(intent));
        }
    }

    /// <summary>The GCM side on the device: finds the app's push service and calls it on a worker thread.</summary>
    public static class GcmDevice
    {
        public const string ActionReceive = "com.google.android.c2dm.intent.RECEIVE";

        /// <summary>The app's receiver type (a PushHandlerBroadcastReceiverBase&lt;T&gt;), null when it has none.</summary>
        private static Type ReceiverType
        {
            get
            {
                return DeviceHost.AppAssembly?.GetTypes().FirstOrDefault(t => ServiceOf(t) != null);
            }
        }

        internal static Type ServiceType
        {
            get { return ReceiverType == null ? null : ServiceOf(ReceiverType); }
        }

        private static Type ServiceOf(Type type)
        {
            for (var t = type.BaseType; t != null; t = t.BaseType)
            {
                if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(PushHandlerBroadcastReceiverBase<>))
                {
                    return t.GetGenericArguments()[0];
                }
            }

            return null;
        }

        /// <summary>The device's `push` command: a GCM message with these data fields.</summary>
        public static void Deliver(IEnumerable<KeyValuePair<string, string>> data)
        {
            if (ReceiverType == null || !PushClient.IsRegistered(DeviceHost.Application))
            {
                DeviceHost.Print("gcm: message dropped, the app has no receiver or is not registered");
                return;
            }

            var intent = new Intent(ActionReceive);
            foreach (var pair in data)
            {
                intent.PutExtra(pair.Key, pair.Value);
            }

            DeviceHost.Print("gcm: message " + intent.Extras);
            ((BroadcastReceiver)Activator.CreateInstance(ReceiverType)).OnReceive(DeviceHost.Application, intent);
        }

        internal static void RunService(Action<PushHandlerServiceBase> call)
        {
            var type = ServiceType;
            if (type == null)
            {
                DeviceHost.Print("gcm: no push service in the application");
                return;
            }

            DeviceHost.BeginBackground();
            new Thread(() =>
            {
                try
                {
                    call((PushHandlerServiceBase)DeviceHost.GetService(type));
                }
                catch (Exception ex)
                {
                    DeviceHost.Print("FATAL EXCEPTION (" + type.Name + "): " + ex);
                }
                finally
                {
                    DeviceHost.EndBackground();
                }
            }) { IsBackground = true, Name = "IntentService[" + type.Name + "]" }.Start();
        }
    }
}
