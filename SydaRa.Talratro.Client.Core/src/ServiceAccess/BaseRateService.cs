/*
 * Counts calls to RateApplicationIfNeed in preferences and, at a threshold, resets the count and
 * hands three callbacks to the subclass's ShowRateDialog. Each callback stores the answer's state
 * and tracks an analytics event, and only the rate callback also calls GotoMarketAction. All state
 * lives in preferences as strings, so it outlasts the instance.
 */
using System;
using System.Globalization;
using SydaRa.Talratro.Client.Core.Crosscutting.Analytics.Interfaces;
using SydaRa.Talratro.Client.Core.DataAccess.Interfaces;
using SydaRa.Talratro.Client.Core.ServiceAccess.Interfaces;

namespace SydaRa.Talratro.Client.Core.ServiceAccess
{
    /// <summary>
    /// Asks for a rating after a few successful favourite changes, counted in preferences. Rate
    /// opens the market and never asks again, later asks again after more changes, never stops
    /// asking. Each answer is tracked.
    /// </summary>
    public abstract class BaseRateService : IRateService
    {
        private const string CountKey = "RateServiceCount";
        private const string StateKey = "RateServiceState";
        private const string StateLater = "Later";
        private const string StateDone = "Done";
        private const int FirstAskAfter = 3;
        /// <summary>
        /// Worked case: with no state, calls one and two store 1 and 2, and the third reaches 3 and
        /// shows the dialog; after Later, the tenth call does.
        /// </summary>
        private const int LaterAskAfter = 10;

        private readonly ILocalPreferences preferences;
        private readonly IAnalyticsTracker tracker;

        protected BaseRateService(ILocalPreferences preferences, IAnalyticsTracker tracker)
        {
            this.preferences = preferences;
            this.tracker = tracker;
        }

        public void RateApplicationIfNeed()
        {
            var state = this.preferences.GetProperty(StateKey);
            // Done is written by both rate and never, which end all asking.
            if (state == StateDone)
            {
                return;
            }

            int count;
            // A missing or non-numeric value leaves count at 0.
            int.TryParse(this.preferences.GetProperty(CountKey), out count);
            count++;
            if (count < (state == StateLater ? LaterAskAfter : FirstAskAfter))
            {
                this.preferences.SetProperty(CountKey, count.ToString(CultureInfo.InvariantCulture));
                return;
            }

            // Reset before the dialog, so if no callback runs the state is unchanged and counting
            // restarts toward the same threshold.
            this.preferences.SetProperty(CountKey, "0");
            this.ShowRateDialog(
                () =>
                    {
                        this.Answer(StateDone, "rate");
                        this.GotoMarketAction();
                    },
                () => this.Answer(StateLater, "later"),
                () => this.Answer(StateDone, "never"));
        }

        protected abstract void ShowRateDialog(Action onRate, Action onRateLater, Action onNoRate);

        protected abstract void GotoMarketAction();

        private void Answer(string state, string answer)
        {
            this.preferences.SetProperty(StateKey, state);
            this.tracker.TrackEvent("Rate application", "Rate application " + answer, BuildTypeProvider.Current);
        }
    }
}
