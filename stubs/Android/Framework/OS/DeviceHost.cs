// Stand-in for the phone itself: the hub the Android stand-in types share (UI thread with its queue, activity stack,
// windows such as dialogs, toasts and notifications, output lines). The device program (stubs/Device) drives it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Android.App;
using Android.Content;

namespace Android.OS
{
    public static class DeviceHost
    {
        private static readonly object Gate = new object();
        private static readonly List<QueueItem> Queue = new List<QueueItem>();
        private static readonly List<string> ToastList = new List<string>();
        private static Thread uiThread;
        private static long sequence;
        private static int backgroundWork;
        private static long lastActivityTicks = DateTime.UtcNow.Ticks;

        public static readonly List<Activity> Activities = new List<Activity>();
        public static readonly List<Dialog> Dialogs = new List<Dialog>();
        public static readonly List<KeyValuePair<int, Notification>> Notifications = new List<KeyValuePair<int, Notification>>();

        public static string PackageName { get; set; } = "app";

        public static string VersionName { get; set; } = "1.0";

        public static System.Reflection.Assembly AppAssembly { get; set; }

        public static Context Application { get; set; } = new Context();

        public static string DataDirectory
        {
            get
            {
                var home = Environment.GetEnvironmentVariable("HOME") ?? Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                // This is one directory under HOME whatever PackageName is, while Android gives
                // each app its own data directory.
                var dir = Path.Combine(home, ".device");
                Directory.CreateDirectory(dir);
                return dir;
            }
        }

        public static bool IsUiThread { get { return Thread.CurrentThread == uiThread; } }

        public static Activity TopActivity
        {
            get { lock (Gate) { return Activities.Count == 0 ? null : Activities[Activities.Count - 1]; } }
        }

        public static void Print(string line)
        {
            lock (Console.Out)
            {
                Console.Out.WriteLine(line);
                Console.Out.Flush();
            }
        }

        public static void Post(Action a, long delayMillis = 0)
        {
            lock (Gate)
            {
                Queue.Add(new QueueItem { Action = a, Due = unchecked(Environment.TickCount + (int)Math.Min(int.MaxValue / 2, Math.Max(0, delayMillis))), Seq = sequence++ });
                Monitor.PulseAll(Gate);
            }
        }

        /// <summary>Runs the action now when on the UI thread, else queues it.</summary>
        public static void RunOnUiThread(Action a)
        {
            if (IsUiThread)
            {
                a();
            }
            else
            {
                Post(a);
            }
        }

        public static void ShowToast(string text)
        {
            Print("toast: " + text);
            lock (ToastList)
            {
                ToastList.Add(text);
            }
        }

        /// <summary>Toasts shown since the last call (the device prints them once, in the next dump).</summary>
        public static List<string> TakeToasts()
        {
            lock (ToastList)
            {
                var list = new List<string>(ToastList);
                ToastList.Clear();
                return list;
            }
        }

        public static void ShowDialog(Dialog d)
        {
            lock (Gate)
            {
                if (!Dialogs.Contains(d))
                {
                    Dialogs.Add(d);
                }
            }
        }

        public static void DismissDialog(Dialog d)
        {
            lock (Gate)
            {
                Dialogs.Remove(d);
            }
        }

        public static void BeginBackground()
        {
            Interlocked.Increment(ref backgroundWork);
        }

        public static void EndBackground()
        {
            Interlocked.Decrement(ref backgroundWork);
            Touch();
        }

        private static void Touch()
        {
            Interlocked.Exchange(ref lastActivityTicks, DateTime.UtcNow.Ticks);
        }

        /// <summary>Starts the UI thread (the main looper). Exceptions of queued work are printed, the loop goes on.</summary>
        public static void StartUiThread()
        {
            uiThread = new Thread(Loop) { Name = "main", IsBackground = true };
            uiThread.Start();
        }

        private static void Loop()
        {
            while (true)
            {
                QueueItem next = null;
                lock (Gate)
                {
                    while (next == null)
                    {
                        var now = Environment.TickCount;
                        QueueItem first = null;
                        foreach (var item in Queue)
                        {
                            if (first == null || item.Due - first.Due < 0 || (item.Due == first.Due && item.Seq < first.Seq))
                            {
                                first = item;
                            }
                        }

                        if (first != null && first.Due - now <= 0)
                        {
                            Queue.Remove(first);
                            next = first;
                        }
                        else
                        {
                            Monitor.Wait(Gate, first == null ? 1000 : Math.Max(1, first.Due - now));
                        }
                    }
                }

                Touch();
                try
                {
                    next.Action();
                }
                catch (Exception ex)
                {
                    // The loop goes on after printing, while on Android an uncaught exception on
                    // the main thread ends the app process.
                    Print("FATAL EXCEPTION (main): " + ex);
                }

                Touch();
            }
        }

        /// <summary>
        /// Waits until the UI queue has nothing due within <paramref name="shortDelay"/> ms, no AsyncTask or pool thread runs and nothing
        /// happened for <paramref name="settle"/> ms (so work on pool threads that posts back is seen), at most maxMillis.
        /// </summary>
        public static void WaitIdle(int shortDelay = 1000, int settle = 250, int maxMillis = 15000)
        {
            var end = Environment.TickCount + maxMillis;
            while (Environment.TickCount - end < 0)
            {
                bool busy;
                lock (Gate)
                {
                    var now = Environment.TickCount;
                    busy = Queue.Any(i => i.Due - now <= shortDelay);
                }

                busy |= Volatile.Read(ref backgroundWork) > 0 || BusyPoolThreads() > 0;
                busy |= (DateTime.UtcNow.Ticks - Interlocked.Read(ref lastActivityTicks)) / TimeSpan.TicksPerMillisecond < settle;
                if (!busy)
                {
                    return;
                }

                Thread.Sleep(20);
            }
        }

        private static int BusyPoolThreads()
        {
            ThreadPool.GetAvailableThreads(out var workers, out var io);
            ThreadPool.GetMaxThreads(out var maxWorkers, out var maxIo);
            return (maxWorkers - workers) + (maxIo - io);
        }

        /// <summary>Runs the action on the UI thread and waits for it (used by the device for each command).</summary>
        public static void Invoke(Action a)
        {
            if (IsUiThread)
            {
                a();
                return;
            }

            using (var done = new ManualResetEventSlim())
            {
                Exception error = null;
                Post(() =>
                {
                    try
                    {
                        a();
                    }
                    catch (Exception ex)
                    {
                        error = ex;
                    }
                    finally
                    {
                        done.Set();
                    }
                });
                done.Wait();
                if (error != null)
                {
                    throw new InvalidOperationException(error.Message, error);
                }
            }
        }

        // ---- activities ----

        public static void StartActivity(Context from, Intent intent)
        {
            var type = intent.ComponentType;
            if (type == null)
            {
                // Nothing is started and no ActivityNotFoundException is thrown, while Android
                // would start another app's activity or throw when none matches.
                Print("intent for another app: " + intent.Describe());
                return;
            }

            Post(() => Launch(from, intent, type));
        }

        private static void Launch(Context from, Intent intent, Type type)
        {
            var mode = ((ActivityAttribute)Attribute.GetCustomAttribute(type, typeof(ActivityAttribute)))?.LaunchMode;
            var top = TopActivity;
            List<Activity> above = null;
            Activity existing;
            lock (Gate)
            {
                existing = Activities.LastOrDefault(a => a.GetType() == type);
                if (existing != null && (mode >= Android.Content.PM.LaunchMode.SingleTask || (mode == Android.Content.PM.LaunchMode.SingleTop && existing == top)))
                {
                    above = Activities.Skip(Activities.IndexOf(existing) + 1).ToList();
                    Activities.RemoveAll(above.Contains);
                    Dialogs.RemoveAll(d => above.Contains(d.Context));
                }
            }

            if (above != null)
            {
                // The existing instance comes to the front and gets the intent; the ones above it are finished.
                Print("new intent for activity: " + type.Name);
                top.PerformPause();
                existing.PerformNewIntent(intent);
                // This also runs when a SingleTop activity was already on top, where Android goes
                // from onNewIntent straight to onResume without onStart.
                existing.PerformStart();
                existing.PerformResume();
                above.Reverse();
                foreach (var finished in above)
                {
                    Print("finish activity: " + finished.GetType().Name);
                    finished.PerformDestroy();
                }

                return;
            }

            var activity = (Activity)Activator.CreateInstance(type);
            activity.Intent = intent;
            Print("start activity: " + type.Name);
            top?.PerformPause();
            lock (Gate)
            {
                Activities.Add(activity);
            }

            activity.PerformCreate();
            activity.PerformStart();
            activity.PerformResume();
            top?.PerformStop();
        }

        internal static void Finish(Activity activity)
        {
            Post(() =>
            {
                bool wasTop;
                Activity below;
                lock (Gate)
                {
                    if (!Activities.Contains(activity))
                    {
                        return;
                    }

                    wasTop = Activities[Activities.Count - 1] == activity;
                    Activities.Remove(activity);
                    below = Activities.Count == 0 ? null : Activities[Activities.Count - 1];
                    Dialogs.RemoveAll(d => d.Context == activity);
                }

                Print("finish activity: " + activity.GetType().Name);
                activity.PerformPause();
                if (wasTop && below != null)
                {
                    below.PerformStart();
                    below.PerformResume();
                }

                activity.PerformStop();
                activity.PerformDestroy();
                if (TopActivity == null)
                {
                    Print("(home screen: no activity left)");
                }
            });
        }

        /// <summary>Back key: cancels the top dialog, else goes to the top activity's OnKeyDown (by default OnBackPressed).</summary>
        public static void Back()
        {
            Dialog dialog;
            lock (Gate)
            {
                dialog = Dialogs.LastOrDefault();
            }

            if (dialog != null)
            {
                dialog.OnBackPressed();
                return;
            }

            TopActivity?.OnKeyDown(Android.Views.Keycode.Back, new Android.Views.KeyEvent(Android.Views.KeyEventActions.Down, Android.Views.Keycode.Back));
        }

        /// <summary>Taps the N-th notification: sends its PendingIntent (an auto-cancel one goes away); false when none.</summary>
        public static bool TapNotification(int index)
        {
            Notification notification;
            lock (Notifications)
            {
                if (index >= Notifications.Count)
                {
                    return false;
                }

                notification = Notifications[index].Value;
                if (notification.Flags.HasFlag(NotificationFlags.AutoCancel))
                {
                    Notifications.RemoveAt(index);
                }
            }

            notification.ContentIntent?.Send();
            return true;
        }

        // ---- services ----

        private static readonly Dictionary<Type, Service> Services = new Dictionary<Type, Service>();

        public static Service GetService(Type type)
        {
            lock (Services)
            {
                if (!Services.TryGetValue(type, out var service))
                {
                    service = (Service)Activator.CreateInstance(type);
                    Services[type] = service;
                    service.OnCreate();
                }

                return service;
            }
        }

        private sealed class QueueItem
        {
            public Action Action;
            public int Due;
            public long Seq;
        }
    }
}
