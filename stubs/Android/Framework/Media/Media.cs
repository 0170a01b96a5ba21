// Stand-ins for Android.Media (RingtoneManager) and Android.Provider (Settings.System): the default notification sound URI.
namespace Android.Media
{
    public enum RingtoneType
    {
        Ringtone = 1,
        Notification = 2,
        Alarm = 4,
    }

    public static class RingtoneManager
    {
        public static Android.Net.Uri GetDefaultUri(RingtoneType type)
        {
            return Android.Net.Uri.Parse("content://settings/system/" + type.ToString().ToLowerInvariant() + "_sound");
        }
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public static class System
        {
            public static readonly Android.Net.Uri DefaultNotificationUri = Android.Net.Uri.Parse("content://settings/system/notification_sound");
        }
    }
}

namespace Java.Text
{
    // The app's FavoritesAdapter imports this namespace.
    public class SimpleDateFormat : Java.Lang.Object
    {
        private readonly string pattern;

        public SimpleDateFormat(string pattern)
        {
            this.pattern = pattern;
        }

        public override string ToString()
        {
            return this.pattern;
        }
    }
}

namespace Org.Apache.Http
{
    // The app's SynchronousJavascriptInterface imports this namespace.
    public static class HttpStatus
    {
        public const int ScOk = 200;
    }
}
