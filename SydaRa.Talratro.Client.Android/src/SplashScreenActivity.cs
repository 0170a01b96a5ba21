/*
 * Shows a splash layout while the core starts, then hands over to TalratroActivity. If Shell is
 * not yet initialized, InitCoreTask runs and calls StartMain when it finishes, otherwise StartMain
 * runs at once. A FlightId extra from a tapped push notification is copied onto the main
 * activity's intent.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using SydaRa.Talratro.Client.Core;
using SydaRa.Talratro.Client.Core.PushNotification.Interfaces;
using CommonServiceLocator;

namespace SydaRa.Talratro.Client.Android
{
    /// <summary>
    /// Initial screen. Shows logo while application and core are initializing
    /// </summary>
    [Activity(Label = "@string/app_name", MainLauncher = true, Icon = "@drawable/Icon", ScreenOrientation = ScreenOrientation.Portrait, Theme = "@style/Theme.Splash")]
    public class SplashScreenActivity : Activity
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // Set our view from the "splash" layout resource
            SetContentView(Resource.Layout.SplashScreenLayout);

            if (!Shell.IsInitialized)
            {
                // StartMain posts its work to the UI thread, so it works whether the task's
                // callback or OnCreate calls it.
                var task = new InitCoreTask(ApplicationContext, () => StartMain());
                task.Execute();
            }
            else
            {
                StartMain();
            }
        }

        /// <summary>
        /// Starts main activity and closes splash screen
        /// </summary>
        private void StartMain()
        {
            RunOnUiThread(() => 
            {
                var intent = new Intent(this, typeof(TalratroActivity));
                if (Intent != null && Intent.Extras != null)
                {
                    var flightId = Intent.GetStringExtra("FlightId");
                    // An empty flight id, which comes from a notification without one, is not
                    // forwarded.
                    if (!string.IsNullOrEmpty(flightId))
                    {
                        intent.PutExtra("FlightId", flightId);
                    }
                }

                StartActivity(intent);
                // A zero animation makes the hand-off invisible. Finish removes the splash from
                // the back stack, so Back does not return to it.
                OverridePendingTransition(0, 0);
                Finish();
            } );
        }
    }
}
