// Stand-in for the Xamarin manifest attributes (Activity, Service, BroadcastReceiver, IntentFilter, permissions).
// The device reads MainLauncher to find the first activity; the rest is kept for the callers only.
using System;
using Android.Content.PM;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }

        public bool MainLauncher { get; set; }

        public string Icon { get; set; }

        public string Theme { get; set; }

        public string Name { get; set; }

        public bool NoHistory { get; set; }

        public ScreenOrientation ScreenOrientation { get; set; }

        public LaunchMode LaunchMode { get; set; }

        public ConfigChanges ConfigurationChanges { get; set; }

        public Android.Views.SoftInput WindowSoftInputMode { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public string Name { get; set; }

        public bool Exported { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute
    {
        public string Label { get; set; }

        public string Icon { get; set; }

        public string Theme { get; set; }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class UsesPermissionAttribute : Attribute
    {
        public UsesPermissionAttribute()
        {
        }

        public UsesPermissionAttribute(string name)
        {
            this.Name = name;
        }

        public string Name { get; set; }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class PermissionAttribute : Attribute
    {
        public string Name { get; set; }

        public Protection ProtectionLevel { get; set; }
    }

    public enum Protection
    {
        Normal = 0,
        Dangerous = 1,
        Signature = 2,
        SignatureOrSystem = 3,
    }
}

namespace Android.Content
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
        public string Name { get; set; }

        public string Permission { get; set; }

        public bool Exported { get; set; }

        public bool Enabled { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions)
        {
            this.Actions = actions;
        }

        public string[] Actions { get; private set; }

        public string[] Categories { get; set; }

        public string DataScheme { get; set; }

        public string DataHost { get; set; }

        public int Priority { get; set; }
    }
}

namespace Android.Content.PM
{
    public enum ScreenOrientation
    {
        Unspecified = -1,
        Landscape = 0,
        Portrait = 1,
        User = 2,
        Behind = 3,
        Sensor = 4,
        Nosensor = 5,
    }

    public enum LaunchMode
    {
        Multiple = 0,
        SingleTop = 1,
        SingleTask = 2,
        SingleInstance = 3,
    }

    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80,
        KeyboardHidden = 0x20,
        Keyboard = 0x10,
        ScreenSize = 0x400,
        Locale = 0x4,
    }

    [Flags]
    public enum PackageInfoFlags
    {
        Activities = 1,
        MetaData = 128,
    }

    public class PackageInfo : Java.Lang.Object
    {
        public string PackageName { get; set; }

        public string VersionName { get; set; }

        public int VersionCode { get; set; }
    }

    public class PackageManager : Java.Lang.Object
    {
        internal static readonly PackageManager Instance = new PackageManager();

        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            if (packageName != Android.OS.DeviceHost.PackageName)
            {
                throw new NameNotFoundException(packageName);
            }

            return new PackageInfo
            {
                PackageName = packageName,
                VersionName = Android.OS.DeviceHost.VersionName,
                VersionCode = Android.OS.DeviceHost.VersionCode,
            };
        }

        public class NameNotFoundException : Java.Lang.Exception
        {
            public NameNotFoundException(string name)
                : base(name)
            {
            }
        }
    }
}
