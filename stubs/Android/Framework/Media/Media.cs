// Stand-ins for Android.Provider.Settings (the default notification sound URI) and for Android.Media, a
// namespace that an app file imports without using a type of it.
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
