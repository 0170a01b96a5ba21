// Stand-in for Android's Context and SharedPreferences (the Android host is not available here).
// Preferences are kept as one "key=type:value" file per name under $HOME/.device/shared_prefs/.
using System;
using System.Collections.Generic;
using System.IO;
using Android.OS;

namespace Android.Content
{
    public enum FileCreationMode
    {
        Private = 0,
        Append = 32768,
    }

    public interface ISharedPreferences
    {
        int GetInt(string key, int defValue);

        string GetString(string key, string defValue);

        ISharedPreferencesEditor Edit();
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutInt(string key, int value);

        ISharedPreferencesEditor PutString(string key, string value);

        ISharedPreferencesEditor Remove(string key);

        bool Commit();
    }

    public class Context : Java.Lang.Object
    {
        public const string LayoutInflaterService = "layout_inflater";
        public const string NotificationService = "notification";
        public const string InputMethodService = "input_method";

        private Android.Content.Res.Resources resources;

        public virtual string PackageName { get { return DeviceHost.PackageName; } }

        public virtual Context ApplicationContext { get { return DeviceHost.Application; } }

        public virtual Android.Content.Res.Resources Resources
        {
            get { return this.resources ?? (this.resources = new Android.Content.Res.Resources(this)); }
        }

        public virtual Android.Content.Res.AssetManager Assets { get { return Android.Content.Res.AssetManager.Instance; } }

        public virtual Android.Content.PM.PackageManager PackageManager { get { return Android.Content.PM.PackageManager.Instance; } }

        public virtual Java.IO.File FilesDir
        {
            get
            {
                var dir = Path.Combine(DeviceHost.DataDirectory, "files");
                Directory.CreateDirectory(dir);
                return new Java.IO.File(dir);
            }
        }

        public virtual ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode)
        {
            // The mode is ignored, so Append gets the same preferences as Private.
            return SharedPreferences.Get(name);
        }

        public virtual object GetSystemService(string name)
        {
            switch (name)
            {
                case LayoutInflaterService:
                    return Android.Views.LayoutInflater.From(this);
                case NotificationService:
                    return Android.App.NotificationManager.Instance;
                case InputMethodService:
                    return Android.Views.InputMethods.InputMethodManager.Instance;
                default:
                    // Only these three names are known here. Any other service name gives null,
                    // where Android returns services for many more names.
                    return null;
            }
        }

        public string GetString(int resId)
        {
            return this.Resources.GetString(resId);
        }

        public virtual Java.IO.File GetFileStreamPath(string name)
        {
            return new Java.IO.File(this.FilesDir, name);
        }

        public virtual Stream OpenFileOutput(string name, FileCreationMode mode)
        {
            var path = this.GetFileStreamPath(name).AbsolutePath;
            return new FileStream(path, mode == FileCreationMode.Append ? FileMode.Append : FileMode.Create, FileAccess.Write);
        }

        public virtual void StartActivity(Intent intent)
        {
            DeviceHost.StartActivity(this, intent);
        }
    }

    public class ContextWrapper : Context
    {
    }

    internal sealed class SharedPreferences : ISharedPreferences
    {
        private static readonly Dictionary<string, SharedPreferences> All = new Dictionary<string, SharedPreferences>();
        private readonly Dictionary<string, string> values = new Dictionary<string, string>();
        private readonly string path;

        private SharedPreferences(string name)
        {
            var dir = Path.Combine(DeviceHost.DataDirectory, "shared_prefs");
            Directory.CreateDirectory(dir);
            this.path = Path.Combine(dir, name + ".prefs");
            if (File.Exists(this.path))
            {
                foreach (var line in File.ReadAllLines(this.path))
                {
                    var eq = line.IndexOf('=');
                    if (eq > 0)
                    {
                        this.values[Unescape(line.Substring(0, eq))] = Unescape(line.Substring(eq + 1));
                    }
                }
            }
        }

        public static SharedPreferences Get(string name)
        {
            lock (All)
            {
                if (!All.TryGetValue(name, out var prefs))
                {
                    All[name] = prefs = new SharedPreferences(name);
                }

                return prefs;
            }
        }

        public int GetInt(string key, int defValue) { return this.TryGet(key, "i:", out var v) ? int.Parse(v) : defValue; }

        public string GetString(string key, string defValue) { return this.TryGet(key, "s:", out var v) ? v : defValue; }

        public ISharedPreferencesEditor Edit() { return new Editor(this); }

        private bool TryGet(string key, string type, out string value)
        {
            lock (this.values)
            {
                if (this.values.TryGetValue(key, out var stored))
                {
                    if (!stored.StartsWith(type, StringComparison.Ordinal))
                    {
                        // A value stored with the other type throws InvalidCastException here,
                        // where Android throws Java.Lang.ClassCastException.
                        throw new InvalidCastException("preference " + key + " is not of type " + type);
                    }

                    value = stored.Substring(2);
                    return true;
                }

                value = null;
                return false;
            }
        }

        private static string Escape(string s) { return s.Replace("\\", "\\\\").Replace("\n", "\\n").Replace("\r", "\\r").Replace("=", "\\e"); }

        private static string Unescape(string s)
        {
            var sb = new System.Text.StringBuilder();
            for (var i = 0; i < s.Length; i++)
            {
                if (s[i] == '\\' && i + 1 < s.Length)
                {
                    var c = s[++i];
                    sb.Append(c == 'n' ? '\n' : c == 'r' ? '\r' : c == 'e' ? '=' : c);
                }
                else
                {
                    sb.Append(s[i]);
                }
            }

            return sb.ToString();
        }

        private sealed class Editor : ISharedPreferencesEditor
        {
            private readonly SharedPreferences owner;
            private readonly Dictionary<string, string> changes = new Dictionary<string, string>();

            public Editor(SharedPreferences owner) { this.owner = owner; }

            public ISharedPreferencesEditor PutInt(string key, int value) { this.changes[key] = "i:" + value; return this; }

            public ISharedPreferencesEditor PutString(string key, string value) { this.changes[key] = value == null ? null : "s:" + value; return this; }

            public ISharedPreferencesEditor Remove(string key) { this.changes[key] = null; return this; }

            /// <summary>
            /// Rewrites the whole file on the calling thread and always returns true. A failed
            /// write throws instead of returning false as Android's commit does.
            /// </summary>
            public bool Commit()
            {
                lock (this.owner.values)
                {
                    foreach (var change in this.changes)
                    {
                        if (change.Value == null)
                        {
                            this.owner.values.Remove(change.Key);
                        }
                        else
                        {
                            this.owner.values[change.Key] = change.Value;
                        }
                    }

                    var lines = new List<string>();
                    foreach (var entry in this.owner.values)
                    {
                        lines.Add(Escape(entry.Key) + "=" + Escape(entry.Value));
                    }

                    File.WriteAllLines(this.owner.path, lines);
                }

                return true;
            }
        }
    }
}
