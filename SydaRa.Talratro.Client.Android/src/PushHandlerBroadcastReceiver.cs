using Android.App;
using Android.Content;
using PushSharp.Client;

namespace SydaRa.Talratro.Client.Android
{
    /// <summary>
    /// Receives the GCM intents (messages, registration results, retries) and hands them to
    /// PushHandlerService.
    /// </summary>
    [BroadcastReceiver(Permission = "com.google.android.c2dm.permission.SEND")]
    [IntentFilter(new[] { "com.google.android.c2dm.intent.RECEIVE" }, Categories = new[] { "@PACKAGE_NAME@" })]
    [IntentFilter(new[] { "com.google.android.c2dm.intent.REGISTRATION" }, Categories = new[] { "@PACKAGE_NAME@" })]
    [IntentFilter(new[] { "com.google.android.gcm.intent.RETRY" }, Categories = new[] { "@PACKAGE_NAME@" })]
    public class PushHandlerBroadcastReceiver : PushHandlerBroadcastReceiverBase<PushHandlerService>
    {
        /// <summary>
        /// GCM sender id (the project number of the push backend).
        /// </summary>
        public static string[] SenderIds = { "000000000000" };
    }
}
