/*
 * Shows a rate-the-app prompt on Android and opens the store page. InitDialog binds a view already
 * in the activity layout and its three buttons. ShowRateDialog stores the callbacks passed in by
 * the base class and makes that view visible. Each button runs its stored callback and then hides
 * the view. InitDialog must run before ShowRateDialog or GotoMarketAction, because both use fields
 * that only it sets.
 */
using System;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using SydaRa.Talratro.Client.Android;
using SydaRa.Talratro.Client.Core.DataAccess.Interfaces;
using SydaRa.Talratro.Client.Core.Crosscutting.Analytics.Interfaces;

namespace SydaRa.Talratro.Client.Core.ServiceAccess
{
    public class AndroidRateService : BaseRateService
    {
        /// <summary>
        /// Holds the activity last passed to InitDialog; GotoMarketAction also uses it to start the
        /// intent and show the toast.
        /// </summary>
        Context context;
        View rateDialog;
        View rateButton;
        View rateLaterButton;
        View noRateButton;

        Action onRate;
        Action onRateLater;
        Action onNoRate;

        public AndroidRateService(ILocalPreferences preferences, IAnalyticsTracker tracker) : base(preferences, tracker) { }

        public void InitDialog(Client.Android.TalratroActivity activity)
        {
            // A new activity (for example after the old one was closed) is bound to its own views;
            // a second call with the same activity attaches no handlers twice.
            if (context != activity)
            {
                context = activity;

                rateDialog = activity.FindViewById<View>(Resource.Id.rateDialog);

                rateButton = rateDialog.FindViewById(Resource.Id.rateButton);
                // The handler reads onRate when the button is clicked, so it runs whatever
                // ShowRateDialog stored most recently. While onRate is null, a click does nothing
                // and the view stays visible.
                rateButton.Click += (object sender, EventArgs e) =>
                {
                    if (onRate != null)
                    {
                        onRate();
                        rateDialog.Visibility = ViewStates.Gone;
                    }
                };
                rateLaterButton = rateDialog.FindViewById(Resource.Id.rateLaterButton);
                rateLaterButton.Click += (object sender, EventArgs e) =>
                {
                    if (onRateLater != null)
                    {
                        onRateLater();
                        rateDialog.Visibility = ViewStates.Gone;
                    }
                };
                noRateButton = rateDialog.FindViewById(Resource.Id.noRateButton);
                noRateButton.Click += (object sender, EventArgs e) =>
                {
                    if (onNoRate != null)
                    {
                        onNoRate();
                        rateDialog.Visibility = ViewStates.Gone;
                    }
                };
            }
        }

        /// <summary>
        /// Each call replaces all three callbacks. Showing the prompt only changes the visibility
        /// of a view in the layout.
        /// </summary>
        protected override void ShowRateDialog(Action onRate, Action onRateLater, Action onNoRate)
        {
            this.onRate = onRate;
            this.onRateLater = onRateLater;
            this.onNoRate = onNoRate;

            rateDialog.Visibility = ViewStates.Visible;
        }

        protected override void GotoMarketAction()
        {
            try
            {
                // StartActivity throws ActivityNotFoundException when no installed app can handle
                // the market: URI.
                context.StartActivity(new Intent(Intent.ActionView, global::Android.Net.Uri.Parse("market://details?id=com.example.ratedapp")));
            }
            catch (ActivityNotFoundException)
            {
                // Shows a long toast instead of letting the exception propagate.
                Toast.MakeText(context, "Can't open market application", ToastLength.Long).Show();
            }
        }
    }
}
