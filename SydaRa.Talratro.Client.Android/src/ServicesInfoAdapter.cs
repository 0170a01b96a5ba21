/*
 * Binds service entries to list rows, each with a name, a favorite star and an expandable details
 * panel holding description text, an image and up to two tappable phone numbers. When built
 * withActions, position 0 is one cached header row with a SmallGallery of banners, which gets the
 * repositories and tracker only when first inflated. OnItemClick and SetValuesToListRecord share
 * selectedIndex: a click records the expanded row, and each binding shows or hides a row's panel
 * from it. Tapping a phone number opens a confirmation dialog before the call and reports the
 * outcome to the tracker. Tapping the star flips it and raises FavoriteClick.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Net;
using Android.OS;
using Android.Text;
using Android.Text.Style;
using Android.Views;
using Android.Widget;
using HtmlAgilityPack;
using SydaRa.Talratro.Client.Core.Business.Model;
using SydaRa.Talratro.Client.Core.Crosscutting.Analytics.Interfaces;
using AlertDialog = Android.App.AlertDialog;

namespace SydaRa.Talratro.Client.Android
{
    public class ServicesInfoAdapter : EntityListAdapter<SectionListItem>, AdapterView.IOnItemClickListener
    {
        /// <summary>
        /// Both accessors swap in the combined delegate with Interlocked.CompareExchange and retry
        /// until no other thread changed _favoriteClick between the read and the swap, so
        /// concurrent subscriptions are not lost.
        /// </summary>
        public event EventHandler<ServiceArgs> FavoriteClick
        {
            add
            {
                var handler = _favoriteClick;
                EventHandler<ServiceArgs> comparand;
                do
                {
                    comparand = handler;
                    // CompareExchange returns the value it found; if that differs from comparand,
                    // another thread changed the field first and the loop retries with the newer
                    // value.
                    handler = System.Threading.Interlocked.CompareExchange(ref _favoriteClick,
                                                            comparand + value,
                                                            comparand);
                }
                while (handler != comparand);
            }

            remove
            {
                var handler = _favoriteClick;
                EventHandler<ServiceArgs> comparand;
                do
                {
                    comparand = handler;
                    handler = System.Threading.Interlocked.CompareExchange(ref _favoriteClick,
                                                            comparand - value,
                                                            comparand);
                }
                while (handler != comparand);
            }
        }

        /// <summary>
        /// BannerRepository, SiteRepository and Tracker reach the SmallGallery only when the header
        /// is first inflated, so they must be set before the list first draws position 0.
        /// </summary>
        public Core.DataAccess.Interfaces.IBannerRepository BannerRepository { get; set; }

        public virtual int CurrentTimeIndex { get; set; }

        public bool SectionBefore { get; set; }

        /// <summary>
        /// Holds the position of the expanded row, or -1 when no row is expanded; setting it
        /// redraws nothing, and the change appears at the next binding.
        /// </summary>
        public int SelectedIndex
        { 
            get { return selectedIndex; }
            set { selectedIndex = value; }
        }

        public Core.DataAccess.Interfaces.ILocalSiteRepository SiteRepository { get; set; }

        public SmallGallery SmallGallery { get { return smallGallery; } }

        public IAnalyticsTracker Tracker { get; set; }

        /// <summary>
        /// Must agree with GetItemViewType: two types (header 0, service row 1) with actions,
        /// otherwise one.
        /// </summary>
        public override int ViewTypeCount
        {
            get
            {
                if (!withActions)
                {
                    return 1;
                }

                return 2;
            }
        }

        /// <summary>
        /// Keys 0 and 1 are the normal and pressed favorite icons, 2 is the down arrow of an
        /// expanded row and 3 the right arrow of a collapsed one.
        /// </summary>
        private readonly Dictionary<int, int> drawables = new Dictionary<int, int>();
        private readonly Dictionary<string, int> detailTitleDrawables = new Dictionary<string, int>();
        private readonly bool withActions;
        /// <summary>
        /// servicePhones and serviceTexts are filled together by InitInfo, keyed by service code.
        /// They keep their entries for the adapter's lifetime, including across UpdateItems.
        /// </summary>
        private readonly Dictionary<string, List<string>> servicePhones = new Dictionary<string, List<string>>();
        private readonly Dictionary<string, string> serviceTexts = new Dictionary<string, string>();
        /// <summary>
        /// Static, so UpdateItems calls on every instance of this adapter exclude one another.
        /// </summary>
        private static readonly object Lock = new object();
        /// <summary>
        /// The header view is inflated once and returned for position 0 on every call.
        /// </summary>
        private View actionsView;
        /// <summary>
        /// Service codes of the favorites; the field refers to the caller's list itself, so the
        /// caller's later changes show at the next binding.
        /// </summary>
        private List<string> favoritesInner;
        /// <summary>
        /// Chevron of the row last expanded by a click, so the next expansion can turn it back to
        /// the right arrow.
        /// </summary>
        private ImageView lastExpand;
        private int selectedIndex = -1;
        /// <summary>
        /// Stays null until the header is inflated, and until then UpdateBanners returns at once.
        /// </summary>
        private SmallGallery smallGallery;
        private EventHandler<ServiceArgs> _favoriteClick;

        /// <summary>
        /// The favorites are compared against IServicesModel.Code when rows are bound.
        /// </summary>
        public ServicesInfoAdapter(Context context, int resource, List<SectionListItem> objects,
                                   List<string> favorites, bool withActions)
            : base(context, resource, objects)
        {
            this.withActions = withActions;

            detailTitleDrawables.Add("aero", Resource.Drawable.ic_aero);
            detailTitleDrawables.Add("bspl", Resource.Drawable.ic_bspl);
            detailTitleDrawables.Add("sky", Resource.Drawable.ic_sky);

            drawables.Add(0, Resource.Drawable.fav_icon);
            drawables.Add(1, Resource.Drawable.fav_icon_pressed);
            drawables.Add(2, Resource.Drawable.ico_arrow_down);
            drawables.Add(3, Resource.Drawable.ico_arrow_right);

            favoritesInner = favorites;
        }

        /// <summary>
        /// With actions, position 0 gives 0 and position 5 gives 1; without actions every position
        /// gives 0.
        /// </summary>
        public override int GetItemViewType(int position)
        {
            if (!withActions)
            {
                return 0;
            }
            if (position == 0)
            {
                return 0;
            }
            return 1;
        }

        /// <summary>
        /// Clicking the expanded row collapses it. Clicking any other row fills its details, moves
        /// the expanded arrow onto it and remembers its index. In both cases the row's button is
        /// then clicked programmatically. The banner header row has no details and is ignored.
        /// </summary>
        public void OnItemClick(AdapterView parent, View view, int position, long id)
        {
            // Without actions, position 0 is an ordinary service row and can be expanded.
            if (withActions && position == 0)
            {
                return;
            }

            if (selectedIndex != position)
            {
                // InitInfo fills the clicked view's panel here; SetValuesToListRecord decides the
                // panel's visibility from selectedIndex.
                InitInfo(view.Tag as ListItemViewHolder, this[position].Item as IServicesModel);
                selectedIndex = position;
                // Only one row is marked expanded at a time, so the previous chevron goes back to
                // the collapsed arrow.
                if (lastExpand != null)
                {
                    lastExpand.SetImageResource(drawables[3]);
                }
                (view.Tag as ListItemViewHolder).ChevronImage.SetImageResource(drawables[2]);
                lastExpand = (view.Tag as ListItemViewHolder).ChevronImage;
            }
            else
            {
                // With -1 no position matches during binding, so every panel is hidden.
                selectedIndex = -1;
                (view.Tag as ListItemViewHolder).ChevronImage.SetImageResource(drawables[3]);
                lastExpand = null;
            }
            (view.Tag as ListItemViewHolder).Button.PerformClick();
        }

        /// <summary>
        /// Posts the refresh to the UI thread through Context, which must therefore be an Activity.
        /// An exception from UpdateImages is reported to the tracker as fatal and does not leave
        /// the callback.
        /// </summary>
        public void UpdateBanners()
        {
            if (smallGallery == null)
            {
                return;
            }

            ((Activity) Context).RunOnUiThread(() =>
                {
                    try
                    {
                        smallGallery.UpdateImages();
                    }
                    catch (Exception ex)
                    {
                        Tracker.TrackException(true, ex);
                    }
                });
        }

        /// <summary>
        /// Replaces the rows and the favorites list under the shared lock. selectedIndex stays a
        /// position and is not reset, and the list view is not notified here.
        /// </summary>
        public void UpdateItems(List<SectionListItem> objects, List<string> favorites)
        {
            lock (Lock)
            {
                Items.Clear();
                Items.AddRange(objects);
                favoritesInner = favorites;
            }
        }

        /// <summary>
        /// Position 0 with actions returns the cached header. Every other position gets a service
        /// row, inflated with its view holder and click handlers or reused, and then filled for
        /// that service.
        /// </summary>
        protected override View SetValuesToListRecord(int position, View convertView, ViewGroup parent)
        {
            View view;
            ListItemViewHolder holder;

            // The cached header is returned whatever convertView holds.
            if (position == 0 && withActions)
            {
                if (actionsView == null)
                {
                    actionsView = Inflater.Inflate(Resource.Layout.info_header, parent, false);
                    smallGallery = actionsView.FindViewById<SmallGallery>(Resource.Id.banner_small);
                    smallGallery.BannerRepository = BannerRepository;
                    smallGallery.SiteRepository = SiteRepository;
                    smallGallery.Tracker = Tracker;
                    // The gallery now exists, so the first banner load runs instead of returning
                    // early.
                    UpdateBanners();
                }
                return actionsView;
            }

            var service = this[position].Item as IServicesModel;
            view = convertView;
            // A recycled view is reused only if its Tag is a ListItemViewHolder; the header has no
            // such tag, so it is never bound as a service row.
            if (view == null || !(view.Tag is ListItemViewHolder))
            {
                view = Inflater.Inflate(ListItemResource, parent, false);
                view.Focusable = false;

                // Width and Position are recorded when the view is inflated and not when it is
                // recycled; InitInfo uses Width as the image width.
                holder = new ListItemViewHolder
                    {
                        Width = parent.Width,
                        Position = position,
                        ServiceName = view.FindViewById<TextView>(Resource.Id.service_title),
                        Description = view.FindViewById<TextView>(Resource.Id.service_info_text),
                        PhoneContainer = view.FindViewById(Resource.Id.service_phone_container1),
                        PhoneButton = view.FindViewById(Resource.Id.service_phone_button1),
                        PhoneText = view.FindViewById<TextView>(Resource.Id.service_phone_text1),
                        Phone2Text = view.FindViewById<TextView>(Resource.Id.service_phone_text2),
                        Button = view.FindViewById<Button>(Resource.Id.button),
                        Phone2Container = view.FindViewById(Resource.Id.service_phone_container2),
                        ChevronImage = view.FindViewById<ImageView>(Resource.Id.chevron_image),
                        ServiceImage = view.FindViewById<ImageView>(Resource.Id.service_image),
                        FavoriteImage = view.FindViewById<ImageView>(Resource.Id.favorite_image),
                        ServiceInfoContainer = view.FindViewById(Resource.Id.service_info_container)
                    };
                view.Tag = holder;
                // The handlers are attached once per inflated view. They read the current service
                // from the favorite image's Tag, which every binding replaces, instead of holding
                // the service of the first binding.
                holder.PhoneButton.Click += (sender, args) =>
                    {
                        var current = ((FavoriteHolder) holder.FavoriteImage.Tag).Service;
                        // The title phone button dials the service's Phone property, while the two
                        // containers dial the number their text view shows.
                        Call(current.Phone, current.Name, true);
                    };

                holder.PhoneContainer.Click += (sender, args) =>
                    {
                        // The shown text is a description line that InitInfo picked out as a phone
                        // number.
                        var textView = (sender as View).FindViewById<TextView>(Resource.Id.service_phone_text1);
                        var current = ((FavoriteHolder) holder.FavoriteImage.Tag).Service;
                        Call(textView.Text, current.Name, false);
                    };

                holder.Phone2Container.Click += (sender, args) =>
                    {
                        var textView = (sender as View).FindViewById<TextView>(Resource.Id.service_phone_text2);
                        var current = ((FavoriteHolder) holder.FavoriteImage.Tag).Service;
                        Call(textView.Text, current.Name, false);
                    };
                holder.FavoriteImage.Click += OnFavoriteClick;
                
            }
            var itemViewHolder = view.Tag as ListItemViewHolder;

            // The star is set from favoritesInner by service code on every binding, so a recycled
            // view does not keep another service's star.
            itemViewHolder.FavoriteImage.SetImageResource(favoritesInner.Contains(service.Code)
                                                              ? drawables[1]
                                                              : drawables[0]);
            itemViewHolder.FavoriteImage.Tag = new FavoriteHolder(service, favoritesInner.Contains(service.Code));

            itemViewHolder.ServiceName.Text = service.Name;

            // Only the row at selectedIndex gets its details filled. The arrow and visibility
            // change only when the panel differs from the target state.
            if (selectedIndex == position)
            {
                InitInfo(itemViewHolder, service);
                if (!Equals(itemViewHolder.ServiceInfoContainer.Visibility, ViewStates.Visible))
                {
                    itemViewHolder.ChevronImage.SetImageResource(drawables[2]);
                    itemViewHolder.ServiceInfoContainer.Visibility = ViewStates.Visible;
                }
            }
            else
            {
                if (!Equals(itemViewHolder.ServiceInfoContainer.Visibility, ViewStates.Gone))
                {
                    itemViewHolder.ServiceInfoContainer.Visibility = ViewStates.Gone;
                    itemViewHolder.ChevronImage.SetImageResource(drawables[3]);
                }
            }

            return view;
        }

        /// <summary>
        /// Adds "+" unless the number starts with "+" or "tel", then strips spaces, dashes,
        /// parentheses, "%20" and "tel:". Example: "38 (044) 123-45-67" becomes "+380441234567",
        /// and "tel:+38 044" becomes "+38044".
        /// </summary>
        private void Call(string number, string serviceName, bool isTitle)
        {
            if (!number.StartsWith("+") && !number.StartsWith("tel"))
            {
                number = "+" + number;
            }

            number = number.Replace(" ", string.Empty).Replace("-", string.Empty).Replace("(", string.Empty).Replace(
                ")", string.Empty).Replace("%20", string.Empty).Replace("tel:", string.Empty);

            var phoneNumberUri = "tel:" + number;
            // Becomes the label of every tracker event from this dialog, for example
            // "+380441234567 from service title" followed by the service name.
            var message = number + " from service " + (isTitle ? "title " : "detail page ") + serviceName;

            var builder = new AlertDialog.Builder(Context);
            builder.SetMessage(number);
            builder.SetCancelable(true);
            // The call starts only from the positive button; Intent.ActionCall places the call
            // directly instead of opening the dialer.
            builder.SetPositiveButton(Context.GetString(Resource.String.shared_phone_call),
                                      (sender, args) =>
                                          {
                                              try
                                              {
                                                  var intent = new Intent(Intent.ActionCall);
                                                  intent.SetData(global::Android.Net.Uri.Parse(phoneNumberUri));
                                                  Context.StartActivity(intent);

                                                  Tracker.TrackEvent("Airport service", "Airport service successful call", message, 0);
                                              }
                                              catch (ActivityNotFoundException ex)
                                              {
                                                  // When no activity handles the intent, an
                                                  // "impossible call" event and a non-fatal exception
                                                  // are both recorded.
                                                  Tracker.TrackEvent("Airport service", "Airport service impossible call ", message, 0);
                                                  Tracker.TrackException(false, ex);
                                              }
                                          });

            // The cancel button records a canceled event. The dialog is cancelable, so closing it
            // with back or an outside tap records nothing.
            builder.SetNegativeButton(Context.GetString(Resource.String.shared_phone_cancel),
                                      (sender, args) =>
                                          {
                                              Tracker.TrackEvent("Airport service",
                                                                 "Airport service canceled call ", message, 0);
                                          });

            var dialog = builder.Create();
            dialog.Show();
        }

        /// <summary>
        /// The favorite image's Tag takes a Java object, which is why this derives from
        /// Java.Lang.Object. It carries the row's current service and the star state that
        /// OnFavoriteClick flips.
        /// </summary>
        internal class FavoriteHolder : Java.Lang.Object
        {
            public FavoriteHolder(IServicesModel service, bool isSelected)
            {
                Service = service;
                IsSelected = isSelected;
            }

            public bool IsSelected { get; set; }

            public IServicesModel Service { get; set; }
        }

        /// <summary>
        /// Stored in the row's Tag, so child views are looked up once per inflated view and not on
        /// each binding.
        /// </summary>
        internal class ListItemViewHolder : Java.Lang.Object
        {
            public Button Button { get; set; }

            public ImageView ChevronImage { get; set; }

            public TextView Description { get; set; }

            public ImageView FavoriteImage { get; set; }

            public View Phone2Container { get; set; }

            public TextView Phone2Text { get; set; }

            public View PhoneButton { get; set; }

            public View PhoneContainer { get; set; }

            public TextView PhoneText { get; set; }

            public int Position { get; set; }

            public ImageView ServiceImage { get; set; }

            public View ServiceInfoContainer { get; set; }

            public TextView ServiceName { get; set; }

            public int Width { get; set; }
        }

        /// <summary>
        /// IsSelected is the star state after the flip, so true means the service was just marked
        /// as a favorite.
        /// </summary>
        public class ServiceArgs : EventArgs
        {
            public ServiceArgs(IServicesModel service, bool isSelected)
            {
                Service = service;
                IsSelected = isSelected;
            }

            public bool IsSelected { get; set; }

            public IServicesModel Service { get; set; }
        }

        /// <summary>
        /// Changes only the icon and the tag's flag. The tag is rebuilt from favoritesInner at the
        /// next binding, so a FavoriteClick subscriber must update the favorites list for the
        /// change to last.
        /// </summary>
        private void OnFavoriteClick(object sender, EventArgs arg)
        {
            var imageView = (ImageView)sender;
            var itemViewHolder = (FavoriteHolder)imageView.Tag;
            imageView.SetImageResource(itemViewHolder.IsSelected ? Resource.Drawable.fav_icon : Resource.Drawable.fav_icon_pressed);

            itemViewHolder.IsSelected = !itemViewHolder.IsSelected;

            if (_favoriteClick != null)
            {
                _favoriteClick(this, new ServiceArgs(itemViewHolder.Service, itemViewHolder.IsSelected));
            }
        }

        /// <summary>
        /// The first call for a service code splits the description into text and phone lines and
        /// caches both. For example, lines "Info", "+38 044 1" and "Desk" give the text "Info" and
        /// "Desk" on separate lines and the single phone "+38 044 1".
        /// </summary>
        private void InitInfo(ListItemViewHolder holder, IServicesModel service)
        {
            if (!serviceTexts.ContainsKey(service.Code))
            {
                var text = new StringBuilder();
                var phones = new List<string>();
                using (var reader = new StringReader(service.Description))
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        // The trimmed value decides the split and is stored as the phone, while
                        // text lines are appended untrimmed.
                        var value = (line + string.Empty).Trim();
                        if (value.StartsWith("+38"))
                        {
                            phones.Add(value);
                        }
                        else
                        {
                            text.AppendLine(line);
                        }
                    }
                }

                serviceTexts.Add(service.Code, text.ToString());

                servicePhones.Add(service.Code, phones);
            }

            if (!string.IsNullOrEmpty(service.FileName))
            {
	            var uri = global::Android.Net.Uri.Parse(service.FileName);
                holder.ServiceImage.SetImageURI(uri);
                var defaultWidth = holder.Width;
                // The image is scaled to the row width and keeps its aspect ratio: a 400x300
                // drawable in a 1080-wide row gets a height of 300*1080/400 = 810.
                var newHeight = (int)
                                Math.Floor((double)
                                           (holder.ServiceImage.Drawable.IntrinsicHeight*defaultWidth/
                                            holder.ServiceImage.Drawable.IntrinsicWidth));
                holder.ServiceImage.LayoutParameters = new LinearLayout.LayoutParams(defaultWidth, newHeight);
                holder.ServiceImage.SetScaleType(ImageView.ScaleType.CenterCrop);
            }

            // The description shows the cached text without its phone lines; RequestLayout makes
            // the row measure the new text.
            holder.Description.Text = serviceTexts[service.Code];
            holder.Description.RequestLayout();

            // With no phone numbers both phone views are hidden, so a recycled row does not show
            // a previous service's numbers.
            if (servicePhones[service.Code].Count > 0)
            {
                // Only the first two phone lines are shown, each underlined.
                var phoneText = new SpannableString(servicePhones[service.Code][0]);
                phoneText.SetSpan(new UnderlineSpan(), 0, phoneText.Length(), default(SpanTypes));
                holder.PhoneText.TextFormatted = phoneText;
                holder.PhoneContainer.Visibility = ViewStates.Visible;

                if (servicePhones[service.Code].Count > 1)
                {
                    var phoneText2 = new SpannableString(servicePhones[service.Code][1]);
                    phoneText2.SetSpan(new UnderlineSpan(), 0, phoneText2.Length(), default(SpanTypes));
                    holder.Phone2Text.TextFormatted = phoneText2;
                    holder.Phone2Container.Visibility = ViewStates.Visible;
                }
                else
                {
                    holder.Phone2Container.Visibility = ViewStates.Gone;
                }
            }
            else
            {
                holder.PhoneContainer.Visibility = ViewStates.Gone;
                holder.Phone2Container.Visibility = ViewStates.Gone;
            }
        }
    }
}
