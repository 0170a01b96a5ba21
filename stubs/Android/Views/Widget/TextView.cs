// Stand-in for the text and image widgets of Android.Widget (TextView, EditText, Button, ImageView, ProgressBar)
// and Toast of Mono.Android.
using System;
using System.Linq;
using System.Text;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Text.Method;
using Android.Text.Style;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    public class TextView : View
    {
        private Java.Lang.ICharSequence text = new Java.Lang.String(string.Empty);

        public TextView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public event EventHandler<TextChangedEventArgs> TextChanged;

        public string Text
        {
            get { return this.text.ToString(); }
            set { this.TextFormatted = new Java.Lang.String(value); }
        }

        public Java.Lang.ICharSequence TextFormatted
        {
            get
            {
                return this.text;
            }

            set
            {
                var before = this.text.Length();
                this.text = value ?? new Java.Lang.String(string.Empty);
                this.TextChanged?.Invoke(this, new TextChangedEventArgs(this.text.ToString(), 0, before, this.text.Length()));
                this.RequestLayout();
            }
        }

        public string Hint { get; set; }

        public IMovementMethod MovementMethod { get; set; }

        internal override bool TakesTap
        {
            get { return base.TakesTap || this.MovementMethod is LinkMovementMethod; }
        }

        /// <summary>The device shows no colours.</summary>
        public void SetTextColor(Color color)
        {
        }

        /// <summary>A tap on text with links (and a LinkMovementMethod) opens its first link.</summary>
        public override bool PerformClick()
        {
            var handled = base.PerformClick();
            var link = (this.text as SpannableString)?.Spans.OfType<ClickableSpan>().FirstOrDefault();
            if (this.MovementMethod is LinkMovementMethod && link != null)
            {
                link.OnClick(this);
                return true;
            }

            return handled;
        }

        /// <summary>About half an em per character and 1.3 em per line of 14sp text.</summary>
        internal override int ContentWidth()
        {
            return Math.Max(base.ContentWidth(), this.ShownText().Split('\n').Max(l => l.Length) * this.Dp(this.TextSize / 2));
        }

        internal override int ContentHeight(int width)
        {
            var perLine = width <= 0 ? int.MaxValue : Math.Max(1, width / Math.Max(1, this.Dp(this.TextSize / 2)));
            var lines = this.ShownText().Split('\n').Sum(l => 1 + (Math.Max(0, l.Length - 1) / perLine));
            return Math.Max(base.ContentHeight(width), lines * this.Dp(this.TextSize * 1.3f));
        }

        private float TextSize { get; } = 14f;

        private string ShownText()
        {
            var shown = this.text.ToString();
            return shown.Length == 0 ? this.Hint ?? string.Empty : shown;
        }

        internal override void ApplyAttributes(XmlAttributes a)
        {
            base.ApplyAttributes(a);
            if (a.Get("text") != null)
            {
                this.text = new Java.Lang.String(ResourceTable.Text(a.Get("text")));
            }

            if (a.Get("hint") != null)
            {
                this.Hint = ResourceTable.Text(a.Get("hint"));
            }
        }

        internal override void AppendDump(StringBuilder sb)
        {
            sb.Append(" text=").Append(Quote(this.text.ToString()));
            if (this.text.Length() == 0 && !string.IsNullOrEmpty(this.Hint))
            {
                sb.Append(" hint=").Append(Quote(this.Hint));
            }

            if (this.MovementMethod is LinkMovementMethod && this.text is SpannableString spanned)
            {
                foreach (var link in spanned.Spans.OfType<URLSpan>())
                {
                    sb.Append(" link=").Append(link.URL);
                }
            }
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            this.Focusable = this.FocusableInTouchMode = this.Clickable = true;
        }
    }

    public class Button : TextView
    {
        public Button(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            this.Focusable = this.Clickable = true;
        }

        internal override int ContentHeight(int width)
        {
            return Math.Max(this.Dp(48), base.ContentHeight(width));
        }
    }

    public class ImageView : View
    {
        public ImageView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public Drawable Drawable { get; private set; }

        public void SetImageResource(int resId)
        {
            this.SetImageDrawable(resId == 0 ? null : this.Resources.GetDrawable(resId));
        }

        /// <summary>A file (file:// URI or plain path) is read at once; an image that cannot be read leaves no drawable, as on a phone.</summary>
        public void SetImageURI(Android.Net.Uri uri)
        {
            // Any scheme other than file is read as a path made of the whole URI string. Android
            // instead opens content: and android.resource: URIs through the content resolver.
            var path = uri == null ? null : uri.Scheme == "file" ? uri.Path : uri.ToString();
            var drawable = path == null ? null : Drawable.CreateFromPath(path);
            if (path != null && drawable == null)
            {
                Log.Warn("ImageView", "{0}", "No picture could be read from " + path);
            }

            this.SetImageDrawable(drawable);
        }

        public void SetImageDrawable(Drawable drawable)
        {
            this.Drawable = drawable;
            this.RequestLayout();
        }

        /// <summary>
        /// Empty in this stub, so the flag never changes the measured size. On Android, true lets
        /// the view resize its bounds to keep the drawable's aspect ratio.
        /// </summary>
        public void SetAdjustViewBounds(bool adjustViewBounds)
        {
        }

        /// <summary>
        /// Ignored here, so the drawable's intrinsic size alone sets the content size. On Android,
        /// the scale type decides how the drawable is scaled and placed inside the view.
        /// </summary>
        public void SetScaleType(ScaleType type)
        {
        }

        internal override int ContentWidth()
        {
            return Math.Max(base.ContentWidth(), this.Drawable?.IntrinsicWidth ?? 0);
        }

        internal override int ContentHeight(int width)
        {
            return Math.Max(base.ContentHeight(width), this.Drawable?.IntrinsicHeight ?? 0);
        }

        internal override void ApplyAttributes(XmlAttributes a)
        {
            base.ApplyAttributes(a);
            if (a.Get("src") != null)
            {
                this.Drawable = a.Drawable(a.Get("src"));
            }
        }

        internal override void AppendDump(StringBuilder sb)
        {
            if (this.Drawable?.Name != null)
            {
                sb.Append(" drawable=").Append(this.Drawable.Name);
            }
        }

        /// <summary>
        /// Only two of the scale types exist in this stub. Android's ImageView.ScaleType also has
        /// Center, CenterInside, FitXY, FitStart, FitEnd and Matrix.
        /// </summary>
        public sealed class ScaleType : Java.Lang.Object
        {
            public static readonly ScaleType CenterCrop = new ScaleType();
            public static readonly ScaleType FitCenter = new ScaleType();
        }
    }

    public class ProgressBar : View
    {
        public ProgressBar(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public bool Indeterminate { get; set; }

        internal override int ContentHeight(int width)
        {
            return this.Dp(48);
        }

        internal override void AppendDump(StringBuilder sb)
        {
            sb.Append(this.Indeterminate ? " indeterminate" : string.Empty);
        }
    }

    public enum ToastLength
    {
        Short = 0,
        Long = 1,
    }

    /// <summary>A toast is handed to the device, which prints it and shows it in the next dump.</summary>
    public class Toast : Java.Lang.Object
    {
        private string text;

        public ToastLength Duration { get; set; }

        public static Toast MakeText(Context context, string text, ToastLength duration)
        {
            // The context is not kept, and the duration is stored but never used by Show. On
            // Android the toast is built from the context and stays on screen for the chosen
            // length.
            return new Toast { text = text, Duration = duration };
        }

        public void Show()
        {
            DeviceHost.ShowToast(this.text);
        }
    }
}
