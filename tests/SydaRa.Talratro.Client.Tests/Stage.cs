// Runs the stand-ins as child processes for one test: the backend on a free port (the repository's sample data, or a
// copy of it that the test may change) and the device on a copy of the built app whose Assets/Application.config
// points at that port, with its own HOME. Device commands go to its stdin; each answer is its output up to the
// "ok" line (an "error: ..." answer fails the test).
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json.Linq;
using Xunit;

namespace SydaRa.Talratro.Client.Tests
{
    internal sealed class Stage : IDisposable
    {
        public static readonly string Root = FindRoot();

        private static readonly string Build = Path.GetFileName(Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\')));

        private readonly StringBuilder backendLog = new StringBuilder();
        private readonly StringBuilder deviceLog = new StringBuilder();
        private BlockingCollection<string> deviceLines;
        private Process backend;
        private Process device;

        public Stage(bool copyData = false)
        {
            Dir = Path.Combine(Path.GetTempPath(), "talratro-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Home);
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Data = Path.Combine(Root, "stubs", "Backend", "data");
            if (copyData)
            {
                Data = CopyTree(Data, Path.Combine(Dir, "data"));
            }
        }

        public string Dir { get; }

        public string Home => Path.Combine(Dir, "home");

        public string Data { get; }

        public string StateFile => Path.Combine(Dir, "backend-state.json");

        public int Port { get; }

        public string Url => "http://127.0.0.1:" + Port + "/";

        public string BackendLog
        {
            get { lock (backendLog) { return backendLog.ToString(); } }
        }

        public string DeviceLog
        {
            get { lock (deviceLog) { return deviceLog.ToString(); } }
        }

        public void StartBackend()
        {
            var exe = Path.Combine(Root, "stubs", "Backend", "bin", Build, "net48", "Talratro.Backend.exe");
            backend = Launch(exe, Port + " \"" + Data + "\" \"" + StateFile + "\"", line => { lock (backendLog) { backendLog.AppendLine(line); } });
            var until = DateTime.Now.AddSeconds(20);
            while (!BackendLog.Contains("Talratro backend on"))
            {
                Assert.True(DateTime.Now < until && !backend.HasExited, "backend did not start: " + BackendLog);
                Thread.Sleep(50);
            }
        }

        public void StopBackend()
        {
            Kill(backend);
            backend = null;
        }

        /// <summary>Starts the device (again, on the same HOME) and waits for the main screen.</summary>
        public void StartDevice()
        {
            var app = Path.Combine(Dir, "app");
            if (!Directory.Exists(app))
            {
                CopyTree(Path.Combine(Root, "SydaRa.Talratro.Client.Android", "bin", Build, "net48"), app);
                var config = Path.Combine(app, "Assets", "Application.config");
                File.WriteAllText(config, File.ReadAllText(config).Replace("127.0.0.1:5080/", "127.0.0.1:" + Port + "/"));
            }

            var lines = deviceLines = new BlockingCollection<string>();
            var exe = Path.Combine(Root, "stubs", "Device", "bin", Build, "net48", "Device.exe");
            device = Launch(exe, "\"" + Path.Combine(app, "SydaRa.Talratro.Client.Android.dll") + "\"", line =>
            {
                lock (deviceLog) { deviceLog.AppendLine(line); }
                lines.Add(line);
            });
            Read(line => line == "ready");
            Until("activity TalratroActivity");
        }

        /// <summary>Sends one command and returns the device's answer.</summary>
        public string Do(string command)
        {
            device.StandardInput.WriteLine(command);
            device.StandardInput.Flush();
            return Read(line => line == "ok");
        }

        /// <summary>Taps the visible view with that id and text (e.g. flight_no "PS 101"), or the target view of the same row.</summary>
        public string Tap(string id, string text, string target = null)
        {
            var index = Array.IndexOf(Texts(Do("dump"), id), text);
            Assert.True(index >= 0, id + " \"" + text + "\" not shown");
            return Do("tap " + (target ?? id) + " " + index);
        }

        /// <summary>Dumps the screen until the condition holds (polling), and returns that dump.</summary>
        public string Until(Func<string, bool> condition, int seconds = 30)
        {
            var until = DateTime.Now.AddSeconds(seconds);
            string dump;
            while (!condition(dump = Do("dump")))
            {
                Assert.True(DateTime.Now < until, "condition not met within " + seconds + " s; last dump:\n" + dump);
                Thread.Sleep(300);
            }

            return dump;
        }

        public string Until(string text, int seconds = 30)
        {
            return Until(dump => dump.Contains(text), seconds);
        }

        public void QuitDevice()
        {
            device.StandardInput.WriteLine("quit");
            device.StandardInput.Flush();
            if (!device.WaitForExit(15000))
            {
                Kill(device);
            }

            device = null;
        }

        /// <summary>GET on the backend's REST API, e.g. "flight?language=en".</summary>
        public JToken Api(string path)
        {
            using (var client = new WebClient())
            {
                return JToken.Parse(client.DownloadString(Url + "api/" + path));
            }
        }

        /// <summary>The board id of a flight by its number, e.g. "PS 101" -> "PS101-20261213".</summary>
        public string FlightId(string flightNo)
        {
            return (string)Api("flight?language=en")["flights"].First(f => (string)f["flightNo"] == flightNo)["id"];
        }

        /// <summary>The texts of the views with that id in a dump, in screen order.</summary>
        public static string[] Texts(string dump, string id)
        {
            return Regex.Matches(dump, "id=" + id + " text=\"([^\"]*)\"").Cast<Match>().Select(m => m.Groups[1].Value).ToArray();
        }

        /// <summary>The part of a dump from the view with that id and text up to the next view with that id.</summary>
        public static string Row(string dump, string id, string text)
        {
            var start = dump.IndexOf("id=" + id + " text=\"" + text + "\"", StringComparison.Ordinal);
            Assert.True(start >= 0, id + " \"" + text + "\" not shown:\n" + dump);
            var end = dump.IndexOf("id=" + id + " text=", start + 1, StringComparison.Ordinal);
            return end < 0 ? dump.Substring(start) : dump.Substring(start, end - start);
        }

        public void Dispose()
        {
            Kill(device);
            Kill(backend);
            try
            {
                Directory.Delete(Dir, true);
            }
            catch (IOException)
            {
            }
        }

        private string Read(Func<string, bool> last)
        {
            var answer = new StringBuilder();
            while (true)
            {
                Assert.True(deviceLines.TryTake(out var line, 60000), "device gave no answer; so far:\n" + answer);
                if (line.StartsWith("error:", StringComparison.Ordinal))
                {
                    Assert.Fail("device: " + line + "\n" + answer);
                }

                if (last(line))
                {
                    return answer.ToString();
                }

                answer.AppendLine(line);
            }
        }

        private Process Launch(string exe, string arguments, Action<string> output)
        {
            var info = new ProcessStartInfo("mono", "--debug \"" + exe + "\" " + arguments)
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                WorkingDirectory = Dir
            };
            info.EnvironmentVariables["HOME"] = Home;
            var process = Process.Start(info);
            foreach (var stream in new[] { process.StandardOutput, process.StandardError })
            {
                // Own threads, not the pool's: blocking reads on pool threads starve the core's tasks in the test process.
                var prefix = stream == process.StandardError ? "stderr: " : string.Empty;
                new Thread(() =>
                {
                    string line;
                    while ((line = stream.ReadLine()) != null)
                    {
                        output(prefix + line);
                    }
                }) { IsBackground = true }.Start();
            }

            return process;
        }

        private static void Kill(Process process)
        {
            try
            {
                if (process != null && !process.HasExited)
                {
                    process.Kill();
                    process.WaitForExit(5000);
                }
            }
            catch (InvalidOperationException)
            {
            }
        }

        private static string CopyTree(string from, string to)
        {
            foreach (var dir in Directory.GetDirectories(from, "*", SearchOption.AllDirectories).Prepend(from))
            {
                Directory.CreateDirectory(dir.Replace(from, to));
            }

            foreach (var file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
            {
                File.Copy(file, file.Replace(from, to));
            }

            return to;
        }

        private static string FindRoot()
        {
            var dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "Talratro.slnx")))
            {
                dir = Path.GetDirectoryName(dir.TrimEnd('/', '\\'));
            }

            return dir;
        }
    }
}
