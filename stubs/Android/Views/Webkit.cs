// Stand-in for Android.Webkit (WebView, WebSettings, WebViewClient) of Mono.Android. There is no HTML engine and no
// script: a file:// page is read from disk, its title and links are kept (the dump lists them, `tap` follows one),
// and the WebViewClient gets the calls a phone would make (ShouldOverrideUrlLoading for link taps, OnPageFinished).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Util;
using Android.Views;

namespace Android.Webkit
{
    public class WebSettings : Java.Lang.Object
    {
        public bool JavaScriptEnabled { get; set; }

        public bool LoadWithOverviewMode { get; set; }

        public bool UseWideViewPort { get; set; }

        public bool AllowFileAccess { get; set; }

        public bool AllowFileAccessFromFileURLs { get; set; }

        public bool AllowUniversalAccessFromFileURLs { get; set; }

    }

    public class WebViewClient : Java.Lang.Object
    {
        public virtual bool ShouldOverrideUrlLoading(WebView view, string url)
        {
            return false;
        }

        public virtual void OnPageStarted(WebView view, string url, Bitmap favicon)
        {
        }

        public virtual void OnPageFinished(WebView view, string url)
        {
        }
    }

    public class WebView : View
    {
        private readonly List<string> history = new List<string>();
        private readonly List<string> links = new List<string>();
        private WebViewClient client;

        public WebView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public WebSettings Settings { get; } = new WebSettings();

        public string Url { get { return this.history.Count == 0 ? null : this.history[this.history.Count - 1]; } }

        public string Title { get; private set; }

        public void SetWebViewClient(WebViewClient client)
        {
            this.client = client;
        }

        /// <summary>There is no script on the device to call the object.</summary>
        public void AddJavascriptInterface(Java.Lang.Object obj, string interfaceName)
        {
        }

        public void LoadUrl(string url)
        {
            // A javascript: URL is dropped here without touching the history or the page, where
            // Android would run the script in the current page.
            if (url.StartsWith("javascript:", StringComparison.Ordinal))
            {
                return;
            }

            this.history.Add(url);
            this.Load(url);
        }

        public bool CanGoBack()
        {
            return this.history.Count > 1;
        }

        public void GoBack()
        {
            if (this.CanGoBack())
            {
                this.history.RemoveAt(this.history.Count - 1);
                this.Load(this.Url);
            }
        }

        /// <summary>The user taps link <paramref name="index"/> of the page (as listed by the dump).</summary>
        public bool ClickLink(int index)
        {
            if (index < 0 || index >= this.links.Count)
            {
                return false;
            }

            var url = this.links[index];
            if (this.client != null && this.client.ShouldOverrideUrlLoading(this, url))
            {
                return true;
            }

            this.LoadUrl(url);
            return true;
        }

        /// <summary>Reads the page now and reports it finished on the next UI turn, as a page loads asynchronously.</summary>
        private void Load(string url)
        {
            this.Title = null;
            this.links.Clear();
            string html = null;
            if (url.StartsWith("file://", StringComparison.Ordinal))
            {
                var path = Android.Net.Uri.Parse(url).Path;
                var hash = path.IndexOf('#');
                path = hash >= 0 ? path.Substring(0, hash) : path;
                if (File.Exists(path))
                {
                    html = File.ReadAllText(path);
                }
            }

            if (html != null)
            {
                var title = Regex.Match(html, "<title[^>]*>(.*?)</title>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
                this.Title = title.Success ? WebUtility.HtmlDecode(title.Groups[1].Value.Trim()) : null;
                foreach (Match m in Regex.Matches(html, "<a\\s[^>]*?href\\s*=\\s*(?:\"([^\"]*)\"|'([^']*)')", RegexOptions.IgnoreCase))
                {
                    this.links.Add(Resolve(url, WebUtility.HtmlDecode(m.Groups[1].Value + m.Groups[2].Value)));
                }
            }

            this.RequestLayout();
            var client = this.client;
            if (client == null)
            {
                return;
            }

            DeviceHost.Post(() =>
            {
                // Both callbacks arrive together on one UI turn after the page has been read.
                // OnPageStarted therefore comes only after loading, while Android calls it when
                // loading begins.
                client.OnPageStarted(this, url, null);
                client.OnPageFinished(this, url);
            });
        }

        private static string Resolve(string baseUrl, string href)
        {
            if (Regex.IsMatch(href, "^[a-zA-Z][a-zA-Z0-9+.-]*:"))
            {
                return href;
            }

            return new Uri(new Uri(baseUrl), href).AbsoluteUri;
        }

        internal override void AppendDump(StringBuilder sb)
        {
            sb.Append(" url=").Append(this.Url ?? "(none)");
            if (this.Title != null)
            {
                sb.Append(" title=").Append(Quote(this.Title));
            }

            for (var i = 0; i < this.links.Count; i++)
            {
                sb.Append(" link").Append(i).Append('=').Append(this.links[i]);
            }
        }

        internal override int ContentHeight(int width)
        {
            return this.Dp(400);
        }
    }
}
