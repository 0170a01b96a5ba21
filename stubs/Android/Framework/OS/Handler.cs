// Stand-in for Android.OS Handler, Looper, AsyncTask and Build: everything posts to the device's single UI thread.
using System;
using System.Threading;

namespace Android.OS
{
    public class Looper : Java.Lang.Object
    {
        private static readonly Looper Main = new Looper();

        public static Looper MainLooper { get { return Main; } }

        public static Looper MyLooper()
        {
            return DeviceHost.IsUiThread ? Main : null;
        }
    }

    public class Handler : Java.Lang.Object
    {
        public Handler()
        {
        }

        public Handler(Looper looper)
        {
        }

        public bool Post(Action action)
        {
            DeviceHost.Post(action, 0, action);
            return true;
        }

        public bool Post(Java.Lang.IRunnable runnable)
        {
            DeviceHost.Post(runnable.Run, 0, runnable);
            return true;
        }

        public bool PostDelayed(Action action, long delayMillis)
        {
            DeviceHost.Post(action, delayMillis, action);
            return true;
        }

        public bool PostDelayed(Java.Lang.IRunnable runnable, long delayMillis)
        {
            DeviceHost.Post(runnable.Run, delayMillis, runnable);
            return true;
        }

        public void RemoveCallbacks(Action action)
        {
            DeviceHost.RemoveCallbacks(action);
        }

        public void RemoveCallbacks(Java.Lang.IRunnable runnable)
        {
            DeviceHost.RemoveCallbacks(runnable);
        }
    }

    public enum AsyncTaskStatus
    {
        Pending,
        Running,
        Finished,
    }

    /// <summary>RunInBackground runs on a pool thread, OnPreExecute/OnProgressUpdate/OnPostExecute on the UI thread.</summary>
    public abstract class AsyncTask<TParams, TProgress, TResult> : Java.Lang.Object
    {
        private volatile bool cancelled;

        public AsyncTaskStatus Status { get; private set; }

        public bool IsCancelled { get { return this.cancelled; } }

        protected abstract TResult RunInBackground(params TParams[] @params);

        protected virtual void OnPreExecute()
        {
        }

        protected virtual void OnPostExecute(TResult result)
        {
        }

        protected virtual void OnProgressUpdate(params TProgress[] values)
        {
        }

        protected virtual void OnCancelled()
        {
        }

        protected void PublishProgress(params TProgress[] values)
        {
            DeviceHost.Post(() => this.OnProgressUpdate(values));
        }

        public bool Cancel(bool mayInterruptIfRunning)
        {
            this.cancelled = true;
            return this.Status != AsyncTaskStatus.Finished;
        }

        public AsyncTask<TParams, TProgress, TResult> Execute(params TParams[] @params)
        {
            if (this.Status != AsyncTaskStatus.Pending)
            {
                throw new InvalidOperationException("Cannot execute task: the task is already running or has run.");
            }

            this.Status = AsyncTaskStatus.Running;
            DeviceHost.RunOnUiThread(this.OnPreExecute);
            DeviceHost.BeginBackground();
            ThreadPool.QueueUserWorkItem(_ =>
            {
                var result = default(TResult);
                try
                {
                    result = this.RunInBackground(@params);
                }
                catch (Exception ex)
                {
                    DeviceHost.Print("FATAL EXCEPTION (AsyncTask " + this.GetType().Name + "): " + ex);
                }

                DeviceHost.Post(() =>
                {
                    this.Status = AsyncTaskStatus.Finished;
                    if (this.cancelled)
                    {
                        this.OnCancelled();
                    }
                    else
                    {
                        this.OnPostExecute(result);
                    }
                });
                DeviceHost.EndBackground();
            });
            return this;
        }
    }

    public enum BuildVersionCodes
    {
        Base = 1,
        Donut = 4,
        Eclair = 5,
        Froyo = 8,
        Gingerbread = 9,
        Honeycomb = 11,
        HoneycombMr1 = 12,
        HoneycombMr2 = 13,
        IceCreamSandwich = 14,
        IceCreamSandwichMr1 = 15,
        JellyBean = 16,
        JellyBeanMr1 = 17,
        JellyBeanMr2 = 18,
        Kitkat = 19,
        Lollipop = 21,
    }

    public static class Build
    {
        public const string Manufacturer = "device";
        public const string Model = "stand-in";

        public static class VERSION
        {
            public const string Release = "5.0";

            public static BuildVersionCodes SdkInt { get { return BuildVersionCodes.Lollipop; } }
        }
    }
}
