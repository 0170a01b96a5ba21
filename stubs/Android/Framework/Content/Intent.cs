// Stand-in for Android.Content.Intent: an intent names either an app type (started by the device) or an action for
// another app (printed by the device).
using System;
using Android.OS;

namespace Android.Content
{
    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionCall = "android.intent.action.CALL";
        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ExtraEmail = "android.intent.extra.EMAIL";
        public const string ExtraSubject = "android.intent.extra.SUBJECT";
        public const string ExtraText = "android.intent.extra.TEXT";

        private Bundle extras;

        public Intent(string action)
        {
            this.Action = action;
        }

        public Intent(string action, Android.Net.Uri uri)
        {
            this.Action = action;
            this.Data = uri;
        }

        /// <summary>
        /// packageContext is ignored and only the type is kept, whereas Android's Intent(Context,
        /// Class) builds its component from the context's package and the class name.
        /// </summary>
        public Intent(Context packageContext, Type type)
        {
            this.ComponentType = type;
        }

        public Intent(Intent other)
        {
            this.Action = other.Action;
            this.Data = other.Data;
            this.Type = other.Type;
            this.ComponentType = other.ComponentType;
            this.Chosen = other.Chosen;
            this.ChooserTitle = other.ChooserTitle;
            if (other.extras != null)
            {
                this.extras = new Bundle(other.extras);
            }
        }

        public string Action { get; set; }

        public Android.Net.Uri Data { get; set; }

        public string Type { get; set; }

        public Bundle Extras { get { return this.extras == null ? null : new Bundle(this.extras); } }

        /// <summary>The app's activity or service type this intent starts (null: an intent for another app).</summary>
        internal Type ComponentType { get; private set; }

        private Intent Chosen { get; set; }

        private string ChooserTitle { get; set; }

        public static Intent CreateChooser(Intent target, string title)
        {
            // The target and title stay in private fields, so a chooser's Extras is null, while
            // Android stores them as the EXTRA_INTENT and EXTRA_TITLE extras.
            return new Intent("android.intent.action.CHOOSER") { Chosen = target, ChooserTitle = title };
        }

        public Intent SetType(string type) { this.Type = type; return this; }

        public Intent SetData(Android.Net.Uri data) { this.Data = data; return this; }

        public Intent PutExtra(string name, string value) { (this.extras ?? (this.extras = new Bundle())).PutString(name, value); return this; }

        public Intent PutExtra(string name, string[] value) { (this.extras ?? (this.extras = new Bundle())).PutStringArray(name, value); return this; }

        public string GetStringExtra(string name) { return this.extras?.GetString(name); }

        /// <summary>One line for the device output.</summary>
        public string Describe()
        {
            if (this.Chosen != null)
            {
                return "chooser \"" + this.ChooserTitle + "\" for " + this.Chosen.Describe();
            }

            return (this.Action ?? "(no action)")
                + (this.Data != null ? " data=" + this.Data : string.Empty)
                + (this.Type != null ? " type=" + this.Type : string.Empty)
                + (this.ComponentType != null ? " component=" + this.ComponentType.FullName : string.Empty)
                + (this.extras != null && this.extras.Size() > 0 ? " extras=" + this.extras : string.Empty);
        }

        public override string ToString()
        {
            return "Intent { " + this.Describe() + " }";
        }
    }

    public class ActivityNotFoundException : Java.Lang.RuntimeException
    {
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }
}
