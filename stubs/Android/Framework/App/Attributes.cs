// Stand-in for the Xamarin manifest attributes (Activity, Service, BroadcastReceiver, IntentFilter). The device reads
// MainLauncher to find the first activity and LaunchMode when starting one.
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

        public ScreenOrientation ScreenOrientation { get; set; }

        public LaunchMode LaunchMode { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
    }
}

namespace Android.Content
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
        public string Permission { get; set; }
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
    }
}

namespace Android.Content.PM
{
    public enum ScreenOrientation
    {
        Portrait = 1,
    }

    public enum LaunchMode
    {
        SingleTop = 1,
        SingleTask = 2,
    }

    public enum PackageInfoFlags
    {
    }

    public class PackageInfo : Java.Lang.Object
    {
        public string VersionName { get; set; }
    }

    public class PackageManager : Java.Lang.Object
    {
        internal static readonly PackageManager Instance = new PackageManager();

        /// <summary>The app's own package: versionName from its AndroidManifest.xml.</summary>
        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            // Only the app's own package is known here and the flags are ignored. Any other name
            // throws a plain Java.Lang.Exception, where Android throws
            // PackageManager.NameNotFoundException.
            if (packageName != Android.OS.DeviceHost.PackageName)
            {
                throw new Java.Lang.Exception("package not found: " + packageName);
            }

            return new PackageInfo { VersionName = Android.OS.DeviceHost.VersionName };
        }
    }
}
