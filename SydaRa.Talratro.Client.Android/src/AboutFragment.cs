/*
 * Shows the about tab: it inflates the layout, sets the feedback button to open an email chooser
 * and the tutorial button to call the host activity, and fills in the version text and a tappable
 * link. The logo is sized once, after a layout pass, by a nested listener that reads the display
 * width and then removes itself. Both services are resolved from the service locator in the
 * constructor, so the shell must have registered them before this fragment is created.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using SydaRa.Talratro.Client.Android.Configuration;
using SydaRa.Talratro.Client.Core;
using SydaRa.Talratro.Client.Core.Crosscutting.Analytics.Interfaces;
using SydaRa.Talratro.Client.Core.Configuration.Interfaces;
using CommonServiceLocator;
using Math = System.Math;
using Android.Text.Method;

namespace SydaRa.Talratro.Client.Android
{
	public class AboutFragment : global::Android.Support.V4.App.Fragment, ITabFragment
	{
		/// <summary>
		/// This field is cast to the concrete configuration type to read BuildType. If the
		/// registered IConfiguration is any other type, the constructor throws
		/// InvalidCastException.
		/// </summary>
		private readonly CoreConfiguration configuration;
		private readonly IAnalyticsTracker tracker;

		public AboutFragment()
		{
			tracker = ServiceLocator.Current.GetInstance<IAnalyticsTracker>();
			configuration = (CoreConfiguration)ServiceLocator.Current.GetInstance<IConfiguration>();
		}

		public void OnAppear()
		{
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			View view = inflater.Inflate(Resource.Layout.TabAbout, container, false);
			var buttonFeedback = view.FindViewById(Resource.Id.AboutFragment_Feedback);
			buttonFeedback.Click += (sender, args) => SendFeedBack();

			var buttonTutorial = view.FindViewById(Resource.Id.AboutFragment_Tutorial);
			// The hosting activity must be a TalratroActivity or this cast throws when the button
			// is clicked.
			buttonTutorial.Click += (sender, args) => ((TalratroActivity)Activity).ShowTutorial(true);

			ImageView imageView = (ImageView)view.FindViewById(Resource.Id.AboutFragment_Logo);

			ViewTreeObserver vto = imageView.ViewTreeObserver;
			// The listener runs on a later layout pass and unregisters itself on its first run, so
			// the logo is resized only once per created view.
			vto.AddOnGlobalLayoutListener(new GlobalLayoutListener(this, imageView));

			PackageInfo packageInfo = Activity.PackageManager.GetPackageInfo(Activity.PackageName, 0);
			string appVersion = packageInfo.VersionName;
			string buildType = configuration.BuildType;
			// Example: a BuildType of "pro" or "Pro" adds no suffix. A BuildType of "beta" adds "
			// (beta)", so the text reads "v." plus the version name plus " (beta)".
			string buildTypeString = buildType.ToUpper() == "PRO" ? string.Empty : string.Format(" ({0})", buildType);

			var buildVersionTextView = (TextView)view.FindViewById(Resource.Id.AboutFragment_BuildVersion);
			buildVersionTextView.Text = ("v." + appVersion + buildTypeString);

			var emailTextView = view.FindViewById<TextView>(Resource.Id.AboutFragment_EMailTextView);
			// Without LinkMovementMethod the anchor below is drawn as a link but does not respond
			// to taps.
			emailTextView.MovementMethod = new LinkMovementMethod();
			// The link target is the company URL resource, and the visible text is the company
			// mail resource.
			var emailLink = Html.FromHtml(string.Format("<a href='{0}'>{1}</a>", Resources.GetString(Resource.String.AboutFragment_CompanyUrl), Resources.GetString(Resource.String.AboutFragment_CompanyMail)));
			emailTextView.TextFormatted = emailLink;

			return view;
		}

		public void OnDisappear()
		{
		}

		public override void OnResume()
		{
			base.OnResume();
			// The screen is tracked on every resume, but only after the shell reports it is
			// initialized and a tracker was resolved.
			if (Shell.IsInitialized && tracker != null)
			{
				tracker.TrackScreen("About");
			}
		}

		/// <summary>
		/// Opens a chooser over apps that handle message/rfc822 sends, prefilled with the feedback
		/// address and subject and an empty body. If no such app exists, the exception goes to the
		/// tracker and a short toast is shown.
		/// </summary>
		public void SendFeedBack()
		{
			var email = new Intent(Intent.ActionSend);
			email.SetType("message/rfc822");
			// ExtraEmail expects an array of addresses, so the single feedback address is wrapped
			// in a one-element array.
			email.PutExtra(Intent.ExtraEmail, new[] { Resources.GetString(Resource.String.AboutFragment_FeedbackMail) });
			email.PutExtra(Intent.ExtraSubject, Resources.GetString(Resource.String.AboutFragment_FeedbackMailSubject));
			email.PutExtra(Intent.ExtraText, string.Empty);
			try
			{
				this.StartActivity(Intent.CreateChooser(email, Resources.GetString(Resource.String.AboutFragment_FeedbackProgramClient)));
			}
			catch (ActivityNotFoundException ex)
			{
				tracker.TrackException(false, ex);
				Toast.MakeText(Activity, "No email client found", ToastLength.Short).Show();
			}
		}

		internal class GlobalLayoutListener : Java.Lang.Object, ViewTreeObserver.IOnGlobalLayoutListener
		{
			private readonly ImageView imageView;
			private readonly AboutFragment parent;

			public GlobalLayoutListener(AboutFragment parent, ImageView imageView)
			{
				this.parent = parent;
				this.imageView = imageView;
			}

			public void OnGlobalLayout()
			{
				DisplayMetrics displayMetrics = new DisplayMetrics();
				parent.Activity.WindowManager.DefaultDisplay.GetMetrics(displayMetrics);

				// Example: 20dp on a display with density 2.0 is 40px, so a 1080px-wide screen
				// gives a newWidth of 1040.
				int margin = (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, 20, displayMetrics);
				int newWidth = displayMetrics.WidthPixels - margin;
				int height = imageView.Drawable.IntrinsicHeight;
				int width = imageView.Drawable.IntrinsicWidth;
				// The height keeps the drawable's aspect ratio. For example, a 500x200 drawable at
				// a newWidth of 1040 gives floor(200*1040/500) = 416. The product height*newWidth
				// is computed in int before it is converted to double.
				int newHeight = (int)Math.Floor(((double)(height * newWidth)) / ((double)width));

				imageView.LayoutParameters = new LinearLayout.LayoutParams(newWidth, newHeight);
				// CenterCrop fills the new bounds, trimming any edge that does not fit after
				// rounding.
				imageView.SetScaleType(ImageView.ScaleType.CenterCrop);

				// Remove globallistener
				// The removal call was renamed in JellyBean, so the older name is used below that
				// level.
				if (Build.VERSION.SdkInt < BuildVersionCodes.JellyBean)
				{
					imageView.ViewTreeObserver.RemoveGlobalOnLayoutListener(this);
				}
				else
				{
					imageView.ViewTreeObserver.RemoveOnGlobalLayoutListener(this);
				}
			}
		}
	}
}
