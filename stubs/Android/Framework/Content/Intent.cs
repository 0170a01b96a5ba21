// Stand-in for Android.Content.Intent and ComponentName: an intent names either an app type (started by the device)
// or an action for another app (printed by the device).
using System;
using Android.OS;

namespace Android.Content
{
    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionDial = "android.intent.action.DIAL";
        public const string ActionCall = "android.intent.action.CALL";
        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionSendto = "android.intent.action.SENDTO";
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionChooser = "android.intent.action.CHOOSER";
        public const string CategoryLauncher = "android.intent.category.LAUNCHER";
        public const string ExtraEmail = "android.intent.extra.EMAIL";
        public const string ExtraSubject = "android.intent.extra.SUBJECT";
        public const string ExtraText = "android.intent.extra.TEXT";
        public const string ExtraIntent = "android.intent.extra.INTENT";
        public const string ExtraTitle = "android.intent.extra.TITLE";

        private Bundle extras;

        public Intent()
        {
        }

        public Intent(string action)
        {
            this.Action = action;
        }

        public Intent(string action, Android.Net.Uri uri)
        {
            this.Action = action;
            this.Data = uri;
        }

        public Intent(Context packageContext, Type type)
        {
            this.Component = new ComponentName(packageContext, type);
        }

        public Intent(Intent other)
        {
            this.Action = other.Action;
            this.Data = other.Data;
            this.Type = other.Type;
            this.Component = other.Component;
            this.Flags = other.Flags;
            this.Inner = other.Inner;
            if (other.extras != null)
            {
                this.extras = new Bundle(other.extras);
            }
        }

        public string Action { get; set; }

        public Android.Net.Uri Data { get; set; }

        public string DataString { get { return this.Data?.ToString(); } }

        public string Type { get; set; }

        public ActivityFlags Flags { get; set; }

        public ComponentName Component { get; set; }

        public Bundle Extras { get { return this.extras == null ? null : new Bundle(this.extras); } }

        internal Intent Inner { get; set; }

        private Bundle Writable { get { return this.extras ?? (this.extras = new Bundle()); } }

        public static Intent CreateChooser(Intent target, string title)
        {
            var chooser = new Intent(ActionChooser) { Inner = target };
            chooser.PutExtra(ExtraTitle, title);
            return chooser;
        }

        public Intent SetType(string type) { this.Type = type; return this; }

        public Intent SetData(Android.Net.Uri data) { this.Data = data; return this; }

        public Intent SetAction(string action) { this.Action = action; return this; }

        public Intent SetFlags(ActivityFlags flags) { this.Flags = flags; return this; }

        public Intent AddFlags(ActivityFlags flags) { this.Flags |= flags; return this; }

        public Intent SetClass(Context packageContext, Type type) { this.Component = new ComponentName(packageContext, type); return this; }

        public Intent PutExtra(string name, string value) { this.Writable.PutString(name, value); return this; }

        public Intent PutExtra(string name, string[] value) { this.Writable.PutStringArray(name, value); return this; }

        public Intent PutExtra(string name, int value) { this.Writable.PutInt(name, value); return this; }

        public Intent PutExtra(string name, long value) { this.Writable.PutLong(name, value); return this; }

        public Intent PutExtra(string name, bool value) { this.Writable.PutBoolean(name, value); return this; }

        public Intent PutExtras(Bundle extras) { this.Writable.PutAll(extras); return this; }

        public string GetStringExtra(string name) { return this.extras?.GetString(name); }

        public string[] GetStringArrayExtra(string name) { return this.extras?.GetStringArray(name); }

        public int GetIntExtra(string name, int defaultValue) { return this.extras == null ? defaultValue : this.extras.GetInt(name, defaultValue); }

        public long GetLongExtra(string name, long defaultValue) { return this.extras == null ? defaultValue : this.extras.GetLong(name, defaultValue); }

        public bool GetBooleanExtra(string name, bool defaultValue) { return this.extras == null ? defaultValue : this.extras.GetBoolean(name, defaultValue); }

        public bool HasExtra(string name) { return this.extras != null && this.extras.ContainsKey(name); }

        /// <summary>One line for the device output.</summary>
        public string Describe()
        {
            if (this.Inner != null)
            {
                return "chooser \"" + this.GetStringExtra(ExtraTitle) + "\" for " + this.Inner.Describe();
            }

            return (this.Action ?? "(no action)")
                + (this.Data != null ? " data=" + this.Data : string.Empty)
                + (this.Type != null ? " type=" + this.Type : string.Empty)
                + (this.Component != null ? " component=" + this.Component.ClassName : string.Empty)
                + (this.extras != null && this.extras.Size() > 0 ? " extras=" + this.extras : string.Empty);
        }

        public override string ToString()
        {
            return "Intent { " + this.Describe() + " }";
        }
    }

    [Flags]
    public enum ActivityFlags
    {
        NewTask = 0x10000000,
        ClearTop = 0x04000000,
        SingleTop = 0x20000000,
        NoHistory = 0x40000000,
        ClearTask = 0x00008000,
        ReorderToFront = 0x00020000,
    }

    public class ComponentName : Java.Lang.Object
    {
        public ComponentName(Context packageContext, Type type)
        {
            this.Type = type;
        }

        public Type Type { get; private set; }

        public string ClassName { get { return this.Type.FullName; } }

        public string PackageName { get { return DeviceHost.PackageName; } }
    }

    public class ActivityNotFoundException : Java.Lang.RuntimeException
    {
        public ActivityNotFoundException()
        {
        }

        public ActivityNotFoundException(string message)
            : base(message)
        {
        }
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }
}
