// Stand-in for Android.Text (+ .Style, .Method) of Mono.Android: spannable text with its spans, Html.FromHtml for
// simple markup (links become URLSpans) and the link movement method.
using System;
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;
using Android.Text.Style;
using Android.Views;

namespace Android.Text
{
    public enum SpanTypes
    {
        ExclusiveExclusive = 33,
    }

    public interface ISpanned : Java.Lang.ICharSequence
    {
    }

    public class SpannableString : Java.Lang.Object, ISpanned
    {
        private readonly string value;
        private readonly List<Java.Lang.Object> spans = new List<Java.Lang.Object>();

        public SpannableString(string source)
        {
            this.value = source ?? string.Empty;
        }

        /// <summary>The span objects, in the order they were set.</summary>
        internal IEnumerable<Java.Lang.Object> Spans { get { return this.spans; } }

        public int Length()
        {
            return this.value.Length;
        }

        public void SetSpan(Java.Lang.Object what, int start, int end, SpanTypes flags)
        {
            if (start < 0 || end > this.value.Length || start > end)
            {
                // Android throws Java's IndexOutOfBoundsException here, not
                // System.IndexOutOfRangeException.
                throw new IndexOutOfRangeException("A span from " + start + " to " + end + " does not fit in a text of " + this.value.Length + " characters");
            }

            // Only the object is kept, in set order: start, end and flags are checked and then
            // dropped, while Android records them for getSpanStart, getSpanEnd and getSpanFlags.
            this.spans.Remove(what);
            this.spans.Add(what);
        }

        public override string ToString()
        {
            return this.value;
        }
    }

    public static class Html
    {
        /// <summary>Plain text of simple HTML: tags dropped, &lt;br&gt; and &lt;p&gt; as line breaks, entities decoded, &lt;a href&gt; as URLSpan.</summary>
        public static ISpanned FromHtml(string source)
        {
            var text = new System.Text.StringBuilder();
            var links = new List<Tuple<string, int, int>>();
            string href = null;
            var hrefStart = 0;
            // Only <a href> yields a span; tags such as <b>, <i> or <u>, which Android turns into
            // style spans, are simply dropped here.
            foreach (Match m in Regex.Matches(source ?? string.Empty, "<(/?)([a-zA-Z0-9]+)([^>]*)>|[^<]+|<"))
            {
                var tag = m.Groups[2].Value.ToLowerInvariant();
                if (!m.Groups[2].Success)
                {
                    text.Append(WebUtility.HtmlDecode(Regex.Replace(m.Value, "\\s+", " ")));
                }
                else if (tag == "br" || ((tag == "p" || tag == "div") && text.Length > 0 && text[text.Length - 1] != '\n'))
                {
                    text.Append('\n');
                }
                else if (tag == "a" && m.Groups[1].Value != "/")
                {
                    var h = Regex.Match(m.Groups[3].Value, "href\\s*=\\s*(?:'([^']*)'|\"([^\"]*)\"|([^\\s>]+))");
                    href = h.Success ? WebUtility.HtmlDecode(h.Groups[1].Value + h.Groups[2].Value + h.Groups[3].Value) : null;
                    hrefStart = text.Length;
                }
                else if (tag == "a" && href != null)
                {
                    links.Add(Tuple.Create(href, hrefStart, text.Length));
                    href = null;
                }
            }

            var result = new SpannableString(text.ToString());
            foreach (var link in links)
            {
                result.SetSpan(new URLSpan(link.Item1), link.Item2, link.Item3, SpanTypes.ExclusiveExclusive);
            }

            return result;
        }
    }

    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(IEnumerable<char> text, int start, int before, int after)
        {
            this.Text = text;
            this.Start = start;
            this.BeforeCount = before;
            this.AfterCount = after;
        }

        public IEnumerable<char> Text { get; }

        public int Start { get; }

        public int BeforeCount { get; }

        public int AfterCount { get; }
    }
}

namespace Android.Text.Style
{
    public class UnderlineSpan : Java.Lang.Object
    {
    }

    public abstract class ClickableSpan : Java.Lang.Object
    {
        public abstract void OnClick(View widget);
    }

    /// <summary>A link; a click opens it with an ACTION_VIEW intent (printed by the device when no app activity takes it).</summary>
    public class URLSpan : ClickableSpan
    {
        public URLSpan(string url)
        {
            this.URL = url;
        }

        public string URL { get; }

        public override void OnClick(View widget)
        {
            var intent = new Android.Content.Intent(Android.Content.Intent.ActionView, Android.Net.Uri.Parse(this.URL));
            try
            {
                widget.Context.StartActivity(intent);
            }
            catch (Android.Content.ActivityNotFoundException)
            {
                Android.Util.Log.Warn("URLSpan", "{0}", "Activity was not found for intent, " + intent);
            }
        }
    }
}

namespace Android.Text.Method
{
    public interface IMovementMethod
    {
    }

    /// <summary>Makes the ClickableSpans of a TextView's text react to taps.</summary>
    public class LinkMovementMethod : Java.Lang.Object, IMovementMethod
    {
    }
}
