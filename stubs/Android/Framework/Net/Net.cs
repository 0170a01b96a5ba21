// Stand-in for Android.Net (Uri, ConnectivityManager, NetworkInfo). The device reports a connected network of type wifi.
namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        private readonly string text;

        private Uri(string text)
        {
            this.text = text;
        }

        public string Scheme
        {
            get
            {
                var colon = this.text.IndexOf(':');
                return colon > 0 ? this.text.Substring(0, colon) : null;
            }
        }

        public string Path
        {
            get
            {
                if (this.Scheme == "file")
                {
                    return System.Uri.UnescapeDataString(this.text.Substring("file://".Length));
                }

                return System.Uri.TryCreate(this.text, System.UriKind.Absolute, out var uri) ? uri.AbsolutePath : this.text;
            }
        }

        public string SchemeSpecificPart
        {
            get { return this.Scheme == null ? this.text : this.text.Substring(this.Scheme.Length + 1); }
        }

        public static Uri Parse(string uriString)
        {
            return new Uri(uriString);
        }

        public static Uri FromFile(Java.IO.File file)
        {
            var path = file.AbsolutePath.Replace("%", "%25").Replace(" ", "%20").Replace("#", "%23");
            return new Uri("file://" + path);
        }

        public override string ToString()
        {
            return this.text;
        }

        public override bool Equals(object obj)
        {
            return obj is Uri other && other.text == this.text;
        }

        public override int GetHashCode()
        {
            return this.text.GetHashCode();
        }
    }

    public enum ConnectivityType
    {
        Mobile = 0,
        Wifi = 1,
    }

    public class NetworkInfo : Java.Lang.Object
    {
        public bool IsConnected { get { return true; } }

        public bool IsConnectedOrConnecting { get { return true; } }

        public bool IsAvailable { get { return true; } }

        public ConnectivityType Type { get { return ConnectivityType.Wifi; } }

        public string TypeName { get { return "WIFI"; } }
    }

    public class ConnectivityManager : Java.Lang.Object
    {
        public const string ConnectivityAction = "android.net.conn.CONNECTIVITY_CHANGE";

        internal static readonly ConnectivityManager Instance = new ConnectivityManager();

        private readonly NetworkInfo network = new NetworkInfo();

        public NetworkInfo ActiveNetworkInfo { get { return this.network; } }

        public NetworkInfo GetNetworkInfo(ConnectivityType type)
        {
            return this.network;
        }
    }
}
