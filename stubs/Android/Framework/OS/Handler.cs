// Stand-in for Android.OS Handler, AsyncTask and Build: everything posts to the device's single UI thread.
using System;
using System.Threading;

namespace Android.OS
{
    public class Handler : Java.Lang.Object
    {
        public bool PostDelayed(Action action, long delayMillis)
        {
            DeviceHost.Post(action, delayMillis);
            // Always true; Android returns false when the looper is quitting.
            return true;
        }
    }

    /// <summary>RunInBackground runs on a pool thread, OnPreExecute and OnPostExecute on the UI thread.</summary>
    public abstract class AsyncTask<TParams, TProgress, TResult> : Java.Lang.Object
    {
        private bool executed;

        protected abstract TResult RunInBackground(params TParams[] @params);

        protected virtual void OnPreExecute()
        {
        }

        protected virtual void OnPostExecute(TResult result)
        {
        }

        public AsyncTask<TParams, TProgress, TResult> Execute(params TParams[] @params)
        {
            if (this.executed)
            {
                throw new InvalidOperationException("A task runs once; this one was started before.");
            }

            this.executed = true;
            DeviceHost.RunOnUiThread(this.OnPreExecute);
            DeviceHost.BeginBackground();
            ThreadPool.QueueUserWorkItem(_ =>
            {
                try
                {
                    var result = this.RunInBackground(@params);
                    DeviceHost.Post(() => this.OnPostExecute(result));
                }
                catch (Exception ex)
                {
                    // Android crashes the app on such an exception; here it is printed and
                    // OnPostExecute is skipped.
                    DeviceHost.Print("FATAL EXCEPTION (AsyncTask " + this.GetType().Name + "): " + ex);
                }
                finally
                {
                    DeviceHost.EndBackground();
                }
            });
            return this;
        }
    }

    public enum BuildVersionCodes
    {
        Honeycomb = 11,
        JellyBean = 16,
        Lollipop = 21,
    }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>
            /// Fixed; Android reports the running device's level.
            /// </summary>
            public static BuildVersionCodes SdkInt { get { return BuildVersionCodes.Lollipop; } }
        }
    }
}
