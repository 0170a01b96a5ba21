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

        /// <summary>The root of the activity's window (what the device dumps).</summary>
        public View ContentView { get { return this.contentView; } }

        public virtual IWindowManager WindowManager { get { return WindowManagerImpl.Instance; } }

        public virtual LayoutInflater LayoutInflater { get { return LayoutInflater.From(this); } }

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

        public virtual void OnBackPressed()
        {
            this.Finish();
        }

        /// <summary>
        /// Back is handled on key down here, calling OnBackPressed at once and returning true.
        /// Android's Activity only starts tracking on key down and calls onBackPressed from
        /// onKeyUp.
        /// </summary>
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

        public virtual void Finish()
        {
            this.IsFinishing = true;
            DeviceHost.Finish(this);
        }

        /// <summary>
        /// Does nothing and ignores both animation ids, where Android applies them to the next
        /// transition.
        /// </summary>
        public void OverridePendingTransition(int enterAnim, int exitAnim)
        {
        }

        internal void PerformCreate()
        {
            // Always passes a null bundle, so no saved state ever reaches OnCreate, unlike
            // Android, which passes the saved state when it recreates an activity.
            this.OnCreate(null);
            this.state = State.Created;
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
    }
}
