// Stand-in for the input side of Android.Views (MotionEvent, KeyEvent, GestureDetector), the window manager and
// display, Window, and Android.Views.InputMethods.InputMethodManager of Mono.Android.
using System;
using Android.Content;
using Android.OS;
using Android.Util;

namespace Android.Views
{
    public enum MotionEventActions
    {
        Down = 0,
        Up = 1,
        Move = 2,
        Cancel = 3,
        Outside = 4,
    }

    public sealed class MotionEvent : Java.Lang.Object
    {
        private MotionEvent(long downTime, long eventTime, MotionEventActions action, float x, float y)
        {
            this.DownTime = downTime;
            this.EventTime = eventTime;
            this.Action = action;
            this.X = this.RawX = x;
            this.Y = this.RawY = y;
        }

        public MotionEventActions Action { get; }

        public MotionEventActions ActionMasked { get { return this.Action; } }

        public long DownTime { get; }

        public long EventTime { get; }

        public float X { get; }

        public float Y { get; }

        public float RawX { get; }

        public float RawY { get; }

        public static MotionEvent Obtain(long downTime, long eventTime, MotionEventActions action, float x, float y, int metaState)
        {
            return new MotionEvent(downTime, eventTime, action, x, y);
        }

        public float GetX()
        {
            return this.X;
        }

        public float GetY()
        {
            return this.Y;
        }

        public void Recycle()
        {
        }
    }

    public enum Keycode
    {
        Unknown = 0,
        Home = 3,
        Back = 4,
        Call = 5,
        Enter = 66,
        Del = 67,
        Menu = 82,
        Search = 84,
    }

    public enum KeyEventActions
    {
        Down = 0,
        Up = 1,
    }

    public class KeyEvent : Java.Lang.Object
    {
        public KeyEvent(KeyEventActions action, Keycode code)
        {
            this.Action = action;
            this.KeyCode = code;
        }

        public KeyEventActions Action { get; }

        public Keycode KeyCode { get; }

        public int RepeatCount { get { return 0; } }
    }

    /// <summary>Turns touch events into gestures: a tap when the finger does not move, scrolls while it does.</summary>
    public class GestureDetector : Java.Lang.Object
    {
        private readonly IOnGestureListener listener;
        private MotionEvent down;
        private MotionEvent last;
        private bool moved;

        public GestureDetector(IOnGestureListener listener)
        {
            this.listener = listener;
        }

        public GestureDetector(Context context, IOnGestureListener listener) : this(listener)
        {
        }

        public interface IOnGestureListener
        {
            bool OnDown(MotionEvent e);

            bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY);

            void OnLongPress(MotionEvent e);

            bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY);

            void OnShowPress(MotionEvent e);

            bool OnSingleTapUp(MotionEvent e);
        }

        public bool OnTouchEvent(MotionEvent e)
        {
            switch (e.Action)
            {
                case MotionEventActions.Down:
                    this.down = this.last = e;
                    this.moved = false;
                    return this.listener.OnDown(e);
                case MotionEventActions.Move:
                    if (this.down == null)
                    {
                        return false;
                    }

                    var handled = this.listener.OnScroll(this.down, e, this.last.X - e.X, this.last.Y - e.Y);
                    this.moved = true;
                    this.last = e;
                    return handled;
                case MotionEventActions.Up:
                    var tap = this.down != null && !this.moved && this.listener.OnSingleTapUp(e);
                    this.down = null;
                    return tap;
                default:
                    this.down = null;
                    return false;
            }
        }

        public class SimpleOnGestureListener : Java.Lang.Object, IOnGestureListener
        {
            public virtual bool OnDown(MotionEvent e)
            {
                return false;
            }

            public virtual bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY)
            {
                return false;
            }

            public virtual void OnLongPress(MotionEvent e)
            {
            }

            public virtual bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY)
            {
                return false;
            }

            public virtual void OnShowPress(MotionEvent e)
            {
            }

            public virtual bool OnSingleTapUp(MotionEvent e)
            {
                return false;
            }
        }
    }

    public interface IWindowManager
    {
        Display DefaultDisplay { get; }
    }

    /// <summary>The device's only window manager (what Activity.WindowManager returns).</summary>
    public sealed class WindowManagerImpl : Java.Lang.Object, IWindowManager
    {
        public static readonly WindowManagerImpl Instance = new WindowManagerImpl();

        public Display DefaultDisplay { get; } = new Display();
    }

    public sealed class Display : Java.Lang.Object
    {
        public int Width { get { return Android.Content.Res.Resources.System.DisplayMetrics.WidthPixels; } }

        public int Height { get { return Android.Content.Res.Resources.System.DisplayMetrics.HeightPixels; } }

        public void GetMetrics(DisplayMetrics outMetrics)
        {
            outMetrics.SetTo(Android.Content.Res.Resources.System.DisplayMetrics);
        }
    }

    [Flags]
    public enum WindowManagerFlags
    {
        KeepScreenOn = 128,
        Fullscreen = 1024,
    }

    [Flags]
    public enum SoftInput
    {
        StateUnspecified = 0,
        StateHidden = 2,
        StateAlwaysHidden = 3,
        AdjustResize = 16,
        AdjustPan = 32,
    }

    public enum WindowFeatures
    {
        NoTitle = 1,
    }

    public class Window : Java.Lang.Object
    {
        public Window(Context context)
        {
            this.Context = context;
        }

        public Context Context { get; }

        public WindowManagerFlags Flags { get; private set; }

        public SoftInput SoftInputMode { get; private set; }

        public void AddFlags(WindowManagerFlags flags)
        {
            this.Flags |= flags;
        }

        public void ClearFlags(WindowManagerFlags flags)
        {
            this.Flags &= ~flags;
        }

        public void SetFlags(WindowManagerFlags flags, WindowManagerFlags mask)
        {
            this.Flags = (this.Flags & ~mask) | (flags & mask);
        }

        public void SetSoftInputMode(SoftInput mode)
        {
            this.SoftInputMode = mode;
        }

        public bool RequestFeature(WindowFeatures feature)
        {
            return true;
        }
    }
}

namespace Android.OS
{
    /// <summary>A remote object reference; here only a view's window token.</summary>
    public interface IBinder
    {
    }
}

namespace Android.Views.InputMethods
{
    [Flags]
    public enum HideSoftInputFlags
    {
        None = 0,
        ImplicitOnly = 1,
        NotAlways = 2,
    }

    [Flags]
    public enum ShowFlags
    {
        None = 0,
        Implicit = 1,
        Forced = 2,
    }

    /// <summary>The soft keyboard: the device has none to show, it only remembers whether the app asked for it.</summary>
    public sealed class InputMethodManager : Java.Lang.Object
    {
        public static readonly InputMethodManager Instance = new InputMethodManager();

        public bool KeyboardShown { get; private set; }

        public bool HideSoftInputFromWindow(Android.OS.IBinder windowToken, HideSoftInputFlags flags)
        {
            var wasShown = this.KeyboardShown;
            this.KeyboardShown = false;
            return wasShown;
        }

        public bool ShowSoftInput(View view, ShowFlags flags)
        {
            this.KeyboardShown = true;
            return true;
        }

        public void ToggleSoftInput(ShowFlags showFlags, HideSoftInputFlags hideFlags)
        {
            this.KeyboardShown = !this.KeyboardShown;
        }
    }
}
