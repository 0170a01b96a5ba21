// Stand-in for the text and image widgets of Android.Widget (TextView, EditText, Button, ImageView, ImageButton,
// CheckBox) and Toast of Mono.Android.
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
using Java.Lang;

namespace Android.Widget
{
    public class TextView : View
    {
        private ICharSequence text = new Java.Lang.String(string.Empty);
        private ITextWatcher watcher;

        public TextView(Context context) : base(context)
        {
        }

        public TextView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public event EventHandler<TextChangedEventArgs> BeforeTextChanged;

        public event EventHandler<TextChangedEventArgs> TextChanged;

        public event EventHandler<AfterTextChangedEventArgs> AfterTextChanged;

        public string Text
        {
            get { return this.text.ToString(); }
            set { this.SetText(new Java.Lang.String(value)); }
        }

        public ICharSequence TextFormatted
        {
            get { return this.text; }
            set { this.SetText(value ?? new Java.Lang.String(string.Empty)); }
        }

        public string Hint { get; set; }

        public Color CurrentTextColor { get; private set; } = Color.Black;

        public float TextSize { get; set; } = 14f;

        public GravityFlags Gravity { get; set; }

        public IMovementMethod MovementMethod { get; set; }

        public int Length()
        {
            return this.text.Length();
        }

        public void SetText(int resid)
        {
            this.Text = this.Resources.GetString(resid);
        }

        public void SetText(ICharSequence value)
        {
            var old = this.text;
            var before = new TextChangedEventArgs(old.ToString(), 0, old.Length(), value.Length());
            this.BeforeTextChanged?.Invoke(this, before);
            this.watcher?.BeforeTextChanged(old, 0, old.Length(), value.Length());
            this.text = value;
            this.TextChanged?.Invoke(this, new TextChangedEventArgs(value.ToString(), 0, old.Length(), value.Length()));
            this.watcher?.OnTextChanged(value, 0, old.Length(), value.Length());
            if (this.AfterTextChanged != null || this.watcher != null)
            {
                var editable = value as IEditable ?? new SpannableStringBuilder(value.ToString());
                this.AfterTextChanged?.Invoke(this, new AfterTextChangedEventArgs(editable));
                this.watcher?.AfterTextChanged(editable);
            }

            this.RequestLayout();
        }

        public void SetHint(int resid)
        {
            this.Hint = this.Resources.GetString(resid);
        }

        public void AddTextChangedListener(ITextWatcher textWatcher)
        {
            this.watcher = textWatcher;
        }

        public void RemoveTextChangedListener(ITextWatcher textWatcher)
        {
            if (this.watcher == textWatcher)
            {
                this.watcher = null;
            }
        }

        public void SetTextColor(Color color)
        {
            this.CurrentTextColor = color;
        }

        public void SetTextSize(ComplexUnitType unit, float size)
        {
            this.TextSize = size;
        }

        public void SetSingleLine(bool singleLine)
        {
        }

        internal override bool TakesTap
        {
            get { return base.TakesTap || this.MovementMethod is LinkMovementMethod; }
        }

        /// <summary>A tap on text with links (and a LinkMovementMethod) opens its first link.</summary>
        public override bool PerformClick()
        {
            var handled = base.PerformClick();
            if (this.MovementMethod is LinkMovementMethod && this.text is SpannableString spanned)
            {
                var link = spanned.Spans.Select(s => s.What).OfType<ClickableSpan>().FirstOrDefault();
                if (link != null)
                {
                    link.OnClick(this);
                    return true;
                }
            }

            return handled;
        }

        internal override int ContentWidth()
        {
            var lines = this.ShownText().Split('\n');
            return System.Math.Max(base.ContentWidth(), lines.Max(l => l.Length) * this.Dp(this.TextSize / 2));
        }

        internal override int ContentHeight(int width)
        {
            var charsPerLine = System.Math.Max(1, (width - this.PaddingLeft - this.PaddingRight) / System.Math.Max(1, this.Dp(this.TextSize / 2)));
            var lines = this.ShownText().Split('\n').Sum(l => 1 + (l.Length - 1) / charsPerLine);
            return System.Math.Max(base.ContentHeight(width), lines * this.Dp(this.TextSize * 1.3f));
        }

        private string ShownText()
        {
            var shown = this.text.ToString();
            return shown.Length == 0 ? this.Hint ?? string.Empty : shown;
        }

        internal override void ApplyAttributes(XmlAttributes a)
        {
            base.ApplyAttributes(a);
            var value = a.Get("text");
            if (value != null)
            {
                this.text = new Java.Lang.String(ResourceTable.Text(value));
            }

            this.Gravity = a.Gravity("gravity");
            var hint = a.Get("hint");
            if (hint != null)
            {
                this.Hint = ResourceTable.Text(hint);
            }

            var size = a.Get("textSize");
            if (size != null)
            {
                this.TextSize = a.Dimension("textSize", 28) / this.Resources.DisplayMetrics.ScaledDensity;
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
                foreach (var link in spanned.Spans.Select(s => s.What).OfType<URLSpan>())
                {
                    sb.Append(" link=").Append(link.URL);
                }
            }
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context)
        {
            this.Focusable = this.FocusableInTouchMode = true;
            this.Clickable = true;
        }

        public EditText(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            this.Focusable = this.FocusableInTouchMode = true;
            this.Clickable = true;
        }

        public IEditable EditableText
        {
            get { return this.TextFormatted as IEditable ?? new SpannableStringBuilder(this.Text); }
        }

        public int SelectionStart { get; private set; }

        public void SetSelection(int index)
        {
            this.SelectionStart = index;
        }

        public void SelectAll()
        {
            this.SelectionStart = 0;
        }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context)
        {
            this.Focusable = true;
            this.Clickable = true;
        }

        public Button(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            this.Focusable = true;
            this.Clickable = true;
        }

        internal override int ContentHeight(int width)
        {
            return System.Math.Max(this.Dp(48), base.ContentHeight(width));
        }
    }

    public class CheckBox : Button
    {
        public CheckBox(Context context) : base(context)
        {
        }

        public CheckBox(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public bool Checked { get; set; }

        public override bool PerformClick()
        {
            this.Checked = !this.Checked;
            return base.PerformClick();
        }

        internal override void AppendDump(StringBuilder sb)
        {
            base.AppendDump(sb);
            sb.Append(this.Checked ? " checked" : " unchecked");
        }
    }

    public class ImageView : View
    {
        private ScaleType scaleType = ScaleType.FitCenter;

        public ImageView(Context context) : base(context)
        {
        }

        public ImageView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public Drawable Drawable { get; private set; }

        public bool AdjustViewBounds { get; private set; }

        public void SetImageResource(int resId)
        {
            this.SetImageDrawable(resId == 0 ? null : this.Resources.GetDrawable(resId));
        }

        /// <summary>A file (file:// URI or plain path) is read at once; an image that cannot be read leaves no drawable, as on a phone.</summary>
        public void SetImageURI(Android.Net.Uri uri)
        {
            Drawable drawable = null;
            if (uri != null)
            {
                var path = uri.Scheme == "file" ? uri.Path : uri.ToString();
                drawable = Drawable.CreateFromPath(path);
                if (drawable == null)
                {
                    Android.Util.Log.Warn("ImageView", "{0}", "Unable to decode stream: " + path);
                }
            }

            this.SetImageDrawable(drawable);
        }

        public void SetImageBitmap(Bitmap bitmap)
        {
            this.SetImageDrawable(bitmap == null ? null : new BitmapDrawable(bitmap));
        }

        public virtual void SetImageDrawable(Drawable drawable)
        {
            this.Drawable = drawable;
            this.RequestLayout();
        }

        public void SetAdjustViewBounds(bool adjustViewBounds)
        {
            this.AdjustViewBounds = adjustViewBounds;
        }

        public void SetScaleType(ScaleType type)
        {
            this.scaleType = type;
        }

        public ScaleType GetScaleType()
        {
            return this.scaleType;
        }

        internal override int ContentWidth()
        {
            return System.Math.Max(base.ContentWidth(), this.Drawable?.IntrinsicWidth ?? 0);
        }

        internal override int ContentHeight(int width)
        {
            var d = this.Drawable;
            if (d == null || d.IntrinsicHeight <= 0)
            {
                return base.ContentHeight(width);
            }

            return this.AdjustViewBounds && d.IntrinsicWidth > 0 && width > 0 ? d.IntrinsicHeight * width / d.IntrinsicWidth : d.IntrinsicHeight;
        }

        internal override void ApplyAttributes(XmlAttributes a)
        {
            base.ApplyAttributes(a);
            var src = a.Get("src");
            if (src != null)
            {
                this.Drawable = a.Drawable(src);
            }

            this.AdjustViewBounds = a.Get("adjustViewBounds") == "true";
        }

        internal override void AppendDump(StringBuilder sb)
        {
            if (this.Drawable?.Name != null)
            {
                sb.Append(" drawable=").Append(this.Drawable.Name);
            }
        }

        public sealed class ScaleType : Java.Lang.Object
        {
            public static readonly ScaleType Center = new ScaleType("CENTER");
            public static readonly ScaleType CenterCrop = new ScaleType("CENTER_CROP");
            public static readonly ScaleType CenterInside = new ScaleType("CENTER_INSIDE");
            public static readonly ScaleType FitCenter = new ScaleType("FIT_CENTER");
            public static readonly ScaleType FitXy = new ScaleType("FIT_XY");
            public static readonly ScaleType Matrix = new ScaleType("MATRIX");

            private readonly string name;

            private ScaleType(string name)
            {
                this.name = name;
            }

            public override string ToString()
            {
                return this.name;
            }
        }
    }

    public class ImageButton : ImageView
    {
        public ImageButton(Context context) : base(context)
        {
            this.Focusable = true;
            this.Clickable = true;
        }

        public ImageButton(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            this.Focusable = true;
            this.Clickable = true;
        }
    }

    public class ProgressBar : View
    {
        public ProgressBar(Context context) : base(context)
        {
        }

        public ProgressBar(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public ProgressBar(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
        }

        public bool Indeterminate { get; set; }

        public int Max { get; set; } = 100;

        public int Progress { get; set; }

        internal override int ContentHeight(int width)
        {
            return this.Dp(48);
        }

        internal override void ApplyAttributes(XmlAttributes a)
        {
            base.ApplyAttributes(a);
            this.Indeterminate = a.Get("indeterminate") == "true";
        }

        internal override void AppendDump(StringBuilder sb)
        {
            sb.Append(this.Indeterminate ? " indeterminate" : " progress=" + this.Progress + "/" + this.Max);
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

        public Toast(Context context)
        {
        }

        public ToastLength Duration { get; set; }

        public static Toast MakeText(Context context, string text, ToastLength duration)
        {
            return new Toast(context) { text = text, Duration = duration };
        }

        public static Toast MakeText(Context context, int resId, ToastLength duration)
        {
            return MakeText(context, context.Resources.GetString(resId), duration);
        }

        public static Toast MakeText(Context context, ICharSequence text, ToastLength duration)
        {
            return MakeText(context, text?.ToString(), duration);
        }

        public void SetText(string s)
        {
            this.text = s;
        }

        public void SetText(int resId)
        {
            this.text = Android.Content.Res.Resources.System.GetString(resId);
        }

        public void SetGravity(GravityFlags gravity, int xOffset, int yOffset)
        {
        }

        public void Show()
        {
            DeviceHost.ShowToast(this.text);
        }

        public void Cancel()
        {
        }
    }
}
