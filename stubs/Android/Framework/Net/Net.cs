// Stand-in for Android.Net.Uri: the text of a URI with its scheme and path.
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

                // System.Uri.AbsolutePath stays percent-encoded, unlike Android's getPath, which
                // returns the decoded path.
                return System.Uri.TryCreate(this.text, System.UriKind.Absolute, out var uri) ? uri.AbsolutePath : this.text;
            }
        }

        public static Uri Parse(string uriString)
        {
            return new Uri(uriString);
        }

        public static Uri FromFile(Java.IO.File file)
        {
            return new Uri("file://" + file.AbsolutePath.Replace("%", "%25").Replace(" ", "%20").Replace("#", "%23"));
        }

        public override string ToString()
        {
            return this.text;
        }
    }
}
