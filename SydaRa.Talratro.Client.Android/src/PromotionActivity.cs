/*
 * Shows a local HTML promotion page in a WebView, starting from the file path in the promotionUrl
 * extra. Each time a page finishes loading, the web client records the local file now shown. After
 * a short delay, that file's HTML is read for a title, an image, a phone number and a mail
 * address, and only the header views and buttons with values are shown. Links are routed by
 * scheme: http goes to an external viewer, tel to a call dialog, mailto to an email chooser, and
 * anything else loads in place. Page displays, external links, calls and mails are reported to the
 * tracker with the promotion title as category.
 */
using System;
using System.Xml;
using System.Threading.Tasks;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Java.Lang;
using Exception = System.Exception;
using Android.Widget;
using Android.Content;
using Android.Util;
using Android.Webkit;
using CommonServiceLocator;
using SydaRa.Talratro.Client.Core.Crosscutting.Analytics.Interfaces;
using Java.IO;
using Android.Net;
using HtmlAgilityPack;
using System.Linq;

namespace SydaRa.Talratro.Client.Android
{
	[Activity(Label = "PromotionActivity", ScreenOrientation = ScreenOrientation.Portrait, Theme = "@style/Theme.Splash")]
	public class PromotionActivity : Activity
	{
		private SynchronousJavascriptInterface jsInterface;
		private string promotionUrl;
		private string promotionTitle;
		private string currentPhone;
		private string currentMail;
		/// <summary>
		/// Holds the name of the page now shown. The web client updates it when a local page
		/// finishes loading, and it appears in the analytics labels.
		/// </summary>
		private string currentFileName;
		private IAnalyticsTracker tracker;
		/// <summary>
		/// Holds the page file now shown. Its HTML is read again for the header values, and its
		/// folder is used to resolve the header image.
		/// </summary>
		private File file;

		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);
			SetContentView(Resource.Layout.TabPromotion);

			tracker = ServiceLocator.Current.GetInstance<IAnalyticsTracker>();

			// Without a promotionUrl extra, no page is loaded and none of the buttons get
			// handlers.
			if (Intent.Extras != null && Intent.Extras.GetString("promotionUrl") != null)
			{
				promotionUrl = Intent.Extras.GetString("promotionUrl");
				promotionTitle = Intent.Extras.GetString("promotionTitle");
				tracker.TrackScreen(promotionTitle);
				var webView = (WebView)FindViewById(Resource.Id.PromotionFragment_WebView);

				// promotionUrl is used as a file system path, not a URL. It is turned into a file
				// URI before loading.
				file = new File(promotionUrl);
				currentFileName = file.Name;

				var back = FindViewById(Resource.Id.PromotionFragment_BackButton);
				// Back steps through the WebView history first and finishes the activity only when
				// there is no history left. OnKeyDown does the same for the hardware back key.
				back.Click += (sender, e) =>
				{
					if (webView.CanGoBack())
					{
						webView.GoBack();
					}
					else
					{
						this.Finish();
					}
				};

				var mail = FindViewById(Resource.Id.PromotionFragment_MailButton);
				mail.Click += (sender, e) => SendEmail(currentMail, true);

				var phone = FindViewById(Resource.Id.PromotionFragment_PhoneButton);
				phone.Click += (sender, e) => Call(currentPhone, true);

				WebSettings webSettings = webView.Settings;
				webSettings.JavaScriptEnabled = true;
				webSettings.LoadWithOverviewMode = true;
				webSettings.UseWideViewPort = true;
				webView.ScrollBarStyle = ScrollbarStyles.OutsideOverlay;
				jsInterface = new SynchronousJavascriptInterface();

				// The header stays hidden, with no phone or mail value, until the first page
				// finishes and SetNavigationTitle reads its HTML.
				hideNavigationItems();

				webView.Settings.JavaScriptEnabled = true;
				webView.AddJavascriptInterface(jsInterface, jsInterface.getInterfaceName());
				webView.SetWebViewClient(new MyWebClient(this));

				// File access lets the WebView open the local file URI. The two false settings
				// keep scripts on file pages from reading other file URLs or content from other
				// origins.
				webView.Settings.AllowFileAccess = true;
				webView.Settings.AllowFileAccessFromFileURLs = false;
				webView.Settings.AllowUniversalAccessFromFileURLs = false;

				var fileUri = global::Android.Net.Uri.FromFile(file).ToString();

				webView.LoadUrl(fileUri);
			}
		}

		/// <summary>
		/// Clearing currentPhone and currentMail keeps values from a previous page from being
		/// reused by the header buttons.
		/// </summary>
		public void hideNavigationItems()
		{
			FindViewById(Resource.Id.PromotionFragment_HeaderImage).Visibility = ViewStates.Gone;
			FindViewById(Resource.Id.PromotionFragment_Header).Visibility = ViewStates.Gone;
			FindViewById(Resource.Id.PromotionFragment_MailButton).Visibility = ViewStates.Gone;
			FindViewById(Resource.Id.PromotionFragment_PhoneButton).Visibility = ViewStates.Gone;

			currentPhone = null;
			currentMail = null;
		}

		public override bool OnKeyDown(Keycode keyCode, KeyEvent @event)
		{
			if (keyCode == Keycode.Back)
			{
				var webView = (WebView)FindViewById(Resource.Id.PromotionFragment_WebView);

				if (webView.CanGoBack())
				{
					webView.GoBack();
				}
				else
				{
					this.Finish();
				}

				// Returning true consumes the back key, so the base class does not also finish the
				// activity.
				return true;
			}

			return base.OnKeyDown(keyCode, @event);
		}

		/// <summary>
		/// Resets the header, then shows each part whose value was found in the current file's
		/// HTML. The header text is set even when the title is null. A missing or unreadable image
		/// path is swallowed, which leaves the image view as it was.
		/// </summary>
		public void SetNavigationTitle()
		{
			hideNavigationItems();

			string title, imageUrl, phone, email;

			GetValuesFromHTML(file.AbsolutePath, out title, out imageUrl, out phone, out email);

			if (!string.IsNullOrEmpty(title))
			{
				FindViewById(Resource.Id.PromotionFragment_Header).Visibility = ViewStates.Visible;
			}

			if (!string.IsNullOrEmpty(imageUrl))
			{
				FindViewById(Resource.Id.PromotionFragment_HeaderImage).Visibility = ViewStates.Visible;
			}

			if (!string.IsNullOrEmpty(phone))
			{
				FindViewById(Resource.Id.PromotionFragment_PhoneButton).Visibility = ViewStates.Visible;
				currentPhone = phone;
			}

			if (!string.IsNullOrEmpty(email))
			{
				FindViewById(Resource.Id.PromotionFragment_MailButton).Visibility = ViewStates.Visible;
				currentMail = email;
			}

			var headerView = FindViewById<TextView>(Resource.Id.PromotionFragment_Header);
			headerView.Text = title;

			var headerImage = FindViewById<ImageView>(Resource.Id.PromotionFragment_HeaderImage);

			try
			{
				// The image path is resolved against the folder of the page now showing.
				File imagePath = new File(file.ParentFile, imageUrl);

				headerImage.SetImageURI(global::Android.Net.Uri.FromFile(imagePath));
			}
			catch (System.Exception)
			{
			}

			// One page-display event is sent per run, which means once for each finished page
			// load.
			tracker.TrackEvent(promotionTitle, promotionTitle + " page display", currentFileName);
		}

		/// <summary>
		/// Takes the title from the first title node. It then reads the value of the second
		/// attribute of the second, third and fourth meta elements, in that order, as image, phone
		/// and email. If an element or attribute is missing, ElementAt throws and the empty catch
		/// stops reading. Values already read are kept, and later ones stay null.
		/// </summary>
		public void GetValuesFromHTML(string filePath, out string title, out string imageUrl, out string phone, out string email)
		{
			title = null;
			imageUrl = null;
			phone = null;
			email = null;
			
			var doc = new HtmlAgilityPack.HtmlDocument();
			doc.LoadHtml(System.IO.File.ReadAllText(filePath));
			var node = doc.DocumentNode.ChildNodes.FindFirst("title");

			if (node != null)
			{
				title = node.InnerText;
			}

			var metas = doc.DocumentNode.Descendants("meta");

			try
			{
				imageUrl = metas.ElementAt(1).Attributes.ElementAt(1).Value;
				phone = metas.ElementAt(2).Attributes.ElementAt(1).Value;
				email = metas.ElementAt(3).Attributes.ElementAt(1).Value;
			}
			catch { }
		}

		internal class MyWebClient
			: WebViewClient
		{
			private PromotionActivity parent;

			public MyWebClient(PromotionActivity parent)
			{
				this.parent = parent;
			}

			public override void OnPageFinished(WebView view, string url)
			{
				base.OnPageFinished(view, url);

				// Links to other local pages update the file whose header values and name (in the
				// analytics labels) are shown.
				if (url.StartsWith("file"))
				{
					// Uri.Path drops the scheme, so the remaining path can back a File.
					File file = new File(global::Android.Net.Uri.Parse(url).Path);

					parent.currentFileName = file.Name;
					parent.file = file;
				}

				// The header refresh runs 100 ms after the load finishes. new Handler() binds to
				// the current looper, which is the UI thread here because OnPageFinished is called
				// there, so SetNavigationTitle may touch views.
				new Handler().PostDelayed(() =>
				{
					parent.SetNavigationTitle();
				}, 100);
			}

			public override bool ShouldOverrideUrlLoading(WebView view, string url)
			{
				// Only the http: prefix opens an outside app. https: and other schemes fall
				// through to false and load inside the WebView.
				if (url != null && url.StartsWith("http:"))
				{
					view.Context.StartActivity(new Intent(Intent.ActionView, global::Android.Net.Uri.Parse(url)));

					parent.tracker.TrackEvent(parent.promotionTitle, parent.promotionTitle + " external link click", parent.currentFileName);
					return true;
				}
				if (url != null && url.StartsWith("tel:"))
				{
					// The scheme is cut off before the value reaches Call, and Call adds a leading
					// plus if the rest lacks one.
					parent.Call(url.Substring("tel:".Length), false);
					return true;
				}
				if (url != null && url.StartsWith("mailto:"))
				{
					parent.SendEmail(url.Substring("mailto:".Length), false);
					return true;
				}

				return false;

			}
		}

		/// <summary>
		/// Moves to the content node and consumes a start element named localname. It throws when
		/// the node is not an element or the local name differs; only the local name is compared.
		/// </summary>
		public async Task ReadStartElementAsync(XmlReader reader, string localname)
		{
			XmlNodeType nt = await reader.MoveToContentAsync();

			if (nt != XmlNodeType.Element)
			{
				throw new InvalidOperationException(reader.NodeType + " is an invalid XmlNodeType");
			}
			if (reader.LocalName == localname)
			{
				await reader.ReadAsync();
			}
			else
			{
				throw new InvalidOperationException("localName or namespace doesn’t match");
			}
		}

		public void SendEmail(string email, bool isHeader)
		{
			string message = email + " from  "  + (isHeader ? "page header " : "page ") + currentFileName;

			var emailintent = new Intent(Intent.ActionSend);
			emailintent.SetType("message/rfc822");
			emailintent.PutExtra(Intent.ExtraEmail, new[] { email });
			emailintent.PutExtra(Intent.ExtraSubject, "");
			emailintent.PutExtra(Intent.ExtraText, "");
			try
			{
				this.StartActivity(Intent.CreateChooser(emailintent, "Send Email"));

				// StartActivity returns without waiting for the chooser, so this event is sent as
				// soon as the chooser opens.
				tracker.TrackEvent(promotionTitle, promotionTitle + " email canceled", message);

			}
			catch (ActivityNotFoundException ex)
			{
				tracker.TrackEvent(promotionTitle, promotionTitle + " email impossible", message);
				tracker.TrackException(false, ex);
				Toast.MakeText(this, "No email client found", ToastLength.Short).Show();
			}
		}

		private void Call(string number, bool isHeader)
		{
			// Example: "49 (30) 123" gets a plus and is stripped to "+4930123". "tel:030 1-2" has
			// no plus added and becomes "03012". The "%20" removal covers encoded spaces in tel
			// links.
			if (!number.StartsWith("+") && !number.StartsWith("tel"))
			{
				number = "+" + number;
			}

			number = number.Replace(" ", string.Empty).Replace("-", string.Empty).Replace("(", string.Empty)
				.Replace(")", string.Empty).Replace("%20", string.Empty).Replace("tel:", string.Empty);
			var phoneNumberUri = "tel:" + number;

			var callDialog = new AlertDialog.Builder(this);

			string message = number + " from  " + (isHeader ? "page header " : "page ") + currentFileName;

			callDialog.SetMessage(number);
			callDialog.SetCancelable(true);

			callDialog.SetPositiveButton(GetString(Resource.String.Dialog_Call), delegate
			{
				try
				{
					// ActionCall places the call at once, so this dialog is the only confirmation
					// step before dialing.
					var callIntent = new Intent(Intent.ActionCall);
					callIntent.SetData(global::Android.Net.Uri.Parse(phoneNumberUri));

					StartActivity(callIntent);

					tracker.TrackEvent(promotionTitle, promotionTitle + " successful call", message);
				}
				catch (ActivityNotFoundException ex)
				{
					tracker.TrackEvent(promotionTitle, promotionTitle + " impossible call", message);
					tracker.TrackException(false, ex);
				}
			});

			callDialog.SetNegativeButton(GetString(Resource.String.Dialog_Cancel), delegate
			{
				tracker.TrackEvent(promotionTitle, promotionTitle + " canceled call", message);
			});

			var dialog = callDialog.Create();
			dialog.Show();
		}

		private void CallClick(object sender, EventArgs e)
		{
		}
	}
}
