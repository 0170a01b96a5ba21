// Stand-in for the input side of Android.Views (MotionEvent, KeyEvent, GestureDetector), the window manager and
// display, Window, and Android.Views.InputMethods.InputMethodManager of Mono.Android.
using System;
using Android.Content;
using Android.Util;

namespace Android.Views
{
    public enum MotionEventActions
    {
        Down = 0,
        Up = 1,
        Move = 2,
        Cancel = 3,
    }

    public sealed class MotionEvent : Java.Lang.Object
    {
        private MotionEvent(MotionEventActions action, float x, float y)
        {
            this.Action = action;
            this.X = x;
            this.Y = y;
        }

        public MotionEventActions Action { get; }

        public float X { get; }

        public float Y { get; }

        public static MotionEvent Obtain(long downTime, long eventTime, MotionEventActions action, float x, float y, int metaState)
        {
            return new MotionEvent(action, x, y);
        }

        public float GetX()
        {
            return this.X;
        }

        public float GetY()
        {
            return this.Y;
        }
    }

    public enum Keycode
    {
        Back = 4,
        Menu = 82,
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
    }

    /// <summary>Turns touch events into gestures: scrolls while the finger moves, a tap when it did not.</summary>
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

        public interface IOnGestureListener
        {
            bool OnDown(MotionEvent e);

            bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY);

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

            public virtual bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY)
            {
                return false;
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
        public void GetMetrics(DisplayMetrics outMetrics)
        {
            outMetrics.SetTo(Android.Content.Res.Resources.System.DisplayMetrics);
        }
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

    public class Window : Java.Lang.Object
    {
        public Window(Context context)
        {
            this.Context = context;
        }

        public Context Context { get; }

        public SoftInput SoftInputMode { get; private set; }

        public void SetSoftInputMode(SoftInput mode)
        {
            this.SoftInputMode = mode;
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

    /// <summary>The soft keyboard: the device has none to show, it only remembers whether the app asked to hide it.</summary>
    public sealed class InputMethodManager : Java.Lang.Object
    {
        public static readonly InputMethodManager Instance = new InputMethodManager();

        public bool KeyboardShown { get; private set; } = true;

        public bool HideSoftInputFromWindow(Android.OS.IBinder windowToken, HideSoftInputFlags flags)
        {
            var wasShown = this.KeyboardShown;
            this.KeyboardShown = false;
            return wasShown;
        }
    }
}
