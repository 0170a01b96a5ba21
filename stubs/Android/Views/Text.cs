// Stand-in for Android.Text (+ .Style, .Method) of Mono.Android: spannable text with its spans, Html.FromHtml for
// simple markup (links become URLSpans), text watchers and the link movement method.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Android.Text.Style;
using Android.Views;
using Java.Lang;

namespace Android.Text
{
    public enum SpanTypes
    {
        InclusiveExclusive = 17,
        InclusiveInclusive = 18,
        ExclusiveExclusive = 33,
        ExclusiveInclusive = 34,
    }

    public interface ISpanned : ICharSequence
    {
        int GetSpanStart(Java.Lang.Object tag);

        int GetSpanEnd(Java.Lang.Object tag);
    }

    public interface ISpannable : ISpanned
    {
        void SetSpan(Java.Lang.Object what, int start, int end, SpanTypes flags);

        void RemoveSpan(Java.Lang.Object what);
    }

    public interface IEditable : ISpannable
    {
        void Clear();

        IEditable Append(string text);
    }

    public class SpannableString : Java.Lang.Object, ISpannable
    {
        private readonly List<Span> spans = new List<Span>();

        public SpannableString(string source)
        {
            this.Value = source ?? string.Empty;
        }

        public SpannableString(ICharSequence source) : this(source?.ToString())
        {
            if (source is SpannableString other)
            {
                this.spans.AddRange(other.spans);
            }
        }

        protected string Value { get; set; }

        internal IEnumerable<Span> Spans { get { return this.spans; } }

        public int Length()
        {
            return this.Value.Length;
        }

        public char CharAt(int index)
        {
            return this.Value[index];
        }

        public void SetSpan(Java.Lang.Object what, int start, int end, SpanTypes flags)
        {
            if (start < 0 || end > this.Value.Length || start > end)
            {
                throw new IndexOutOfRangeException("setSpan (" + start + " ... " + end + ") ends beyond length " + this.Value.Length);
            }

            this.RemoveSpan(what);
            this.spans.Add(new Span { What = what, Start = start, End = end });
        }

        public void RemoveSpan(Java.Lang.Object what)
        {
            this.spans.RemoveAll(s => s.What == what);
        }

        public int GetSpanStart(Java.Lang.Object tag)
        {
            return this.spans.FirstOrDefault(s => s.What == tag)?.Start ?? -1;
        }

        public int GetSpanEnd(Java.Lang.Object tag)
        {
            return this.spans.FirstOrDefault(s => s.What == tag)?.End ?? -1;
        }

        public override string ToString()
        {
            return this.Value;
        }

        internal sealed class Span
        {
            public Java.Lang.Object What;
            public int Start;
            public int End;
        }
    }

    public class SpannableStringBuilder : SpannableString, IEditable
    {
        public SpannableStringBuilder() : base(string.Empty)
        {
        }

        public SpannableStringBuilder(string text) : base(text)
        {
        }

        public void Clear()
        {
            this.Value = string.Empty;
        }

        public IEditable Append(string text)
        {
            this.Value += text;
            return this;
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
            foreach (Match m in Regex.Matches(source ?? string.Empty, "<(/?)([a-zA-Z0-9]+)([^>]*)>|[^<]+|<"))
            {
                if (!m.Groups[2].Success)
                {
                    text.Append(WebUtility.HtmlDecode(Regex.Replace(m.Value, "\\s+", " ")));
                    continue;
                }

                var closing = m.Groups[1].Value == "/";
                switch (m.Groups[2].Value.ToLowerInvariant())
                {
                    case "br":
                        text.Append('\n');
                        break;
                    case "p":
                    case "div":
                        if (text.Length > 0 && text[text.Length - 1] != '\n')
                        {
                            text.Append('\n');
                        }

                        break;
                    case "a":
                        if (!closing)
                        {
                            var h = Regex.Match(m.Groups[3].Value, "href\\s*=\\s*(?:'([^']*)'|\"([^\"]*)\"|([^\\s>]+))");
                            href = h.Success ? WebUtility.HtmlDecode(h.Groups[1].Value + h.Groups[2].Value + h.Groups[3].Value) : null;
                            hrefStart = text.Length;
                        }
                        else if (href != null)
                        {
                            links.Add(Tuple.Create(href, hrefStart, text.Length));
                            href = null;
                        }

                        break;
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

    public static class TextUtils
    {
        public static bool IsEmpty(string str)
        {
            return string.IsNullOrEmpty(str);
        }

        public static bool IsEmpty(ICharSequence str)
        {
            return str == null || str.Length() == 0;
        }
    }

    public interface ITextWatcher
    {
        void AfterTextChanged(IEditable s);

        void BeforeTextChanged(ICharSequence s, int start, int count, int after);

        void OnTextChanged(ICharSequence s, int start, int before, int count);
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

    public class AfterTextChangedEventArgs : EventArgs
    {
        public AfterTextChangedEventArgs(IEditable editable)
        {
            this.Editable = editable;
        }

        public IEditable Editable { get; }
    }
}

namespace Android.Text.Style
{
    public abstract class CharacterStyle : Java.Lang.Object
    {
    }

    public class UnderlineSpan : CharacterStyle
    {
    }

    public class ForegroundColorSpan : CharacterStyle
    {
        public ForegroundColorSpan(Android.Graphics.Color color)
        {
            this.ForegroundColor = color;
        }

        public int ForegroundColor { get; }
    }

    public abstract class ClickableSpan : CharacterStyle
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
        public static LinkMovementMethod Instance { get; } = new LinkMovementMethod();
    }

    public class ScrollingMovementMethod : Java.Lang.Object, IMovementMethod
    {
    }
}
