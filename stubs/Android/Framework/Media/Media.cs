// Stand-ins for Android.Provider.Settings (the default notification sound URI) and for namespaces that app files import
// without using a type of them (Android.Media, Java.Text, Org.Apache.Http).
namespace Android.Media
{
    public static class RingtoneManager
    {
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
    public class SimpleDateFormat : Java.Lang.Object
    {
    }
}

namespace Org.Apache.Http
{
    public static class HttpStatus
    {
    }
}
