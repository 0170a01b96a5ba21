// Stand-in for Google Play Services Analytics (Android.Gms.Analytics): each hit a tracker sends is printed as one
// device line "analytics: <type> key=value ...".
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;

namespace Android.Gms.Analytics
{
    public class GoogleAnalytics : Java.Lang.Object
    {
        private static GoogleAnalytics instance;

        public static GoogleAnalytics GetInstance(Context context)
        {
            return instance ?? (instance = new GoogleAnalytics());
        }

        /// <summary>Hits are printed at once, so there is nothing to dispatch later.</summary>
        public void SetLocalDispatchPeriod(int seconds)
        {
        }

        public Tracker NewTracker(string trackingId)
        {
            DeviceHost.Print("analytics: tracker " + trackingId);
            return new Tracker(trackingId);
        }
    }

    public class Tracker : Java.Lang.Object
    {
        private readonly string trackingId;
        private string screenName;

        internal Tracker(string trackingId)
        {
            this.trackingId = trackingId;
        }

        /// <summary>
        /// This does nothing, so no exception hit is ever sent for an uncaught exception, unlike
        /// the library, which reports such crashes when this is enabled.
        /// </summary>
        public void EnableExceptionReporting(bool enable)
        {
        }

        public void EnableAdvertisingIdCollection(bool enable)
        {
        }

        /// <summary>
        /// This does nothing, so activities send no screen views by themselves, while the library
        /// sends one on each activity start when this is enabled.
        /// </summary>
        public void EnableAutoActivityTracking(bool enable)
        {
        }

        public void SetScreenName(string name)
        {
            this.screenName = name;
        }

        public void Send(IDictionary<string, string> hit)
        {
            var fields = new List<string>();
            if (this.screenName != null)
            {
                fields.Add("screen=\"" + this.screenName + "\"");
            }

            fields.AddRange(hit.Where(p => p.Key != "type").Select(p => p.Key + "=\"" + (p.Value ?? string.Empty).Replace("\r", string.Empty).Replace("\n", "\\n") + "\""));
            DeviceHost.Print("analytics: " + (hit.TryGetValue("type", out var type) ? type : "hit") + " " + string.Join(" ", fields));
        }
    }
}

namespace Android.Gms.Analytics.HitBuilders
{
    public abstract class HitBuilder<T> : Java.Lang.Object where T : HitBuilder<T>
    {
        protected readonly Dictionary<string, string> Fields = new Dictionary<string, string>();

        protected HitBuilder(string type)
        {
            this.Fields["type"] = type;
        }

        public T Set(string name, string value)
        {
            this.Fields[name] = value;
            return (T)this;
        }

        public IDictionary<string, string> Build()
        {
            return new Dictionary<string, string>(this.Fields);
        }
    }

    public class ScreenViewBuilder : HitBuilder<ScreenViewBuilder>
    {
        public ScreenViewBuilder()
            : base("screenview")
        {
        }
    }

    public class EventBuilder : HitBuilder<EventBuilder>
    {
        public EventBuilder()
            : base("event")
        {
        }

        public EventBuilder SetCategory(string category) { return this.Set("category", category); }

        public EventBuilder SetAction(string action) { return this.Set("action", action); }

        public EventBuilder SetLabel(string label) { return this.Set("label", label); }
    }

    public class ExceptionBuilder : HitBuilder<ExceptionBuilder>
    {
        public ExceptionBuilder()
            : base("exception")
        {
        }

        public ExceptionBuilder SetDescription(string description) { return this.Set("description", description); }

        public ExceptionBuilder SetFatal(bool fatal) { return this.Set("fatal", fatal ? "true" : "false"); }
    }
}
