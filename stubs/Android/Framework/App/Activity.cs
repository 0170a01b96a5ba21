// Stand-in for Android.App.Activity, Application and Service: the device (DeviceHost) creates them and calls their lifecycle.
using System;
using Android.Content;
using Android.OS;
using Android.Views;

namespace Android.App
{
    public class Activity : ContextWrapper
    {
        private enum State { New, Created, Started, Resumed, Paused, Stopped, Destroyed }

        private State state;
        private View contentView;

        public Intent Intent { get; set; }

        public bool IsFinishing { get; private set; }

        public bool IsDestroyed { get { return this.state == State.Destroyed; } }

        public string Title { get; set; }

        /// <summary>The root of the activity's window (what the device dumps).</summary>
        public View ContentView { get { return this.contentView; } }

        private Window window;

        public virtual IWindowManager WindowManager { get { return WindowManagerImpl.Instance; } }

        public virtual Window Window { get { return this.window ?? (this.window = new Window(this)); } }

        public virtual LayoutInflater LayoutInflater { get { return LayoutInflater.From(this); } }

        public virtual View CurrentFocus { get { return null; } }

        public Activity Parent { get { return null; } }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnRestart()
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnPause()
        {
        }

        protected virtual void OnStop()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        protected virtual void OnNewIntent(Intent intent)
        {
        }

        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
        }

        public virtual void OnBackPressed()
        {
            this.Finish();
        }

        public virtual bool OnKeyDown(Keycode keyCode, KeyEvent e)
        {
            if (keyCode == Keycode.Back)
            {
                this.OnBackPressed();
                return true;
            }

            return false;
        }

        public virtual void SetContentView(int layoutResId)
        {
            this.SetContentView(LayoutInflater.From(this).Inflate(layoutResId, null));
        }

        public virtual void SetContentView(View view)
        {
            this.contentView = view;
        }

        public View FindViewById(int id)
        {
            return this.contentView?.FindViewById(id);
        }

        public T FindViewById<T>(int id) where T : View
        {
            return this.contentView?.FindViewById<T>(id);
        }

        public void RunOnUiThread(Action action)
        {
            DeviceHost.RunOnUiThread(action);
        }

        public void RunOnUiThread(Java.Lang.IRunnable action)
        {
            DeviceHost.RunOnUiThread(action.Run);
        }

        public virtual void Finish()
        {
            this.IsFinishing = true;
            DeviceHost.Finish(this);
        }

        public void OverridePendingTransition(int enterAnim, int exitAnim)
        {
        }

        public void StartActivityForResult(Intent intent, int requestCode)
        {
            this.StartActivity(intent);
        }

        public void SetResult(Result resultCode)
        {
        }

        internal void PerformCreate()
        {
            this.OnCreate(null);
            this.state = State.Created;
            this.AfterCreate();
        }

        internal void PerformStart()
        {
            if (this.state == State.Stopped)
            {
                this.OnRestart();
            }

            if (this.state == State.Created || this.state == State.Stopped)
            {
                this.OnStart();
                this.state = State.Started;
                this.AfterStart();
            }
        }

        internal void PerformResume()
        {
            if (this.state == State.Started || this.state == State.Paused)
            {
                this.OnResume();
                this.state = State.Resumed;
                this.AfterResume();
            }
        }

        internal void PerformPause()
        {
            if (this.state == State.Resumed)
            {
                this.BeforePause();
                this.OnPause();
                this.state = State.Paused;
            }
        }

        internal void PerformStop()
        {
            if (this.state == State.Started || this.state == State.Paused)
            {
                this.BeforeStop();
                this.OnStop();
                this.state = State.Stopped;
            }
        }

        internal void PerformDestroy()
        {
            if (this.state != State.Destroyed)
            {
                this.PerformStop();
                this.BeforeDestroy();
                this.OnDestroy();
                this.state = State.Destroyed;
            }
        }

        internal virtual void AfterCreate()
        {
        }

        internal virtual void AfterStart()
        {
        }

        internal virtual void AfterResume()
        {
        }

        internal virtual void BeforePause()
        {
        }

        internal virtual void BeforeStop()
        {
        }

        internal virtual void BeforeDestroy()
        {
        }

        internal void PerformNewIntent(Intent intent)
        {
            this.OnNewIntent(intent);
        }
    }

    public enum Result
    {
        Canceled = 0,
        Ok = -1,
        FirstUser = 1,
    }

    public class Application : ContextWrapper
    {
        public virtual void OnCreate()
        {
        }
    }

    public abstract class Service : ContextWrapper
    {
        public virtual void OnCreate()
        {
        }

        public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            return StartCommandResult.NotSticky;
        }

        public virtual void OnDestroy()
        {
        }

        public void StopSelf()
        {
        }
    }

    public enum StartCommandResult
    {
        NotSticky = 2,
        Sticky = 1,
        RedeliverIntent = 3,
    }

    public enum StartCommandFlags
    {
        None = 0,
        Redelivery = 1,
        Retry = 2,
    }
}
