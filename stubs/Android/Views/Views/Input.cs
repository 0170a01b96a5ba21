// Stand-in for the input side of Android.Views (MotionEvent, KeyEvent, GestureDetector), the window manager and
// display, and Android.Views.InputMethods.InputMethodManager of Mono.Android.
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

    /// <summary>The device takes no touch input, so no motion event is ever made; the app's handlers only compile.</summary>
    public sealed class MotionEvent : Java.Lang.Object
    {
        private MotionEvent()
        {
        }

        public MotionEventActions Action { get; private set; }
    }

    public enum Keycode
    {
        Back = 4,
    }

    public enum KeyEventActions
    {
        Down = 0,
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

    /// <summary>Gesture listeners of the app; with no touch input on the device no gesture is ever reported.</summary>
    public class GestureDetector : Java.Lang.Object
    {
        public GestureDetector(IOnGestureListener listener)
        {
        }

        public interface IOnGestureListener
        {
        }

        /// <summary>No motion event is ever made on the device, so there is no gesture to detect.</summary>
        public bool OnTouchEvent(MotionEvent e)
        {
            return false;
        }

        /// <summary>The app overrides OnScroll; no gesture ever calls it on the device.</summary>
        public class SimpleOnGestureListener : Java.Lang.Object, IOnGestureListener
        {
            public virtual bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY)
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
    }

    /// <summary>The soft keyboard: the device has none, so there is never one to hide.</summary>
    public sealed class InputMethodManager : Java.Lang.Object
    {
        public static readonly InputMethodManager Instance = new InputMethodManager();

        public bool HideSoftInputFromWindow(Android.OS.IBinder windowToken, HideSoftInputFlags flags)
        {
            return false;
        }
    }
}
