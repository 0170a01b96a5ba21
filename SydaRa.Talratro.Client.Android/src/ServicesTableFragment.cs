/*
 * Android tab fragment that lists airport hotel and taxi services in a sectioned, expandable list,
 * with text search, favourites and a network warning. OnAppear subscribes to repository and
 * network events and loads the data; OnDisappear collapses any open row and unsubscribes. Update
 * snapshots all hotels and taxis, then RunUpdateModelTask on the UI thread filters and sorts them
 * in UpdateModel and pushes them to the adapters in UpdateListValues. Both adapters are created on
 * the first run and reused after that.
 */
using System;
using System.ComponentModel;
using System.Linq;
using SydaRa.Talratro.Client.Core.Crosscutting.Analytics.Interfaces;
using SydaRa.Talratro.Client.Core.DataAccess.Interfaces;
using SydaRa.Talratro.Client.Core.ServiceAccess.Interfaces;
using SydaRa.Talratro.Client.Core.ServiceAccess.Dictionary;
using SydaRa.Talratro.Client.Core.Business.Model;
using Android.OS;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using Java.Lang;
using CommonServiceLocator;
using CoreDictionary = SydaRa.Talratro.Client.Core.Business.Model.Dictionary;
using Resources = Android.Content.Res.Resources;
using System.Collections.Generic;

namespace SydaRa.Talratro.Client.Android
{
    public class ServicesTableFragment : global::Android.Support.V4.App.Fragment, ITabFragment
    {
        /// <summary>
        /// An empty model whose properties are all unset. UpdateModel puts one at the head of the
        /// list as the "all services" row.
        /// </summary>
        internal class Actions : IServicesModel
        {
            #region Implementation of IServicesModel

            public string Code { get; set; }
            public string Description { get; set; }
            public string Name { get; set; }
            public string Phone { get; set; }
            public string FileName { get; set; }

            #endregion
        }

        /// <summary>
        /// Holds the search text captured when a keystroke happened, so a delayed search can tell
        /// whether the user has kept typing since.
        /// </summary>
        internal class SearchAction
        {
            private readonly string text;
            private readonly ServicesTableFragment parent;

            public SearchAction(ServicesTableFragment parent, string text)
            {
                this.text = text;
                this.parent = parent;
            }

            public void Search()
            {
                var currentText = parent.View.FindViewById<EditText>(Resource.Id.textSearchPlace).Text;
                // The rebuild runs only if the field still shows the captured text. For example,
                // if "h" and then "i" are typed quickly, the "h" action fires 300 ms later, sees
                // "hi" and does nothing; only the "hi" action rebuilds the list.
                if (text.Equals(currentText))
                {
                    parent.RunUpdateModelTask();
                }
            }
        }

        private readonly IBannerRepository bannerRepository;
        private readonly IFavoritesRepository favoritesRepository;
        private readonly IHotelRepository hotelRepository;
        private readonly INetworkStateManager networkManager;
        private readonly ILocalSiteRepository siteRepository;
        private readonly ITaxiRepository taxiRepository;
        private readonly IAnalyticsTracker tracker;
        /// <summary>
        /// Holds the latest text from the search field. ApplyTextFilter reads it on every rebuild.
        /// </summary>
        private string filterText;
        /// <summary>
        /// The inner row adapter. servicesSectionAdapter wraps it through a
        /// SlideExpandableListAdapter. Both stay null until the first RunUpdateModelTask, and
        /// several methods check for null before using them.
        /// </summary>
        private ServicesInfoAdapter servicesListadapter;
        private SectionListAdapter servicesSectionAdapter;

        /// <summary>
        /// All dependencies are resolved here, so the service locator must be configured before
        /// this fragment is constructed.
        /// </summary>
        public ServicesTableFragment()
        {
            hotelRepository = ServiceLocator.Current.GetInstance<IHotelRepository>();
            taxiRepository = ServiceLocator.Current.GetInstance<ITaxiRepository>();
            favoritesRepository = ServiceLocator.Current.GetInstance<IFavoritesRepository>();
            networkManager = ServiceLocator.Current.GetInstance<INetworkStateManager>();
            tracker = ServiceLocator.Current.GetInstance<IAnalyticsTracker>();
            bannerRepository = ServiceLocator.Current.GetInstance<IBannerRepository>();
            siteRepository = ServiceLocator.Current.GetInstance<ILocalSiteRepository>();
        }

        public bool IsActive { get; private set; }

        /// <summary>
        /// Unfiltered snapshots taken by the last Update. Search rebuilds filter these arrays, so
        /// changing the search text does not query the repositories again.
        /// </summary>
        private IServicesModel[] AllHotels { get; set; }
        private IServicesModel[] AllTaxy { get; set; }

        public EditText GetSearchField()
        {
            return (EditText)View.FindViewById(Resource.Id.textSearchPlace);
        }

        /// <summary>
        /// Each subscription here is matched by a removal in OnDisappear. Calling OnAppear twice
        /// without OnDisappear in between would attach every handler twice.
        /// </summary>
        public void OnAppear()
        {
            IsActive = true;
            hotelRepository.UpdateEnded += RepositoryUpdateEnded;
            taxiRepository.UpdateEnded += RepositoryUpdateEnded;
            favoritesRepository.ServicesFavoritesUpdated += RepositoryUpdateEnded;
            bannerRepository.UpdateEnded += BannerRepositoryUpdateEnded;
            networkManager.StateChanged += UpdateNetworkStateHandler;
            UpdateNetworkState();
            tracker.TrackScreen("Services");
            Update();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View fragmentView = inflater.Inflate(Resource.Layout.ServicesTableScreen, container, false);
            EditText searchField = (EditText)fragmentView.FindViewById(Resource.Id.textSearchPlace);
            // Each change stores the text, shows the clear button only while the text is
            // non-empty, and schedules a debounced search.
            searchField.TextChanged += (sender, args) =>
                                       {
                                           filterText = searchField.Text;
                                           fragmentView.FindViewById(
                                               Resource.Id.searchClean).Visibility = !string.IsNullOrEmpty(filterText)
                                                                                         ? ViewStates.Visible
                                                                                         : ViewStates.Invisible;
                                           OnSearch(filterText);
                                       };
            fragmentView.FindViewById(Resource.Id.searchClean).Visibility = ViewStates.Invisible;
            // Clearing the text also raises TextChanged, which schedules its own search. Both
            // searches capture an empty string, so each rebuilds only if the field is still empty
            // when it fires.
            fragmentView.FindViewById(Resource.Id.searchClean).Click += (sender, args) =>
                                                                        {
                                                                            fragmentView.FindViewById<EditText>(
                                                                                Resource.Id.textSearchPlace).Text =
                                                                                string.Empty;
                                                                            fragmentView.FindViewById(
                                                                                Resource.Id.searchClean).Visibility =
                                                                                ViewStates.Invisible;
                                                                            filterText = searchField.Text;
                                                                            OnSearch(filterText);
                                                                        };
            return fragmentView;
        }

        public void OnDisappear()
        {
            IsActive = false;
            // Collapses any expanded row before the handlers are removed, so the tab is left with
            // nothing selected.
            OnTabChanged();
            hotelRepository.UpdateEnded -= RepositoryUpdateEnded;
            taxiRepository.UpdateEnded -= RepositoryUpdateEnded;
            favoritesRepository.ServicesFavoritesUpdated -= RepositoryUpdateEnded;
            networkManager.StateChanged -= UpdateNetworkStateHandler;
            bannerRepository.UpdateEnded -= BannerRepositoryUpdateEnded;
        }

        /// <summary>
        /// Section header clicks are ignored. The 62 dp header offset and 22 dp top margin are
        /// converted to pixels using the screen density; at density 2.0 they become 124 and 44 px.
        /// </summary>
        public void OnItemClick(SectionListView listView, AdapterView.ItemClickEventArgs itemClickEventArgs)
        {
            if (!IsSection(itemClickEventArgs.Position))
            {
                int headOffset =
                    (int)
                    TypedValue.ApplyDimension(ComplexUnitType.Dip, 62f, Resources.DisplayMetrics);
                int topOffest =
                    (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, 22f, Resources.DisplayMetrics);
                bool wait = true;
                // Only the first visible child is examined. If its detail panel is open and it
                // sits too high, the list scrolls back by that amount and the delayed alignment
                // below is skipped. For example, with Top = -150: shift = -150 + 124 - 44 = -70,
                // so the list scrolls up 70 px.
                View child = listView.GetChildAt(0);
                var holder = child.Tag as ServicesInfoAdapter.ListItemViewHolder;
                if (holder != null)
                {
                    if (holder.ServiceInfoContainer.Visibility == ViewStates.Visible)
                    {
                        int scrollPosition = child.Top;
                        int shift = scrollPosition + headOffset - topOffest;
                        if (shift < 0)
                        {
                            listView.SmoothScrollBy(shift, 330);
                            wait = false;
                        }
                    }
                }

                // GetLinkedPosition maps the section-list position to the inner adapter's
                // position. The open event is tracked only when the tapped row is not already the
                // selected one.
                if (servicesListadapter.SelectedIndex !=
                    servicesSectionAdapter.GetLinkedPosition(itemClickEventArgs.Position))
                {
                    using (Java.Lang.Object item = servicesSectionAdapter.GetItem(itemClickEventArgs.Position))
                    {
                        IServicesModel model = (IServicesModel) item.FromJavaObject<SectionListItem>().Item;
                        tracker.TrackEvent("Airport service", "Airport service detail form open ", model.Name, 0);
                    }
                }
                // The section adapter performs the actual expand or collapse.
                servicesSectionAdapter.OnItemClick(listView, itemClickEventArgs.View, itemClickEventArgs.Position,
                                                   itemClickEventArgs.Id);
                if (wait)
                {
                    // After 200 ms, once the expansion has started, the tapped row is brought to
                    // topOffest. A visible row is smooth-scrolled by its distance from the top; an
                    // off-screen row is scrolled to by position. 300 ms later SetSelectionFromTop
                    // snaps it into place exactly.
                    listView.PostDelayed(
                        () =>
                        {
                            int itemsOffset = listView.FirstVisiblePosition;
                            // GetChildAt indexes only the views currently on screen, so the
                            // adapter position is shifted by the first visible position. A
                            // negative or too large result means the row is off screen.
                            int viewPosition = itemClickEventArgs.Position - itemsOffset;
                            if (viewPosition >= 0 && listView.ChildCount > viewPosition)
                            {
                                int currentScroll = listView.Top + topOffest;
                                int position = listView.GetChildAt(itemClickEventArgs.Position - itemsOffset).Top;
                                listView.SmoothScrollBy(position - currentScroll, 300);
                            }
                            else
                            {
                                listView.SmoothScrollToPosition(itemClickEventArgs.Position);
                            }
                            listView.PostDelayed(() => listView.SetSelectionFromTop(itemClickEventArgs.Position, topOffest),
                                                 300);
                        }, 200);
                }
            }
        }

        public void OnSearch(string text)
        {
            // new Handler() binds to the calling thread's looper, so this must be called from a
            // thread that has one, such as the UI thread where TextChanged fires.
            var handler = new Handler();
            handler.PostDelayed(() => new SearchAction(this, text).Search(), 300);
        }

        public bool IsRowSelected()
        {
            // A SelectedIndex of -1 means no row is expanded. Before the adapter exists, the
            // method reports false.
            return servicesListadapter == null ? false : servicesListadapter.SelectedIndex != -1;
        }

        public void CollapseSelected()
        {
            if (servicesListadapter != null)
            {
                if (servicesListadapter.SelectedIndex != -1)
                {
                    servicesListadapter.SelectedIndex = -1;
                    ((SlideExpandableListAdapter)servicesSectionAdapter.LinkedAdapter).collapseLastOpen();
                    servicesListadapter.NotifyDataSetChanged();
                    servicesSectionAdapter.NotifyDataSetChanged();
                }
            }
        }

        public void OnTabChanged()
        {
            if (servicesListadapter != null)
            {
                if (servicesListadapter.SelectedIndex != -1)
                {
                    servicesListadapter.SelectedIndex = -1;
                    ((SlideExpandableListAdapter)servicesSectionAdapter.LinkedAdapter).collapseLastOpen();
                    servicesListadapter.NotifyDataSetChanged();
                    servicesSectionAdapter.NotifyDataSetChanged();
                }
            }
        }

        public void Update()
        {
            // A null repository result becomes an empty array. OfType drops null entries and
            // anything that does not implement IServicesModel.
            AllHotels = (hotelRepository.GetHotels() ?? new HotelDto[0]).OfType<IServicesModel>().ToArray();
            AllTaxy = (taxiRepository.GetTaxies() ?? new TaxiDto[0]).OfType<IServicesModel>().ToArray();
            RunUpdateModelTask();
        }

        private void AddServiceItem(IServicesModel service, List<SectionListItem> serviceItems)
        {
            // Anything that is not a HotelDto gets the taxi icon and the taxi label.
            int drawableImageResource = service is HotelDto ? Resource.Drawable.service_service_icon : Resource.Drawable.service_car_icon;
            string serviceName = service is HotelDto ? Resources.GetString(Resource.String.txt_section_list_service_hotel) : Resources.GetString(Resource.String.txt_section_list_service_taxi);
            serviceItems.Add(new SectionListItem(service, serviceName, drawableImageResource));
        }

        /// <summary>
        /// Matches case-insensitively as a substring of the name, phone, description or code, with
        /// null fields treated as empty. For example, the filter "ab" matches code "XABC". An empty
        /// filter returns the same array unchanged.
        /// </summary>
        private IServicesModel[] ApplyTextFilter(IServicesModel[] services)
        {
            if (!string.IsNullOrEmpty(filterText))
            {
                return services.Where(
                    x =>
                    {
                        string filter = filterText.ToLowerInvariant();
                        string name = x.Name ?? string.Empty;
                        string phone = x.Phone ?? string.Empty;
                        string description = x.Description ?? string.Empty;
                        string code = x.Code ?? string.Empty;

                        return name.ToLowerInvariant().Contains(filter) ||
                            phone.ToLowerInvariant().Contains(filter) ||
                            description.ToLowerInvariant().Contains(filter) ||
                            code.ToLowerInvariant().Contains(filter);
                    }).ToArray();
            }
            return services;
        }

        /// <summary>
        /// Ignored until the first rebuild has created the adapters. The first section is shown
        /// again once banners exist; hiding it happens only in UpdateListValues.
        /// </summary>
        private void BannerRepositoryUpdateEnded(object sender, EventArgs e)
        {
            if (servicesListadapter != null)
            {
                Activity.RunOnUiThread
                    (
                    () =>
                    {
                        if (bannerRepository.GetBanners() != null && bannerRepository.GetBanners().Length > 0)
                        {
                            servicesSectionAdapter.HideFirstSection(false);
                        }
                        servicesListadapter.UpdateBanners();
                    }
                    );
            }
        }

        private bool IsSection(int position)
        {
            return servicesSectionAdapter.IsSection(position);
        }

        /// <summary>
        /// Exceptions raised while handling a click are reported to the tracker rather than
        /// propagated.
        /// </summary>
        private void ListViewOnItemClick(object sender, AdapterView.ItemClickEventArgs itemClickEventArgs)
        {
            if (!servicesSectionAdapter.IsSection(itemClickEventArgs.Position))
            {
                try
                {
                    OnItemClick((SectionListView)sender, itemClickEventArgs);
                }
                catch (System.Exception ex)
                {
                    tracker.TrackException(true, ex);
                }
            }
        }

        private void OnAddToFaforites(IServicesModel service)
        {
            // SwitchService toggles membership of the code in the favourites.
            favoritesRepository.SwitchService(service.Code);
            // Read after switching: a service now in the favourites was just added.
            string action = favoritesRepository.ServicesFavorites.Contains(service.Code) ? "add to " : "del from ";
            tracker.TrackEvent("Airport service", "Airport service " + action + " favorites ", service.Code, 0);
        }

        /// <summary>
        /// Any change to hotels, taxis or favourites reloads the full snapshots and rebuilds the
        /// list.
        /// </summary>
        private void RepositoryUpdateEnded(object sender, EventArgs e)
        {
            Update();
        }

        private void RunUpdateModelTask()
        {
            // The rebuild is posted to the UI thread because it touches adapters and views.
            // Failures are tracked, not thrown.
            Activity.RunOnUiThread(
                () =>
                {
                    try
                    {
                        UpdateModel();
                        UpdateListValues();
                    }
                    catch (System.Exception ex)
                    {
                        tracker.TrackException(true, ex);
                    }
                });
        }

        private void UpdateListValues()
        {
            // On the first run the adapters are wired to the list view. 300 ms later the first
            // section is hidden if the banner repository has no banners.
            if (servicesSectionAdapter == null)
            {
                servicesSectionAdapter = new SectionListAdapter(Activity,
                                                                  new SlideExpandableListAdapter(servicesListadapter));
                servicesSectionAdapter.SetOnItemClickListener(servicesListadapter);
                var listView = (ListView)View.FindViewById(Resource.Id.listOfStoresSmallCards);
                listView.Adapter = servicesSectionAdapter;
                listView.ItemClick += ListViewOnItemClick;
                listView.PostDelayed(() =>
                                       {
                                           if ((bannerRepository.GetBanners() == null || bannerRepository.GetBanners().Length == 0))
                                           {
                                               servicesSectionAdapter.HideFirstSection(true);
                                           }
                                       }, 300);
            }
            else
            {
                // On later runs UpdateModel has already swapped the inner adapter's items, so both
                // adapters only need to be notified.
                servicesListadapter.NotifyDataSetChanged();
                servicesSectionAdapter.NotifyDataSetChanged();
            }
        }

        private void UpdateModel()
        {
            // Before the first Update the snapshots are null, so empty arrays are used instead.
            IServicesModel[] hotels = AllHotels ?? new HotelDto[] { };
            IServicesModel[] taxy = AllTaxy ?? new TaxiDto[] { };
            hotels = ApplyTextFilter(hotels);
            // Ordering uses the default string comparer, which places null names first.
            hotels = hotels.OrderBy(x => x.Name).ToArray();
            taxy = ApplyTextFilter(taxy);
            taxy = taxy.OrderBy(x => x.Name).ToArray();
            var serviceItems = new List<SectionListItem>();
            // The final order is the "all" row, then taxis by name, then hotels by name. For
            // example, taxis "B" and "A" with hotel "C" give [All, A, B, C].
            serviceItems.Add(new SectionListItem(new Actions(), Resources.GetString(Resource.String.txt_section_list_service_all), Resource.Drawable.service_all_service_icon));
            foreach (IServicesModel t in taxy)
            {
                AddServiceItem(t, serviceItems);
            }
            foreach (IServicesModel t in hotels)
            {
                AddServiceItem(t, serviceItems);
            }
            // The FavoriteClick handler and the repositories are attached only when the adapter is
            // created. Later runs just replace its items, so the handler is never added twice.
            if (servicesListadapter == null)
            {
                servicesListadapter = new ServicesInfoAdapter(Activity, Resource.Layout.ServicesTableInfoListRow,
                                                                serviceItems,
                                                                favoritesRepository.ServicesFavorites, true);
                servicesListadapter.FavoriteClick +=
                    (sender, args) => OnAddToFaforites(args.Service);
                servicesListadapter.BannerRepository = bannerRepository;
                servicesListadapter.SiteRepository = siteRepository;
                servicesListadapter.Tracker = tracker;
            }
            else
            {
                servicesListadapter.UpdateItems(serviceItems, favoritesRepository.ServicesFavorites);
            }
        }

        private void UpdateNetworkState()
        {
            Activity.RunOnUiThread(() => WarningVisibility(networkManager.NetworkState.HasFlag(NetworkStateTypes.Error)));
        }

        private void UpdateNetworkStateHandler(object sender, EventArgs e)
        {
            UpdateNetworkState();
        }

        /// <summary>
        /// A Localization flag selects the locality message; otherwise the wifi message is used.
        /// Setting Gone on hide means the banner takes no layout space.
        /// </summary>
        private void WarningVisibility(bool visible)
        {
            View info = View.FindViewById(Resource.Id.warningMessage);
            if (visible)
            {
                var textString = new System.Text.StringBuilder();
                textString.Append(
                    networkManager.NetworkState.HasFlag(NetworkStateTypes.Localization)
                        ? Resources.GetString(Resource.String.txt_network_notification_locality)
                        : Resources.GetString(Resource.String.txt_network_notification_wifi));
                var warning = (TextView)View.FindViewById(Resource.Id.warningMessageText);
                warning.Text = textString.ToString();
                info.Visibility = ViewStates.Visible;
            }
            else
            {
                info.Visibility = ViewStates.Gone;
            }
        }
    }
}
