/*
 * Shows promotion banners as a self-advancing carousel built on Pager. UpdateImages reads banners
 * from BannerRepository and keeps those whose site is cached or that need none. It appends one
 * page for each banner Id not already shown, wiring clicks to open PromotionActivity with a page
 * from SiteRepository or to offer a phone call. StartAnimate waits 10 seconds, then advances one
 * page every 5 seconds and wraps to the first; a touch stops it, and releasing restarts the wait.
 * Displays, clicks and call outcomes are sent to Tracker, so BannerRepository, SiteRepository and
 * Tracker must be set before pages are added or shown.
 */
namespace SydaRa.Talratro.Client.Android
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using global::Android.App;
	using global::Android.Content;
	using global::Android.Content.Res;
    using global::Android.Graphics;
    using global::Android.Graphics.Drawables;
    using global::Android.OS;
    using global::Android.Util;
	using global::Android.Views;
	using global::Android.Widget;
	using SydaRa.Talratro.Client.Core.Business.Model;
	using SydaRa.Talratro.Client.Core.Crosscutting.Analytics.Interfaces;
	using SydaRa.Talratro.Client.Core.DataAccess.Interfaces;
	using Timer = System.Timers.Timer;
    using Uri = global::Android.Net.Uri;

    public class SmallGallery : Pager
    {
		private const int MAX_IMAGE_COUNT = 5;

		/// <summary>
		/// Banners that have a page, in page order. Entries are only appended, and they are matched
		/// by Id to skip banners already shown.
		/// </summary>
		private readonly List<BannerModel> existsBanners = new List<BannerModel>();
		private readonly LayoutInflater layoutInflater;
		/// <summary>
		/// ImageViews created by makeView, kept so that removeAllPages can recycle their bitmaps.
		/// </summary>
		private readonly List<ImageView> images = new List<ImageView>();
		private Timer timer;
		private int maxImageCount = MAX_IMAGE_COUNT;

		public SmallGallery(Context context, IAttributeSet attrs)
			: base(context, attrs)
        {
        	this.layoutInflater = (LayoutInflater)context.GetSystemService(Context.LayoutInflaterService);
        }

        public IBannerRepository BannerRepository
        {
            get;
            set;
        }

        public ILocalSiteRepository SiteRepository
        {
            get;
            set;
        }

		public IAnalyticsTracker Tracker
		{
			get;
			set;
		}

        private BannerModel[] Banners { get; set; }

	    /// <summary>
	    /// Every page change, manual or automatic, is tracked as a banner display. Indices outside
	    /// the added pages are scrolled to but not tracked.
	    /// </summary>
	    public override void GoToPage(int page)
	    {
	        base.GoToPage(page);
	        // Pages are only ever appended, one for each banner in existsBanners, so page n shows
	        // existsBanners[n] whatever the repository's list now holds.
	        if (page >= 0 && existsBanners.Count > page)
	        {
	            BannerModel banner = existsBanners[page];
	            this.Tracker.TrackEvent(banner.PromotionTitle, banner.PromotionTitle + " banner display", banner.BannerName);
	        }
	    }

	    /// <summary>
	    /// Base handling runs first so the swipe snaps. Then a press stops auto-advance, and a
	    /// release or cancel restarts it with a fresh 10 second wait.
	    /// </summary>
	    public override bool OnTouchEvent(MotionEvent e)
        {
            bool isHandled = base.OnTouchEvent(e);

            if (e.Action == MotionEventActions.Down)
            {
                this.StopAnimateTimer();
            }

            if (e.Action == MotionEventActions.Up || e.Action == MotionEventActions.Cancel)
            {
                this.StartAnimate();
            }

            return isHandled;
        }

        public void StartAnimate()
        {
            this.StopAnimateTimer();

            this.timer = new Timer();
            // System.Timers.Timer raises Elapsed on a thread-pool thread and repeats by default,
            // so the scroll is passed to RunOnUiThread; Context must be an Activity.
            this.timer.Elapsed += (sender, args) =>
            {
                int currentPage = this.getCurrentPage();
                // Advances and wraps: with 3 pages, page 1 goes to 2 and page 2 goes to 0; with no
                // pages it stays at 0.
                if (currentPage + 1 < getPageCount())
                {
                    currentPage++;
                }
                else
                {
                    currentPage = 0;
                }
                ((Activity)Context).RunOnUiThread(() => { this.GoToPage(currentPage); });
            }; 

            this.timer.Interval = 5000;
            // new Handler() binds to the calling thread's looper, so this must run on a looper
            // thread such as the UI thread. The delayed action starts whatever timer the field
            // holds 10 seconds later, not necessarily the one created here.
            new Handler().PostDelayed(() => ((Activity)Context).RunOnUiThread(() => { if (this.timer != null) { this.timer.Start(); } }), 10000);
        }

        public void StopAnimateTimer()
        {
            // A timer still in its initial delay is cleared too, so the delayed start finds no
            // timer.
            if (this.timer != null)
            {
                this.timer.Stop();
                this.timer = null;
            }
        }

        public void UpdateImages()
        {
            //remove not cached banners
            BannerModel[] banners = this.BannerRepository.GetBanners() ?? new BannerModel[] { };
        	// A banner with a DetailsContainer is kept only once its site is cached; a banner
        	// without a container is always kept.
        	this.Banners = banners.Where(x =>
        	                             x.SiteCached || string.IsNullOrEmpty(x.DetailsContainer)).ToArray();
			
        	bool isFirst = true;
			foreach (BannerModel currentBanner in this.Banners)
            {
                // Matching is by Id, so a banner already shown keeps its old page and click
                // handlers even if its other fields changed.
                if (!this.exists(currentBanner))
                {
                    this.existsBanners.Add(currentBanner);

                    string phoneNumber = currentBanner.PhoneNumber;
                    string detailsUrl = currentBanner.DetailsUrl;
                    string imagePath = this.BannerRepository.GetAbsoluteFilePath(currentBanner.ETag, currentBanner.Name);

                    View view = this.makeView(imagePath, isFirst);
                    this.addPage(view);
                    isFirst = false;

                    string fileName = System.IO.Path.GetFileNameWithoutExtension(imagePath);
                    // With no file name, the page stays added and listed in existsBanners but gets
                    // no click or phone-button wiring.
                    if (fileName == null)
                    {
                        continue;
                    }

                    // Strips the ETag prefix to get a tracking label: for a path ending in
                    // abc_summer.png with ETag abc, the label is summer.
                    string currentBannerName = fileName.Replace(currentBanner.ETag + "_", string.Empty);

                    View phoneButton = view.FindViewById(Resource.Id.imagePhoneButton);
                    // With a details URL, tapping the page opens the details, and a phone number
                    // shows the separate phone button. Without one, a phone number makes the whole
                    // page start a call.
                    if (!string.IsNullOrEmpty(detailsUrl))
                    {
						if (!string.IsNullOrEmpty(phoneNumber))
						{
							phoneButton.Visibility = ViewStates.Visible;
							BannerModel banner = currentBanner;
							phoneButton.Click += (sender, e) => this.Call(banner);
						}
						else
						{
							phoneButton.Visibility = ViewStates.Gone;
						}


						view.Click += (sender, args) =>
                        {
                            this.Tracker.TrackEvent(currentBanner.PromotionTitle, currentBanner.PromotionTitle + " banner click", currentBannerName);

                            // A banner without a container only tracks the click. A missing site
                            // map, or no element named after DetailsUrl, opens nothing.
                            if (!string.IsNullOrEmpty(currentBanner.DetailsContainer))
                            {
                                SiteContainerModel site = this.SiteRepository.GetSiteMap(currentBanner.DetailsContainer);
                                if (site != null && site.Elements != null)
                                {
                                    SiteElement element = site.Elements.FirstOrDefault(x => x.Name == detailsUrl);
                                    if (element != null)
                                    {
                                        var intent = new Intent(this.Context, typeof(PromotionActivity));
                                        string absoluteElementPath = this.SiteRepository.GetAbsoluteElementPath(currentBanner.DetailsContainer, element.Name);
                                        intent.PutExtra("promotionUrl", absoluteElementPath);
                                        intent.PutExtra("promotionTitle", currentBanner.PromotionTitle);
                                        this.Context.StartActivity(intent);
                                    }
                                }
                            }
                        };
                    }
                    else
					{
						phoneButton.Visibility = ViewStates.Gone;
						//view has no details but may be have a phone number
						if (!string.IsNullOrEmpty(phoneNumber))
						{
							BannerModel banner = currentBanner;
							view.Click += (sender, e) => this.Call(banner);
						}
					}
				}
            }
        }

		public int getMaxImageCount()
		{
			return this.maxImageCount;
		}

		public BitmapFactory.Options getOptions()
		{
			return new BitmapFactory.Options
			{
				InSampleSize = 3
			};
		}

		public View makeView(string imagePath, bool background)
		{
			// attachToRoot is false: the view takes its layout parameters from contents but is
			// added only later, by addPage.
			var result = (ViewGroup)this.layoutInflater.Inflate(
			    Resource.Layout.Pager, contents, false);

			var imageView = result.FindViewById<ImageView>(Resource.Id.Image);
			// Width is 0 before the pager is laid out; the global layout listener sets the final
			// size once the image is loaded.
			var width = this.Width;
            var imageFile = new Java.IO.File(imagePath);
			imageView.SetImageURI(Uri.FromFile(imageFile));
			imageView.SetAdjustViewBounds(true);
			imageView.LayoutParameters = new RelativeLayout.LayoutParams(width, RelativeLayout.LayoutParams.WrapContent);

			var vto = imageView.ViewTreeObserver;
			vto.AddOnGlobalLayoutListener(new GlobalLayoutListener(this, result));

			this.images.Add(imageView);
			return result;
		}

		public override void removeAllPages()
		{
			// Bitmaps are recycled before the views are dropped, so these images must not be drawn
			// again; only BitmapDrawables are handled.
			foreach (var imageView in this.images)
			{
				var drawable = imageView.Drawable as BitmapDrawable;
				if(drawable != null && !drawable.Bitmap.IsRecycled)
				{
					drawable.Bitmap.Recycle();
				}
			}
			
			this.images.Clear();
			base.removeAllPages();
		}

		public void setMaxImageCount(int maxImageCount)
		{
			this.maxImageCount = maxImageCount;
		}

		private void Call(BannerModel banner)
		{
			string number = banner.PhoneNumber;
			// Normalises the number: 0 (12) 345-67 becomes +01234567, and tel:123 45 becomes 12345
			// before tel: is put back in front.
			if (!number.StartsWith("+") && !number.StartsWith("tel"))
			{
				number = "+" + number;
			}
			number = number.Replace(" ", string.Empty).Replace("-", string.Empty).Replace("(", string.Empty).Replace(")", string.Empty).Replace("%20", string.Empty).Replace("tel:", string.Empty);

			string phoneNumberUri = "tel:" + number;
			global::Android.App.AlertDialog.Builder alert = new global::Android.App.AlertDialog.Builder(this.Context);
			// Label for the tracking events; the dialog shows the number alone.
			var fromBanner = number + " from banner" + banner.BannerName;
			alert.SetMessage(number);


			alert.SetCancelable(true);
			alert.SetPositiveButton(this.Context.GetString(Resource.String.Yes), (sender, whichButtonClicked) =>
			{
				try
				{
					// ActionCall places the call directly. The success event is sent after
					// StartActivity returns, and a missing handler activity is tracked as an
					// impossible call.
					var intent = new Intent(Intent.ActionCall);
					intent.SetData(Uri.Parse(phoneNumberUri));
					this.Context.StartActivity(intent);
					this.Tracker.TrackEvent(banner.PromotionTitle, banner.PromotionTitle + " successful call", fromBanner);
				}
				catch (ActivityNotFoundException ex)
				{
					this.Tracker.TrackEvent(banner.PromotionTitle, banner.PromotionTitle + " impossible call", fromBanner);
					this.Tracker.TrackException(false, ex);
				}
			});

			alert.SetNegativeButton(this.Context.GetString(Resource.String.No), (sender, whichButtonClicked) =>
			{
				this.Tracker.TrackEvent(banner.PromotionTitle, banner.PromotionTitle + " canceled call", fromBanner);
			});
			var alertDialog = alert.Create();
			alertDialog.Show();
		}

		/// <summary>
		/// Linear scan over existsBanners by Id, so the cost grows with every banner added.
		/// </summary>
		private bool exists(BannerModel banner)
		{
			foreach (BannerModel existsBanner in this.existsBanners)
			{
				if (existsBanner.Id.Equals(banner.Id))
				{
					return true;
				}
			}
			return false;
		}


		/// <summary>
		/// Sizes a page once its image is loaded, then unregisters itself.
		/// </summary>
		internal class GlobalLayoutListener : Java.Lang.Object, ViewTreeObserver.IOnGlobalLayoutListener
		{
			private readonly SmallGallery parent;
			private readonly View view;

			public GlobalLayoutListener(SmallGallery parent, View view)
			{
				this.parent = parent;
				this.view = view;
			}

			#region Implementation of IOnGlobalLayoutListener

			public void OnGlobalLayout()
			{
				var imageView = this.view.FindViewById<ImageView>(Resource.Id.Image);
				// Until the drawable exists, the listener stays registered and is called on every
				// global layout.
				if(imageView.Drawable != null)
				{
					var dm = new DisplayMetrics();
					((Activity)this.parent.Context).WindowManager.DefaultDisplay.GetMetrics(dm);
					int margin = (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, 20f, dm);
					// Page width is the screen width minus 20 dp, and the height keeps the image's
					// aspect ratio. A 1080 px screen at density 3 gives 1080 - 60 = 1020, so a 600
					// x 300 image becomes 1020 x 510.
					var desiredWidth = dm.WidthPixels - margin;
					int desiredHeight;
					var intrinsicHeight = imageView.Drawable.IntrinsicHeight;
					var intrinsicWidth = imageView.Drawable.IntrinsicWidth;
					desiredHeight =
						(int)Math.Floor((double)(intrinsicHeight * desiredWidth / intrinsicWidth));

					imageView.LayoutParameters = new RelativeLayout.LayoutParams(desiredWidth, desiredHeight);

					this.view.LayoutParameters = new LinearLayout.LayoutParams(desiredWidth, desiredHeight);

					imageView.SetScaleType(ImageView.ScaleType.CenterCrop);

					// Older platforms have only the RemoveGlobalOnLayoutListener name for the same
					// removal.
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

			#endregion
		}
	}
}
