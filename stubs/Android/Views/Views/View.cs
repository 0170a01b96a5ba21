// Stand-in for Android.Views.View of Mono.Android: ids, tags, visibility, click and focus events, posts through the
// device's UI thread, a small measure/layout pass (for Width/Height/Top and GlobalLayout) and a dump line for the device.
using System;
using System.Collections.Generic;
using System.Text;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views.Animations;

namespace Android.Views
{
    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8,
    }

    public enum ScrollbarStyles
    {
        OutsideOverlay = 33554432,
    }

    public enum MeasureSpecMode
    {
        Unspecified = 0,
        Exactly = 1073741824,
        AtMost = -2147483648,
    }

    public interface IViewParent
    {
        void RequestDisallowInterceptTouchEvent(bool disallowIntercept);
    }

    public class View : Java.Lang.Object
    {
        private static readonly HashSet<View> PendingLayout = new HashSet<View>();
        /// <summary>
        /// One focused view for the whole process, where Android keeps one per window.
        /// </summary>
        private static View focused;

        /// <summary>While above zero (the inflater is building a tree) no layout pass is scheduled.</summary>
        internal static int SuppressLayout;

        private ViewStates visibility;
        private ViewGroup.LayoutParams layoutParameters;
        private ViewTreeObserver observer;
        private bool selected;

        public View(Context context)
        {
            this.Context = context;
        }

        public View(Context context, IAttributeSet attrs) : this(context)
        {
        }

        public event EventHandler Click;

        public event EventHandler<FocusChangeEventArgs> FocusChange;

        public Context Context { get; }

        public Resources Resources { get { return this.Context != null ? this.Context.Resources : Resources.System; } }

        public virtual int Id { get; set; } = -1;

        public virtual Java.Lang.Object Tag { get; set; }

        public virtual ViewStates Visibility
        {
            get
            {
                return this.visibility;
            }

            set
            {
                if (this.visibility != value)
                {
                    this.visibility = value;
                    this.RequestLayout();
                }
            }
        }

        public IViewParent Parent { get; internal set; }

        public View RootView
        {
            get
            {
                var v = this;
                while (v.Parent is View p)
                {
                    v = p;
                }

                return v;
            }
        }

        public virtual bool Enabled { get; set; } = true;

        public bool Clickable { get; set; }

        public virtual bool Focusable { get; set; }

        public bool FocusableInTouchMode { get; set; }

        /// <summary>
        /// Sets only this view's flag; Android's setSelected also passes the state down to every
        /// child.
        /// </summary>
        public virtual bool Selected
        {
            get { return this.selected; }
            set { this.selected = value; }
        }

        public bool IsFocused { get { return focused == this; } }

        public virtual bool HasFocus
        {
            get
            {
                for (var v = focused; v != null; v = v.Parent as View)
                {
                    if (v == this)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        public ViewGroup.LayoutParams LayoutParameters
        {
            get
            {
                return this.layoutParameters;
            }

            set
            {
                this.layoutParameters = value;
                this.RequestLayout();
            }
        }

        public Drawable Background { get; set; }

        internal void SetLayoutParamsQuietly(ViewGroup.LayoutParams lp)
        {
            this.layoutParameters = lp;
        }

        /// <summary>Background resource set from code after inflation (shown by the dump, e.g. a selected filter).</summary>
        internal string BackgroundSetByCode { get; private set; }

        public int Left { get; private set; }

        public int Top { get; private set; }

        public int Right { get; private set; }

        public int Bottom { get; private set; }

        public int Width { get { return this.Right - this.Left; } }

        public int Height { get { return this.Bottom - this.Top; } }

        public int MeasuredWidth { get; private set; }

        public int MeasuredHeight { get; private set; }

        public int MinimumHeight { get; set; }

        public int ScrollX { get; private set; }

        public int ScrollY { get; private set; }

        public bool VerticalScrollBarEnabled { get; set; } = true;

        public bool HorizontalScrollBarEnabled { get; set; } = true;

        public ScrollbarStyles ScrollBarStyle { get; set; }

        public ViewTreeObserver ViewTreeObserver
        {
            // Each view has its own observer, made on first read, and a layout pass fires
            // GlobalLayout on every observer gathered by CollectObservers; on Android all views of
            // an attached window share one observer.
            get { return this.observer ?? (this.observer = new ViewTreeObserver()); }
        }

        protected virtual float LeftFadingEdgeStrength { get { return 0f; } }

        protected virtual float RightFadingEdgeStrength { get { return 0f; } }

        public virtual bool PerformClick()
        {
            var handler = this.Click;
            if (handler == null)
            {
                return false;
            }

            handler(this, EventArgs.Empty);
            return true;
        }

        /// <summary>
        /// The device's finger on this view: the touch goes to the view or, when it does not take clicks, to the nearest
        /// ancestor that does; a row of a list that takes no click itself becomes an item click. False when nothing took it.
        /// </summary>
        public bool DeviceTap()
        {
            for (var v = this; v != null; v = v.Parent as View)
            {
                if (v.TakesTap)
                {
                    if (v.Enabled)
                    {
                        if (v.FocusableInTouchMode)
                        {
                            v.RequestFocus();
                        }

                        v.PerformClick();
                    }

                    return true;
                }

                if (v.Parent is Android.Widget.AdapterView list)
                {
                    return list.PerformItemClick(list.IndexOfChild(v) + list.FirstVisiblePosition);
                }
            }

            return false;
        }

        internal virtual bool TakesTap
        {
            get { return this.Clickable || this.Click != null; }
        }

        /// <summary>No motion event is ever made on the device (the device taps through DeviceTap), so no touch reaches a view.</summary>
        public virtual bool OnTouchEvent(MotionEvent e)
        {
            // Always false, where Android's onTouchEvent consumes touches on clickable views and
            // performs the click when the finger lifts.
            return false;
        }

        /// <summary>
        /// Always succeeds and moves the static focus, whereas Android returns false and changes
        /// nothing when the view is not focusable or not visible.
        /// </summary>
        public bool RequestFocus()
        {
            if (focused == this)
            {
                return true;
            }

            var old = focused;
            focused = this;
            old?.FocusChanged(false);
            this.FocusChanged(true);
            return true;
        }

        public virtual void ClearFocus()
        {
            if (focused != null && this.HasFocus)
            {
                var old = focused;
                focused = null;
                old.FocusChanged(false);
            }
        }

        private void FocusChanged(bool hasFocus)
        {
            this.FocusChange?.Invoke(this, new FocusChangeEventArgs(hasFocus));
        }

        public IBinder WindowToken { get { return WindowTokenBinder.Instance; } }

        public bool Post(Action action)
        {
            DeviceHost.Post(action);
            return true;
        }

        public bool PostDelayed(Action action, long delayMillis)
        {
            DeviceHost.Post(action, delayMillis);
            return true;
        }

        public View FindViewById(int id)
        {
            return id == -1 ? null : this.FindViewTraversal(id);
        }

        public T FindViewById<T>(int id) where T : View
        {
            return (T)this.FindViewById(id);
        }

        internal virtual View FindViewTraversal(int id)
        {
            return this.Id == id ? this : null;
        }

        public void SetBackgroundResource(int resid)
        {
            this.Background = resid == 0 ? null : this.Resources.GetDrawable(resid);
            this.BackgroundSetByCode = this.Background?.Name;
        }

        public void ScrollTo(int x, int y)
        {
            if (x != this.ScrollX || y != this.ScrollY)
            {
                int oldX = this.ScrollX, oldY = this.ScrollY;
                this.ScrollX = x;
                this.ScrollY = y;
                this.OnScrollChanged(x, y, oldX, oldY);
            }
        }

        protected virtual void OnScrollChanged(int l, int t, int oldl, int oldt)
        {
        }

        /// <summary>
        /// The window is taken to sit at the screen's origin, so a view at Top 40 whose only
        /// ancestor sits at Top 100 scrolled by 30 gets y = 40 + 100 - 30 = 110; Android also adds
        /// the window's own offset on screen.
        /// </summary>
        public void GetLocationOnScreen(int[] location)
        {
            int x = 0, y = 0;
            for (var v = this; v != null; v = v.Parent as View)
            {
                x += v.Left - (v == this ? 0 : v.ScrollX);
                y += v.Top - (v == this ? 0 : v.ScrollY);
            }

            location[0] = x;
            location[1] = y;
        }

        /// <summary>
        /// Does nothing, since nothing is drawn; Android schedules a redraw of the view.
        /// </summary>
        public void Invalidate()
        {
        }

        /// <summary>Schedules one measure/layout pass of the whole tree on the UI thread, then GlobalLayout.</summary>
        public virtual void RequestLayout()
        {
            var root = this.RootView;
            lock (PendingLayout)
            {
                if (SuppressLayout > 0 || !PendingLayout.Add(root))
                {
                    return;
                }
            }

            DeviceHost.Post(() =>
            {
                lock (PendingLayout)
                {
                    PendingLayout.Remove(root);
                }

                // Every parentless root gets a pass at screen size here, while Android lays out
                // only trees attached to a window.
                if (root.Parent == null)
                {
                    root.LayoutAsRoot();
                }
            });
        }

        private void LayoutAsRoot()
        {
            var metrics = this.Resources.DisplayMetrics;
            var wrap = this.LayoutParameters?.Height == ViewGroup.LayoutParams.WrapContent;
            this.Measure(
                MeasureSpec.MakeMeasureSpec(metrics.WidthPixels, MeasureSpecMode.Exactly),
                MeasureSpec.MakeMeasureSpec(wrap ? 0 : metrics.HeightPixels, wrap ? MeasureSpecMode.Unspecified : MeasureSpecMode.Exactly));
            this.Layout(0, 0, this.MeasuredWidth, this.MeasuredHeight);
            var observers = new List<ViewTreeObserver>();
            this.CollectObservers(observers);
            foreach (var o in observers)
            {
                o.DispatchOnGlobalLayout();
            }
        }

        internal virtual void CollectObservers(List<ViewTreeObserver> list)
        {
            if (this.observer != null)
            {
                list.Add(this.observer);
            }
        }

        public void Measure(int widthMeasureSpec, int heightMeasureSpec)
        {
            this.OnMeasure(widthMeasureSpec, heightMeasureSpec);
        }

        protected virtual void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            // Content size is capped by an AtMost spec, e.g. content 300 under AtMost 720 gives
            // 300; Android's default onMeasure takes the full 720 there and uses content size only
            // for Unspecified.
            var w = Resolve(this.ContentWidth(), widthMeasureSpec);
            var h = Resolve(Math.Max(this.MinimumHeight, this.ContentHeight(w)), heightMeasureSpec);
            this.SetMeasuredDimension(w, h);
        }

        protected void SetMeasuredDimension(int measuredWidth, int measuredHeight)
        {
            this.MeasuredWidth = measuredWidth;
            this.MeasuredHeight = measuredHeight;
        }

        internal static int Resolve(int desired, int spec)
        {
            switch (MeasureSpec.GetMode(spec))
            {
                case MeasureSpecMode.Exactly:
                    return MeasureSpec.GetSize(spec);
                case MeasureSpecMode.AtMost:
                    return Math.Min(desired, MeasureSpec.GetSize(spec));
                default:
                    return desired;
            }
        }

        /// <summary>Width the content wants (text, picture); plain views want none.</summary>
        internal virtual int ContentWidth()
        {
            return this.Background != null && this.Background.IntrinsicWidth > 0 ? this.Background.IntrinsicWidth : 0;
        }

        internal virtual int ContentHeight(int width)
        {
            return this.Background != null && this.Background.IntrinsicHeight > 0 ? this.Background.IntrinsicHeight : 0;
        }

        internal int Dp(float dp)
        {
            return (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, dp, this.Resources.DisplayMetrics);
        }

        public void Layout(int l, int t, int r, int b)
        {
            var changed = l != this.Left || t != this.Top || r != this.Right || b != this.Bottom;
            this.Left = l;
            this.Top = t;
            this.Right = r;
            this.Bottom = b;
            this.OnLayout(changed, l, t, r, b);
        }

        protected virtual void OnLayout(bool changed, int left, int top, int right, int bottom)
        {
        }

        /// <summary>
        /// Nothing in this class calls it; Android calls it in each draw pass.
        /// </summary>
        protected virtual void OnDraw(Canvas canvas)
        {
        }

        protected virtual void OnFinishInflate()
        {
        }

        internal void FinishInflate()
        {
            this.OnFinishInflate();
        }

        /// <summary>Applies the android: attributes of a layout element that every view knows.</summary>
        internal virtual void ApplyAttributes(XmlAttributes a)
        {
            var id = a.Get("id");
            if (id != null)
            {
                this.Id = ResourceTable.Resolve(id);
            }

            switch (a.Get("visibility"))
            {
                case "gone":
                    this.visibility = ViewStates.Gone;
                    break;
                case "invisible":
                    this.visibility = ViewStates.Invisible;
                    break;
            }

            if (a.Get("clickable") != null)
            {
                this.Clickable = a.Get("clickable") == "true";
            }

            this.MinimumHeight = a.Dimension("minHeight", 0);
        }

        /// <summary>One line of the device's dump: type, id name and what the view shows.</summary>
        public virtual string DumpLine()
        {
            var sb = new StringBuilder(this.GetType().Name);
            if (this.Id != -1)
            {
                sb.Append(" id=").Append(ResourceTable.NameOf(this.Id) ?? "0x" + this.Id.ToString("x"));
            }

            this.AppendDump(sb);
            if (this.selected && !(this.Parent is View p && p.Selected))
            {
                sb.Append(" selected");
            }

            if (!this.Enabled)
            {
                sb.Append(" disabled");
            }

            if (this.IsFocused)
            {
                sb.Append(" focused");
            }

            if (this.BackgroundSetByCode != null)
            {
                sb.Append(" background=").Append(this.BackgroundSetByCode);
            }

            return sb.ToString();
        }

        internal virtual void AppendDump(StringBuilder sb)
        {
        }

        internal static string Quote(string text)
        {
            return "\"" + (text ?? string.Empty).Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\r", string.Empty).Replace("\n", "\\n") + "\"";
        }

        public static class MeasureSpec
        {
            private const int ModeMask = 3 << 30;

            public static int MakeMeasureSpec(int size, MeasureSpecMode mode)
            {
                return (size & ~ModeMask) | ((int)mode & ModeMask);
            }

            public static int GetSize(int measureSpec)
            {
                return measureSpec & ~ModeMask;
            }

            public static MeasureSpecMode GetMode(int measureSpec)
            {
                return (MeasureSpecMode)(measureSpec & ModeMask);
            }
        }

        public class FocusChangeEventArgs : EventArgs
        {
            public FocusChangeEventArgs(bool hasFocus)
            {
                this.HasFocus = hasFocus;
            }

            public bool HasFocus { get; }
        }
    }

    /// <summary>The token of the device's one window, handed to the input method manager.</summary>
    internal sealed class WindowTokenBinder : Java.Lang.Object, IBinder
    {
        internal static readonly WindowTokenBinder Instance = new WindowTokenBinder();
    }

    public sealed class ViewTreeObserver : Java.Lang.Object
    {
        private readonly List<IOnGlobalLayoutListener> listeners = new List<IOnGlobalLayoutListener>();

        public interface IOnGlobalLayoutListener
        {
            void OnGlobalLayout();
        }

        public void AddOnGlobalLayoutListener(IOnGlobalLayoutListener listener)
        {
            this.listeners.Add(listener);
        }

        public void RemoveOnGlobalLayoutListener(IOnGlobalLayoutListener listener)
        {
            this.listeners.Remove(listener);
        }

        public void RemoveGlobalOnLayoutListener(IOnGlobalLayoutListener listener)
        {
            this.listeners.Remove(listener);
        }

        internal void DispatchOnGlobalLayout()
        {
            foreach (var listener in this.listeners.ToArray())
            {
                listener.OnGlobalLayout();
            }
        }
    }
}
