// Tiny fakes for the in-process tests of the core, and a factory for the core's internal classes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SydaRa.Talratro.Client.Core;
using SydaRa.Talratro.Client.Core.Business.Model;
using SydaRa.Talratro.Client.Core.Configuration.Interfaces;
using SydaRa.Talratro.Client.Core.DataAccess.Interfaces;
using SydaRa.Talratro.Client.Core.OperationManagement.Interfaces;
using SydaRa.Talratro.Client.Core.ServiceAccess.Interfaces;

namespace SydaRa.Talratro.Client.Tests
{
    internal static class Core
    {
        /// <summary>Creates one of the core's internal classes (e.g. "BannerRepository") as its interface.</summary>
        public static T Make<T>(string className, params object[] args)
        {
            // The type is looked up by short name among all types of the assembly that holds
            // Shell. Single throws if no type or more than one type has that name, and args must
            // match one of its constructors, e.g. ("PushNotificationManager", service,
            // preferences).
            return (T)Activator.CreateInstance(typeof(Shell).Assembly.GetTypes().Single(t => t.Name == className), args);
        }

        public static string TempFolder()
        {
            // The "N" format gives 32 hex digits without hyphens, so each call gets its own folder
            // under talratro-tests.
            var folder = Path.Combine(Path.GetTempPath(), "talratro-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// The condition is checked first, so one that is already true returns at once. Otherwise
        /// it is polled every 20 ms, and the assertion fails the test once the deadline passes (20
        /// s by default).
        /// </summary>
        public static void Wait(Func<bool> condition, int seconds = 20)
        {
            var until = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                Xunit.Assert.True(DateTime.Now < until, "condition not met within " + seconds + " s");
                Thread.Sleep(20);
            }
        }
    }

    internal sealed class Config : IConfiguration
    {
        private readonly string url;

        public Config(string folder, string url = "http://127.0.0.1:9/")
        {
            SpecialFolder = folder;
            this.url = url;
        }

        /// <summary>
        /// The url must end with a slash, because both bases are formed by appending "api/" or
        /// "storage/" to it.
        /// </summary>
        public string BaseServiceUrl => url + "api/";
        public string BaseStorageUrl => url + "storage/";
        public string BuildType => "TEST";
        public string CurrentIsoLanguageName => "en";
        public TimeSpan DefaultTimeout => TimeSpan.FromSeconds(20);
        public string SpecialFolder { get; }
    }

    /// <summary>In memory; like the device's preferences, an empty or missing array reads as null.</summary>
    internal sealed class Preferences : ILocalPreferences
    {
        /// <summary>
        /// Values are typed object because the same dictionary holds strings from SetProperty and
        /// arrays from SetArray. A key must be read with the getter matching how it was stored,
        /// since the casts below would fail otherwise.
        /// </summary>
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        /// <summary>
        /// A missing key reads as an empty string, not null.
        /// </summary>
        public string GetProperty(string key) => values.TryGetValue(key, out var v) ? (string)v : string.Empty;
        public void SetProperty(string key, string value) => values[key] = value;
        /// <summary>
        /// The array is copied on store, and GetArray copies again on read, so callers never share
        /// the stored array.
        /// </summary>
        public void SetArray(string key, string[] array) => values[key] = array.ToArray();
        public string[] GetArray(string key) => values.TryGetValue(key, out var v) && ((string[])v).Length > 0 ? ((string[])v).ToArray() : null;
    }

    /// <summary>Answers at once (or holds the answer while Hold is set); the calls named by Failing fail.</summary>
    internal sealed class PushService : IPushNotificationService
    {
        /// <summary>
        /// Each request is recorded in order as "&lt;method&gt; &lt;argument&gt;", which the tests
        /// compare against whole expected sequences.
        /// </summary>
        public readonly List<string> Calls = new List<string>();
        /// <summary>
        /// The choice is made per call text. For example, call =&gt; call == "Unsubscribe B" fails
        /// only that one request.
        /// </summary>
        public Func<string, bool> Failing = call => false;
        public bool Hold;
        /// <summary>
        /// Only the latest held answer is kept. A second call made while Hold is set replaces the
        /// first one's Pending.
        /// </summary>
        public Action Pending;

        public void Register(string channelAddress, Action<RegistrationDto, Exception> callback)
        {
            // On success the registration always carries the identity "identity-1"; on error the
            // callback gets null.
            Answer("Register " + channelAddress, e => callback(e == null ? new RegistrationDto { Identity = "identity-1" } : null, e));
        }

        public void Update(string identity, string channelAddress, Action<RegistrationDto, Exception> callback)
        {
            // Any test that reaches Update fails at once.
            throw new NotSupportedException();
        }

        public void Subscribe(string identity, string flightId, Action<string, Exception> callback)
        {
            Answer("Subscribe " + flightId, e => callback(flightId, e));
        }

        public void Unsubscribe(string identity, string flightId, Action<string, Exception> callback)
        {
            Answer("Unsubscribe " + flightId, e => callback(flightId, e));
        }

        public void GetSubscriptions(string identity, Action<string[], Exception> callback)
        {
            // The list is always empty; only the recorded call and the chosen error matter.
            Answer("GetSubscriptions", e => callback(new string[0], e));
        }

        private void Answer(string call, Action<Exception> answer)
        {
            Calls.Add(call);
            // Failure is decided when the call is made, even if Hold delays the answer until
            // Pending runs.
            var error = Failing(call) ? new InvalidOperationException("fails: " + call) : null;
            if (Hold)
            {
                Pending = () => answer(error);
            }
            else
            {
                answer(error);
            }
        }
    }

    /// <summary>Answers from a pool thread with Results(run number): true, false, or null for never.</summary>
    internal sealed class Operation : IOperation
    {
        private readonly Func<int, bool?> results;

        public Operation(string name, int priority, Func<int, bool?> results, bool nonBlocking = false)
        {
            Name = name;
            Priority = priority;
            NonBlocking = nonBlocking;
            this.results = results;
        }

        public readonly List<DateTime> Runs = new List<DateTime>();
        /// <summary>
        /// Log must be set before Execute runs, since it is the lock object. It can be one list
        /// shared by several operations, which records the order in which they ran.
        /// </summary>
        public List<string> Log;
        public DateTime? LastExecuted { get; set; }
        public string Name { get; }
        public bool NonBlocking { get; }
        public double Period => -1;
        public int Priority { get; }

        public void Execute(Action<bool> executedHandler, CancellationToken cancellationToken)
        {
            lock (Log)
            {
                Log.Add(Name);
                Runs.Add(DateTime.Now);
            }

            // The run number is the count after this run was added, so the first run passes 1 to
            // results.
            var result = results(Runs.Count);
            if (result == true)
            {
                LastExecuted = DateTime.Now;
            }

            if (result != null)
            {
                // The handler runs on a pool thread, never inside Execute. A null result means the
                // handler is never called for that run.
                Task.Run(() => executedHandler(result.Value));
            }
        }
    }
}
