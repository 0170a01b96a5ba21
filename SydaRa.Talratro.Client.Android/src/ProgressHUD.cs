/*
 * Builds, shows and returns a dialog from the ProgressHUD layout with an optional message and a
 * spinner. DismissWithStatus later swaps the spinner for a success or error image and closes the
 * dialog after StatusDelay.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace SydaRa.Talratro.Client.Android
{
    /// <summary>
    /// Small progress dialog shown while a request runs; DismissWithStatus shows a success or
    /// failure mark for a moment before it closes.
    /// </summary>
    public class ProgressHUD : Dialog
    {
        /// <summary>
        /// Milliseconds the status image stays on screen before Dismiss runs.
        /// </summary>
        private const int StatusDelay = 1000;

        public ProgressHUD(Context context)
            : base(context)
        {
        }

        public static ProgressHUD showDialog(Context context, string message, bool indeterminate, bool cancelable)
        {
            var dialog = new ProgressHUD(context);
            dialog.SetContentView(Resource.Layout.ProgressHUD);

            var messageView = dialog.FindViewById<TextView>(Resource.Id.hud_message);
            messageView.Text = message;
            // An empty or null message collapses the text view, so the dialog shows only the
            // spinner.
            messageView.Visibility = string.IsNullOrEmpty(message) ? ViewStates.Gone : ViewStates.Visible;
            dialog.FindViewById<ProgressBar>(Resource.Id.hud_spinner).Indeterminate = indeterminate;

            dialog.SetCancelable(cancelable);
            dialog.Show();
            return dialog;
        }

        public void DismissWithStatus(bool success)
        {
            FindViewById(Resource.Id.hud_spinner).Visibility = ViewStates.Gone;
            var status = FindViewById<ImageView>(Resource.Id.hud_status);
            status.SetImageResource(success ? Resource.Drawable.hud_success : Resource.Drawable.hud_error);
            status.Visibility = ViewStates.Visible;

            // The parameterless Handler binds to the calling thread's looper, so this must run on
            // a thread that has one, such as the UI thread.
            new Handler().PostDelayed(Dismiss, StatusDelay);
        }
    }
}
