/*
 * Sends the app's analytics calls to Google Analytics for Android. The constructor gets the shared
 * GoogleAnalytics instance, creates one Tracker from the track id string resource and turns on
 * exception, advertising id and automatic activity reporting. Each Track method then sends one hit
 * through that tracker, writes an Info line tagged "TALRATRO" to the Android log and returns true.
 * Every Track method uses the tracker field, so the constructor must have run first.
 */
using SydaRa.Talratro.Client.Core.Crosscutting.Analytics.Interfaces;
using Android.Util;
using Android.Content;
using Android.Gms.Analytics;
using Android.Gms.Analytics.HitBuilders;
using System;

namespace SydaRa.Talratro.Client.Android.Analytics
{
    public class GoogleAnalyticsTracker : IAnalyticsTracker
	{
        private GoogleAnalytics analytics;
        private Tracker tracker;

        public GoogleAnalyticsTracker(Context contex)
		{
            analytics = GoogleAnalytics.GetInstance(contex);
            // Google Analytics reads the local dispatch period in seconds, so queued hits are sent
            // every 30 minutes.
            analytics.SetLocalDispatchPeriod(1800);
            tracker = analytics.NewTracker(contex.Resources.GetString(Resource.String.shared_track_id));
            tracker.EnableExceptionReporting(true);
            tracker.EnableAdvertisingIdCollection(true);
            tracker.EnableAutoActivityTracking(true);
            Log.Info("TALRATRO", "Analytics: Init Tracker");
		}

        public void StartSession()
        {
        }

        public bool TrackEvent(string category, string action, string label, int value)
        {
		    // A null category, action or label becomes "?", so the builder always receives a
		    // string.
		    category = category ?? "?";
            action = action ?? "?";
            label = label ?? "?";
            tracker.Send(new EventBuilder()
                .SetCategory(category)
                .SetAction(action)
                .SetLabel(label)
                .Build());
            
		    Log.Info("TALRATRO", "Analytics: Track Event");
		    return true;
		}

		public bool TrackException(bool isFatal, string message)
        {
		    tracker.Send(new ExceptionBuilder()
		        .SetDescription(message)
                .SetFatal(isFatal).Build());

		    Log.Info("TALRATRO", "Analytics Error: " + message + "; Is Fatal: " + isFatal);
		    return true;
		}

        public bool TrackException(bool isFatal, Exception exception)
        {
            // ToString puts the exception type, message and stack trace into the description.
            tracker.Send(new ExceptionBuilder()
                .SetDescription(exception.ToString())
                .SetFatal(isFatal).Build());

            Log.Info("TALRATRO", "Analytics Error: " + exception + "; Is Fatal: " + isFatal);
            return true;
        }

        public bool TrackScreen(string name)
        {
            name = name ?? "?";
            // The screen name is set on the tracker itself, so it also applies to later hits until
            // the next TrackScreen call.
            tracker.SetScreenName(name);
            tracker.Send(new ScreenViewBuilder().Build());

            Log.Info("TALRATRO", "Analytics: Send View");
            return true;
        }
    }
}
