// Stand-in for the phone: `mono Device.exe <path to SydaRa.Talratro.Client.Android.dll>` loads the app, reads package name
// and versionName from AndroidManifest.xml beside it, loads its resources, starts the [Activity(MainLauncher = true)]
// activity and then answers commands read from stdin (one per line; each answer ends with "ok" or "error: ..."):
//   dump                  visible view tree of the top activity, then dialogs, toasts (since the last dump), notifications
//   tap ID [N]            N-th (0-based) visible view with that id name (the tap goes to it or its nearest clickable
//                         ancestor, a list row becomes an item click); a list (AdapterView): item click at position N;
//                         a WebView: its N-th link. Dialog buttons: `tap dialog:positive|negative`;
//                         notifications: `tap notification:N` (sends its PendingIntent).
//   type ID TEXT          focus the view and set its text
//   back                  back key (cancels a dialog, else the activity's OnKeyDown/OnBackPressed)
//   wait MS               let MS milliseconds pass
//   push KEY=VALUE;...    a GCM message to the app's push service
//   quit                  (also end of input)
// While a dialog is shown, taps and typing go to the top dialog (as on a phone). Commands run on the UI thread; the
// answer comes once the UI queue is idle (no posts due within 1 s, no AsyncTask, push service call or pool work running).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace Device
{
    public static class Program
    {
        private const string AndroidNs = "http://schemas.android.com/apk/res/android";

        public static int Main(string[] args)
        {
            if (args.Length < 1 || !File.Exists(args[0]))
            {
                Console.Error.WriteLine("usage: mono Device.exe <path to the app assembly>");
                return 2;
            }

            var appPath = Path.GetFullPath(args[0]);
            var appDir = Path.GetDirectoryName(appPath);
            ReadManifest(Path.Combine(appDir, "AndroidManifest.xml"));

            AppDomain.CurrentDomain.AssemblyResolve += (sender, e) =>
            {
                var name = new AssemblyName(e.Name).Name;
                var loaded = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == name);
                var file = Path.Combine(appDir, name + ".dll");
                return loaded ?? (File.Exists(file) ? Assembly.LoadFrom(file) : null);
            };
            var app = Assembly.LoadFrom(appPath);
            DeviceHost.AppAssembly = app;
            ResourceTable.Load(app, appDir);
            DeviceHost.StartUiThread();

            var launcher = app.GetTypes().FirstOrDefault(t => typeof(Activity).IsAssignableFrom(t)
                && t.GetCustomAttributes(typeof(ActivityAttribute), false).Cast<ActivityAttribute>().Any(a => a.MainLauncher));
            if (launcher == null)
            {
                Console.Error.WriteLine("no activity with [Activity(MainLauncher = true)] in " + appPath);
                return 1;
            }

            DeviceHost.Print("device: package " + DeviceHost.PackageName + " version " + DeviceHost.VersionName + ", data " + DeviceHost.DataDirectory);
            DeviceHost.Invoke(() =>
            {
                var application = CreateApplication(app);
                DeviceHost.Application = application;
                application.OnCreate();
                var intent = new Intent(application, launcher) { Action = Intent.ActionMain };
                application.StartActivity(intent);
            });
            DeviceHost.WaitIdle();
            DeviceHost.Print("ready");

            string line;
            while ((line = Console.In.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0 || line.StartsWith("#", StringComparison.Ordinal))
                {
                    continue;
                }

                if (line == "quit")
                {
                    break;
                }

                try
                {
                    Run(line);
                    DeviceHost.Print("ok");
                }
                catch (Exception ex)
                {
                    var inner = ex.InnerException ?? ex;
                    DeviceHost.Print("error: " + (inner is CommandException ? inner.Message : inner.ToString().Replace("\n", "\\n")));
                }
            }

            DeviceHost.Print("bye");
            return 0;
        }

        private static void ReadManifest(string path)
        {
            if (!File.Exists(path))
            {
                return;
            }

            var doc = new XmlDocument { XmlResolver = null };
            doc.Load(path);
            var manifest = doc.DocumentElement;
            DeviceHost.PackageName = manifest.GetAttribute("package");
            var versionName = manifest.GetAttribute("versionName", AndroidNs);
            if (!string.IsNullOrEmpty(versionName))
            {
                DeviceHost.VersionName = versionName;
            }
        }

        private static Application CreateApplication(Assembly app)
        {
            // The first concrete Application subclass found in the assembly is taken. On Android
            // the class is the one the manifest's application element names; with none named, a
            // plain Application is created.
            var type = app.GetTypes().FirstOrDefault(t => typeof(Application).IsAssignableFrom(t) && !t.IsAbstract);
            return type == null ? new Application() : (Application)Activator.CreateInstance(type);
        }

        private static void Run(string line)
        {
            var space = line.IndexOf(' ');
            var command = space < 0 ? line : line.Substring(0, space);
            var rest = space < 0 ? string.Empty : line.Substring(space + 1).Trim();
            switch (command)
            {
                case "dump":
                    DeviceHost.WaitIdle();
                    DeviceHost.Invoke(Dump);
                    return;
                case "tap":
                    {
                        var parts = rest.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                        if (parts.Length == 0)
                        {
                            throw new CommandException("tap needs an id");
                        }

                        var index = parts.Length > 1 ? ParseIndex(parts[1]) : 0;
                        DeviceHost.Invoke(() => Tap(parts[0], index));
                        break;
                    }

                case "type":
                    {
                        var split = rest.IndexOf(' ');
                        var id = split < 0 ? rest : rest.Substring(0, split);
                        var text = split < 0 ? string.Empty : rest.Substring(split + 1);
                        DeviceHost.Invoke(() => TypeText(id, text));
                        break;
                    }

                case "back":
                    DeviceHost.Invoke(DeviceHost.Back);
                    break;
                case "wait":
                    System.Threading.Thread.Sleep(ParseIndex(rest));
                    break;
                case "push":
                    {
                        var data = new List<KeyValuePair<string, string>>();
                        foreach (var pair in rest.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                        {
                            var eq = pair.IndexOf('=');
                            data.Add(eq < 0
                                ? new KeyValuePair<string, string>(pair.Trim(), string.Empty)
                                : new KeyValuePair<string, string>(pair.Substring(0, eq).Trim(), pair.Substring(eq + 1)));
                        }

                        PushSharp.Client.GcmDevice.Deliver(data);
                        break;
                    }

                default:
                    throw new CommandException("unknown command " + command + " (dump, tap, type, back, wait, push, quit)");
            }

            DeviceHost.WaitIdle();
        }

        private static int ParseIndex(string text)
        {
            if (!int.TryParse(text, out var value) || value < 0)
            {
                throw new CommandException("not a number: " + text);
            }

            return value;
        }

        // ---- dump ----

        private static void Dump()
        {
            var activity = DeviceHost.TopActivity;
            if (activity == null)
            {
                DeviceHost.Print("home screen (no activity)");
            }
            else
            {
                DeviceHost.Print("activity " + activity.GetType().Name);
                DumpTree(activity.ContentView, 1);
            }

            foreach (var dialog in DeviceHost.Dialogs.ToList())
            {
                foreach (var dialogLine in dialog.DumpLines())
                {
                    DeviceHost.Print("dialog " + dialogLine);
                }

                DumpTree(dialog.ContentView, 1);
            }

            foreach (var toast in DeviceHost.TakeToasts())
            {
                DeviceHost.Print("toast \"" + toast + "\"");
            }

            List<KeyValuePair<int, Notification>> notifications;
            lock (DeviceHost.Notifications)
            {
                notifications = DeviceHost.Notifications.ToList();
            }

            for (var i = 0; i < notifications.Count; i++)
            {
                DeviceHost.Print("notification id=notification:" + i + " " + notifications[i].Value);
            }
        }

        private static void DumpTree(View view, int depth)
        {
            if (view == null || view.Visibility != ViewStates.Visible)
            {
                return;
            }

            DeviceHost.Print(new string(' ', depth * 2) + view.DumpLine());
            if (view is ViewGroup group)
            {
                for (var i = 0; i < group.ChildCount; i++)
                {
                    DumpTree(group.GetChildAt(i), depth + 1);
                }
            }
        }

        // ---- finding views ----

        /// <summary>The visible views with that id name, in tree order, in the touchable window (top dialog, else the activity).</summary>
        private static List<View> FindVisible(string idName)
        {
            var found = new List<View>();
            var dialog = DeviceHost.Dialogs.LastOrDefault();
            var root = dialog != null ? dialog.ContentView : DeviceHost.TopActivity?.ContentView;
            Collect(root, idName, found);
            return found;
        }

        private static void Collect(View view, string idName, List<View> found)
        {
            if (view == null || view.Visibility != ViewStates.Visible)
            {
                return;
            }

            if (view.Id != 0 && ResourceTable.NameOf("Id", view.Id) == idName)
            {
                found.Add(view);
            }

            if (view is ViewGroup group)
            {
                for (var i = 0; i < group.ChildCount; i++)
                {
                    Collect(group.GetChildAt(i), idName, found);
                }
            }
        }

        // ---- tap / type ----

        private static void Tap(string id, int index)
        {
            if (id.StartsWith("dialog:", StringComparison.Ordinal))
            {
                var dialog = DeviceHost.Dialogs.LastOrDefault();
                if (dialog == null || !dialog.TapButton(id.Substring("dialog:".Length)))
                {
                    throw new CommandException("no dialog button " + id);
                }

                return;
            }

            if (id.StartsWith("notification:", StringComparison.Ordinal))
            {
                if (!DeviceHost.TapNotification(ParseIndex(id.Substring("notification:".Length))))
                {
                    throw new CommandException("no " + id);
                }

                return;
            }

            var views = FindVisible(id);
            if (views.Count == 0)
            {
                throw new CommandException("no visible view " + id);
            }

            if (views[0] is AdapterView list)
            {
                if (!list.PerformItemClick(index))
                {
                    throw new CommandException("no row " + index + " in " + id);
                }

                return;
            }

            if (views[0] is Android.Webkit.WebView web)
            {
                if (!web.ClickLink(index))
                {
                    throw new CommandException("no link " + index + " in " + id);
                }

                return;
            }

            if (index >= views.Count)
            {
                throw new CommandException("only " + views.Count + " visible views " + id);
            }

            if (!views[index].DeviceTap())
            {
                throw new CommandException("nothing took the tap on " + id);
            }
        }

        private static void TypeText(string id, string text)
        {
            var views = FindVisible(id);
            if (views.Count == 0)
            {
                throw new CommandException("no visible view " + id);
            }

            if (!(views[0] is TextView textView))
            {
                throw new CommandException(id + " is no text view");
            }

            textView.RequestFocus();
            // The new text replaces the old one in one step, firing a single TextChanged. Typing
            // on a phone inserts at the cursor and fires a change for each keystroke.
            textView.Text = text;
        }

        private sealed class CommandException : Exception
        {
            public CommandException(string message)
                : base(message)
            {
            }
        }
    }
}
