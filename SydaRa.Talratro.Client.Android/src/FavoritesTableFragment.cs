/*
 * Shows a searchable, sectioned list of the user's favourite flights (departures and arrivals) and
 * airport services (hotels and taxis). OnAppear subscribes one handler to the repository update
 * events, and each event calls Update. Update keeps only the items whose code or id is in the
 * favourites repository, then RunUpdateModelTask moves to the UI thread. There the search text
 * filters and sorts the items, and the adapters are built once or refreshed in place. The first
 * build wraps a FavoritesAdapter (flight adapter plus service adapter) in a
 * SlideExpandableListAdapter and a SectionListAdapter, and attaches that to the list view.
 * OnDisappear collapses any open row and removes the same handlers OnAppear added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Android.OS;
using Android.Support.V4.App;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using SydaRa.Talratro.Client.Core.Business.Model;
using SydaRa.Talratro.Client.Core.ServiceAccess.Dictionary;
using SydaRa.Talratro.Client.Core.ServiceAccess.Interfaces;
using HtmlAgilityPack;
using CommonServiceLocator;
using SydaRa.Talratro.Client.Core.DataAccess.Interfaces;
using SydaRa.Talratro.Client.Core.Crosscutting.Analytics.Interfaces;

namespace SydaRa.Talratro.Client.Android
{
    /// <summary>
    /// Both favoritesListadapter and favoritesSectionAdapter stay null until the first model
    /// update, so every method that uses them either checks for null or runs only after that
    /// update.
    /// </summary>
    public class FavoritesTableFragment : Fragment, ITabFragment
    {
        /// <summary>
        /// All dependencies come from the service locator in the constructor; the favourites
        /// repository supplies the service codes and flight ids that Update uses to pick items from
        /// the other repositories.
        /// </summary>
        private readonly IFavoritesRepository favoritesRepository;
        private readonly IFlightsRepository flightRepository;

        private readonly IHotelRepository hotelRepository;
        private readonly INetworkStateManager networkManager;
        private readonly ITaxiRepository taxiRepository;

        /// <summary>
        /// Receives screen views, open and favourite-toggle events, and any exception caught in the
        /// UI callbacks.
        /// </summary>
        private readonly IAnalyticsTracker tracker;
        /// <summary>
        /// Built by the first UpdateModel and reused afterwards; its SelectedIndex is -1 when no
        /// row is expanded.
        /// </summary>
        private FavoritesAdapter favoritesListadapter;
        /// <summary>
        /// Built by the first UpdateListValues; ExpandFlight keeps retrying while this is still
        /// null.
        /// </summary>
        private SectionListAdapter favoritesSectionAdapter;
        /// <summary>
        /// Latest search box text; null or empty means no filtering, and it also decides which
        /// empty-state message is shown.
        /// </summary>
        private string filterText;

        /// <summary>
        /// Holds at most one progress dialog from a flight favourite toggle; a new toggle dismisses
        /// the old dialog, and the toggle's callbacks set this back to null.
        /// </summary>
        private ProgressHUD progressHud;

        /// <summary>
        /// The service locator must be configured before this fragment is constructed, because
        /// every dependency is resolved here.
        /// </summary>
        public FavoritesTableFragment()
        {
            hotelRepository = ServiceLocator.Current.GetInstance<IHotelRepository>();
            taxiRepository = ServiceLocator.Current.GetInstance<ITaxiRepository>();
            flightRepository = ServiceLocator.Current.GetInstance<IFlightsRepository>();
            favoritesRepository = ServiceLocator.Current.GetInstance<IFavoritesRepository>();
            networkManager = ServiceLocator.Current.GetInstance<INetworkStateManager>();
            tracker = ServiceLocator.Current.GetInstance<IAnalyticsTracker>();
        }

        /// <summary>
        /// True from OnAppear until OnDisappear.
        /// </summary>
        public bool IsActive { get; private set; }

        /// <summary>
        /// Favourite subsets set by Update before any text filtering; UpdateModel treats a null
        /// array as empty.
        /// </summary>
        private FlightDetailsArrivalDto[] AllArrivals { get; set; }
        private FlightDetailsDepartureDto[] AllDepartures { get; set; }
        private HotelDto[] AllHotels { get; set; }
        private TaxiDto[] AllTaxies { get; set; }


        /// <summary>
        /// Scrolls to the row of the flight with the given id and expands it, retrying through
        /// delayed posts until the adapter exists and the list has rendered children.
        /// </summary>
        public void ExpandFlight(string fligthId)
        {
            var favoritesListView = (ListView) View.FindViewById(Resource.Id.favoritesListView);

            // The adapter is created asynchronously on the UI thread, so this re-posts itself
            // every 300 ms until that has happened.
            if (favoritesSectionAdapter == null)
            {
                favoritesListView.PostDelayed(() => ExpandFlight(fligthId), 300);
                return;
            }

            // Positions here include section headers, because they index the section adapter that
            // backs the list view; each Java item is disposed after inspection.
            for (var i = 0; i < favoritesSectionAdapter.Count; i++)
            {
                using (var item = favoritesSectionAdapter.GetItem(i))
                {
                    // Rows that do not convert to a SectionListItem, or that hold a non-flight
                    // item, give null and are skipped.
                    var sectionListItem = JavaConverter.FromJavaObjectSafe<SectionListItem>(item);
                    var itemModel = sectionListItem == null ? null : sectionListItem.Item as FlightDetailsDto;
                    if (itemModel != null && itemModel.Id.Equals(fligthId))
                    {
                        // The match is found but no child views are laid out yet, so the whole
                        // search is retried after 500 ms.
                        if (favoritesListView.ChildCount == 0)
                        {
                            favoritesListView.PostDelayed(() => ExpandFlight(fligthId), 500); //lazy rendering fix
                        }
                        else
                        {
                            // Selecting first brings the row on screen; 1000 ms later the row's
                            // child view is found as i minus the first visible position and passed
                            // to OnItemClick as a synthetic tap, which expands it.
                            favoritesListView.SetSelection(i);

                            favoritesListView.PostDelayed(
                                () =>
                                {
                                    try
                                    {
                                        var firstVisiblePosition = favoritesListView.FirstVisiblePosition;
                                        View child = favoritesListView.GetChildAt(i - firstVisiblePosition);
                                        long id = favoritesListView.GetItemIdAtPosition(i);
                                        OnItemClick((SectionListView) favoritesListView,
                                            new AdapterView.ItemClickEventArgs(favoritesListView, child, i, id));
                                    }
                                    catch (Exception e)
                                    {
                                        tracker.TrackException(true, e);
                                    }
                                }, 1000);
                        }
                        // Only the first row with a matching id is handled.
                        break;
                    }
                }
            }
        }

        public EditText GetSearchField()
        {
            return (EditText) View.FindViewById(Resource.Id.f_favorites_search_box);
        }

        /// <summary>
        /// Subscribes the same handler to all five update events, then refreshes the network
        /// warning and the list at once so the screen reflects current data without waiting for an
        /// event.
        /// </summary>
        public void OnAppear()
        {
            IsActive = true;
            hotelRepository.UpdateEnded += RepositoryUpdateEnded;
            taxiRepository.UpdateEnded += RepositoryUpdateEnded;
            flightRepository.UpdateEnded += RepositoryUpdateEnded;
            favoritesRepository.ServicesFavoritesUpdated += RepositoryUpdateEnded;
            favoritesRepository.FlightsFavoritesUpdated += RepositoryUpdateEnded;

            networkManager.StateChanged += UpdateNetworkStateHandler;

            tracker.TrackScreen("Favorites");

            UpdateNetworkState();
            Update();
        }

        /// <summary>
        /// Wires the search box, clear button and empty-state tap; the list adapter itself is
        /// attached later, by UpdateListValues.
        /// </summary>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View fragmentView = inflater.Inflate(Resource.Layout.PlanningTableForegroundFragment, container, false);

            var searchField = (EditText) fragmentView.FindViewById(Resource.Id.f_favorites_search_box);
            // Each change stores the text, shows the clear button only when the text is non-empty,
            // and schedules a delayed search for that exact text.
            searchField.TextChanged += (sender, args) =>
            {
                filterText = searchField.Text;
                fragmentView.FindViewById(Resource.Id.f_favorites_search_clear).Visibility =
                    !string.IsNullOrEmpty(filterText) ? ViewStates.Visible : ViewStates.Invisible;

                OnSearch(filterText);
            };

            // Tapping the empty-favourites message opens the tutorial; this assumes the host
            // activity is a TalratroActivity.
            fragmentView.FindViewById(Resource.Id.f_favorites_empty_message).Click += (sender, e) => ((TalratroActivity)Activity).ShowTutorial(true);

            // The clear button starts hidden; the TextChanged handler shows it once text is
            // present.
            fragmentView.FindViewById(Resource.Id.f_favorites_search_clear).Visibility = ViewStates.Invisible;
            // Setting the text to empty also raises TextChanged, so the visibility and search
            // steps below run through that handler as well.
            fragmentView.FindViewById(Resource.Id.f_favorites_search_clear).Click += (sender, args) =>
            {
                ((EditText) fragmentView.FindViewById(Resource.Id.f_favorites_search_box)).Text = string.Empty;
                fragmentView.FindViewById(Resource.Id.f_favorites_search_clear).Visibility = ViewStates.Invisible;
                filterText = searchField.Text;
                OnSearch(filterText);
            };

            return fragmentView;
        }

        /// <summary>
        /// Collapses any open row while the adapters are still reachable, then removes exactly the
        /// handlers OnAppear added; removing a handler that was never added has no effect.
        /// </summary>
        public void OnDisappear()
        {
            IsActive = false;
            OnTabChanged();
            hotelRepository.UpdateEnded -= RepositoryUpdateEnded;
            taxiRepository.UpdateEnded -= RepositoryUpdateEnded;
            flightRepository.UpdateEnded -= RepositoryUpdateEnded;
            favoritesRepository.ServicesFavoritesUpdated -= RepositoryUpdateEnded;
            favoritesRepository.FlightsFavoritesUpdated -= RepositoryUpdateEnded;
            networkManager.StateChanged -= UpdateNetworkStateHandler;
        }

        /// <summary>
        /// Handles a tap on a non-header row: it may first scroll an expanded row at the top out of
        /// the way, lets the section adapter toggle the tapped row, tracks openings, then scrolls
        /// the tapped row to just below the top.
        /// </summary>
        public void OnItemClick(SectionListView listView, AdapterView.ItemClickEventArgs itemClickEventArgs)
        {
            if (!IsSection(itemClickEventArgs.Position))
            {
                // Sizes are given in dp and converted to pixels for the screen density; at density
                // 2.0 the 62 dp header is 124 px and the 22 dp offset is 44 px.
                var headerHeight = (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, 62, Resources.DisplayMetrics);

                var topOffest = (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, 22, Resources.DisplayMetrics);

                var doScrollToSelectedElement = true;

                // The first visible child's view holder type shows whether it is a flight or a
                // service row, and a visible detail container means an expanded row sits at the
                // top.
                var view = listView.GetChildAt(0);

                var doScrollToChild = false;

                if (view != null)
                {
                    var tag = view.Tag as FlightInfoAdapter.ListItemViewHolder;
                    if (tag != null)
                    {
                        doScrollToChild = (tag.FlightInfoContainer.Visibility == ViewStates.Visible);
                    }
                    else
                    {
                        var viewHolder = view.Tag as ServicesInfoAdapter.ListItemViewHolder;
                        if (viewHolder != null)
                        {
                            doScrollToChild = (viewHolder.ServiceInfoContainer.Visibility == ViewStates.Visible);
                        }
                    }
                }

                if (doScrollToChild)
                {
                    var top = view.Top;

                    // Worked example at density 2.0 with the child's top at -200: delta = -200 +
                    // 124 - 44 = -120, so the list scrolls by -120 px over 330 ms and the later
                    // scroll to the tapped row is skipped.
                    var delta = top + headerHeight - topOffest;

                    if (delta < 0)
                    {
                        listView.SmoothScrollBy(delta, 330);

                        doScrollToSelectedElement = false;
                    }
                }

                // This call toggles the row open or closed and updates
                // favoritesListadapter.SelectedIndex, which the check below reads.
                favoritesSectionAdapter.OnItemClick(listView, itemClickEventArgs.View, itemClickEventArgs.Position,
                    itemClickEventArgs.Id);

                // The section adapter's click has just toggled the selection; an index equal to the
                // tapped row here means the tap opened it rather than closed it, so only openings
                // are tracked.
                if (favoritesListadapter.SelectedIndex == favoritesSectionAdapter.GetLinkedPosition(itemClickEventArgs.Position))
                {
                    // A service item gives a service event; any other item is cast to a flight,
                    // and its departure or arrival type becomes the event category.
                    using (var item = favoritesSectionAdapter.GetItem(itemClickEventArgs.Position))
                    {
                        var sectionListItem = JavaConverter.FromJavaObject<SectionListItem>(item);
                        var service = sectionListItem.Item as IServicesModel;

                        if (service != null)
                        {
                            tracker.TrackEvent("Airport service", "Airport service detail form open ", service.Name, 0);
                        }
                        else
                        {
                            var flight = (FlightDetailsDto) sectionListItem.Item;
                            var type = flight is FlightDetailsDepartureDto ? "Departure flight" : "Arrival flight";

                            tracker.TrackEvent(type, type + " detail form open", flight.DepartureAirport + " " + flight.FlightNo, 0);
                        }
                    }
                }

                // After 200 ms a visible tapped row is scrolled by its top minus (list top +
                // offset); for example list top 0, offset 44 and item top 300 gives a 256 px
                // scroll. A row off screen is scrolled into view instead.
                if (doScrollToSelectedElement)
                {
                    listView.PostDelayed(() =>
                    {
                        var firstVisiblePosition = listView.FirstVisiblePosition;
                        var relativePosition = itemClickEventArgs.Position - firstVisiblePosition;

                        if (relativePosition >= 0 && listView.ChildCount > relativePosition)
                        {
                            var groupTop = listView.Top + topOffest;
                            var itemTop = listView.GetChildAt(itemClickEventArgs.Position - firstVisiblePosition).Top;

                            listView.SmoothScrollBy(itemTop - groupTop, 300);
                        }
                        else
                        {
                            listView.SmoothScrollToPosition(itemClickEventArgs.Position);
                        }

                        // 300 ms later the row is pinned exactly the offset below the top,
                        // whatever the smooth scroll reached.
                        listView.PostDelayed(
                            () => listView.SetSelectionFromTop(itemClickEventArgs.Position, topOffest), 300);
                    }, 200);
                }
            }
        }

        /// <summary>
        /// Each keystroke posts a SearchAction 500 ms later on the calling thread's looper; it
        /// refreshes only if the box still holds the same text, so typing "a" then "ab" quickly
        /// runs one refresh, for "ab".
        /// </summary>
        public void OnSearch(string text)
        {
            var h = new Handler();
            h.PostDelayed(() => new SearchAction(this, text).Search(), 500);
        }

        /// <summary>
        /// Reports whether any row is expanded; it is false before the adapters exist.
        /// </summary>
        public bool IsRowSelected()
        {
            if (favoritesListadapter == null)
                return false;

            return (favoritesListadapter.SelectedIndex != -1);
        }

        /// <summary>
        /// Clears the selection, collapses the row the slide adapter has open, and notifies both
        /// adapters so the views redraw collapsed.
        /// </summary>
        public void CollapseSelected()
        {
            if (favoritesListadapter != null && favoritesListadapter.SelectedIndex != -1)
            {
                favoritesListadapter.SelectedIndex = -1;
                ((SlideExpandableListAdapter) favoritesSectionAdapter.LinkedAdapter).collapseLastOpen();
                favoritesListadapter.NotifyDataSetChanged();
                favoritesSectionAdapter.NotifyDataSetChanged();
            }
        }

        /// <summary>
        /// Performs the same reset as CollapseSelected; OnDisappear calls it so the tab is left
        /// with no row open.
        /// </summary>
        public void OnTabChanged()
        {
            if (favoritesListadapter != null && favoritesListadapter.SelectedIndex != -1)
            {
                favoritesListadapter.SelectedIndex = -1;
                ((SlideExpandableListAdapter) favoritesSectionAdapter.LinkedAdapter).collapseLastOpen();
                favoritesListadapter.NotifyDataSetChanged();
                favoritesSectionAdapter.NotifyDataSetChanged();
            }            
        }

        /// <summary>
        /// Service codes are matched against both hotels and taxis, and flight ids against both
        /// departures and arrivals; for example, hotels H1 and H2 with favourite codes [H2, T5]
        /// give AllHotels = [H2]. A null result from a repository counts as empty.
        /// </summary>
        public void Update()
        {
            var services = favoritesRepository.ServicesFavorites;
            var flights = favoritesRepository.FlightFavorites;

            var all = hotelRepository.GetHotels() ?? new HotelDto[0];
            AllHotels =
                all.Where(x => services.Any(y => y == x.Code))
                    .ToArray();

            var allTaxi = taxiRepository.GetTaxies() ?? new TaxiDto[0];
            AllTaxies =
                allTaxi.Where(x => services.Any(y => y == x.Code))
                    .ToArray();

            var allDepartures = flightRepository.GetFlightsByType<FlightDetailsDepartureDto>() ??
                                new FlightDetailsDepartureDto[0];
            AllDepartures =
                allDepartures.Where(x => flights.Any(y => y == x.Id))
                    .ToArray();

            var allArrivals = flightRepository.GetFlightsByType<FlightDetailsArrivalDto>() ??
                              new FlightDetailsArrivalDto[0];
            AllArrivals =
                allArrivals.Where(x => flights.Any(y => y == x.Id))
                    .ToArray();

            // The filtering, sorting and adapter work are posted to the UI thread, because they
            // create adapters and touch views.
            RunUpdateModelTask();
        }

        /// <summary>
        /// Any flight that is not a departure gets the arrival icon and label.
        /// </summary>
        private void AddFlightItem(FlightDetailsDto flight, List<SectionListItem> flightItems)
        {
            var icon = flight is FlightDetailsDepartureDto ? Resource.Drawable.airplane2 : Resource.Drawable.arrival;
            string type = flight is FlightDetailsDepartureDto ? Resources.GetString(Resource.String.Goes) : Resources.GetString(Resource.String.Arrive);
            flightItems.Add(new SectionListItem(flight, type, icon));
        }

        /// <summary>
        /// Any service that is not a hotel gets the taxi icon and label.
        /// </summary>
        private void AddServiceItem(IServicesModel service, List<SectionListItem> serviceItems)
        {
            var icon = service is HotelDto ? Resource.Drawable.bed2 : Resource.Drawable.taxi3;
            string type = service is HotelDto ? Resources.GetString(Resource.String.Hotel) : Resources.GetString(Resource.String.Taxi);
            serviceItems.Add(new SectionListItem(service, type, icon));
        }

        /// <summary>
        /// A row matches when its lowercased name, phone, description or code contains the
        /// lowercased filter text; null fields count as empty, so filter "Air" keeps a taxi named
        /// "Airport Cab". An empty filter returns the input array unchanged.
        /// </summary>
        private T[] ApplyServicesTextFilter<T>(T[] services) where T : IServicesModel
        {
            if (!string.IsNullOrEmpty(filterText))
            {
                services = services.Where(x =>
                    {
                        var lowerText = filterText.ToLowerInvariant();

                        var xTitle = x.Name ?? string.Empty;
                        var xPhone = x.Phone ?? string.Empty;
                        var xDescription = x.Description ?? string.Empty;
                        var xCode = x.Code ?? string.Empty;

                        return xTitle.ToLowerInvariant().Contains(lowerText) ||
                               xPhone.ToLowerInvariant().Contains(lowerText) ||
                               xDescription.ToLowerInvariant().Contains(lowerText) ||
                               xCode.ToLowerInvariant().Contains(lowerText);
                    }).ToArray();
            }

            return services;
        }

        /// <summary>
        /// Matches the filter text against the flight number, both airports, the airline and the
        /// scheduled date title; an empty filter returns the input array unchanged.
        /// </summary>
        private T[] ApplyTextFilter<T>(T[] flights) where T : FlightDetailsDto
        {
            if (!string.IsNullOrEmpty(filterText))
            {
                flights = flights.Where(x =>
                    {
                        var lowerText = filterText.ToLowerInvariant();

                        var xFlightNo = x.FlightNo ?? string.Empty;
                        var xArrivalAirport = x.ArrivalAirport ?? string.Empty;
                        var xDepartureAirport = x.DepartureAirport ?? string.Empty;
                        var xAirline = x.Airline ?? string.Empty;

                        return xFlightNo.ToLowerInvariant().Contains(lowerText) ||
                               xArrivalAirport.ToLowerInvariant().Contains(lowerText) ||
                               xDepartureAirport.ToLowerInvariant().Contains(lowerText) ||
                               xAirline.ToLowerInvariant().Contains(lowerText) ||
                               x.ScheduledDateTitle.Contains(lowerText);
                    }).ToArray();
            }

            return flights;
        }

        /// <summary>
        /// Shown only when there is no filter and nothing is listed; CheckNoResults uses the
        /// opposite filter condition, so the two messages are never both visible.
        /// </summary>
        private void CheckNoFavorites()
        {
            if (string.IsNullOrEmpty(filterText) && favoritesListadapter.Count == 0)
            {
                View.FindViewById(Resource.Id.f_favorites_empty_message).Visibility = ViewStates.Visible;
            }
            else
            {
                View.FindViewById(Resource.Id.f_favorites_empty_message).Visibility = ViewStates.Gone;
            }
        }

        /// <summary>
        /// Shown only when a filter is set and nothing matched it.
        /// </summary>
        private void CheckNoResults()
        {
            if (!string.IsNullOrEmpty(filterText) && favoritesListadapter.Count == 0)
            {
                View.FindViewById(Resource.Id.f_favorites_filtered_empty_message).Visibility = ViewStates.Visible;
            }
            else
            {
                View.FindViewById(Resource.Id.f_favorites_filtered_empty_message).Visibility = ViewStates.Gone;
            }
        }

        private bool IsSection(int position)
        {
            return favoritesSectionAdapter.IsSection(position);
        }

        /// <summary>
        /// Header taps are ignored, and exceptions from the click handling are sent to the tracker
        /// rather than rethrown.
        /// </summary>
        private void ListViewOnItemClick(object sender, AdapterView.ItemClickEventArgs itemClickEventArgs)
        {
            if (favoritesSectionAdapter.IsSection(itemClickEventArgs.Position))
                return;

            try
            {
                OnItemClick((SectionListView) sender, itemClickEventArgs);
            }
            catch (Exception e)
            {
                tracker.TrackException(true, e);
            }
        }

        /// <summary>
        /// Toggles a flight's favourite state and shows a progress dialog until the repository
        /// calls back; the first callback dismisses it with success and the second with failure,
        /// both on the UI thread.
        /// </summary>
        private void OnFlightAddToFaforites(FlightDetailsDto fligth)
        {
            if (progressHud != null)
                progressHud.Dismiss();

            progressHud = ProgressHUD.showDialog(Activity, string.Empty, true, true);

            var type = fligth is FlightDetailsDepartureDto ? "Departure flight" : "Arrival flight";

            // Read before SwitchFlight, so a flight that is currently a favourite is tracked as
            // removed.
            var state = favoritesRepository.IsFlightInFavorites(fligth.Id) ? "del from " : "add to ";

            tracker.TrackEvent(type, type + " " + state + " favorites", fligth.DepartureAirport + " " + fligth.FlightNo, 0);

            // Clears the expanded row index before the favourites change and the refresh that
            // follows it.
            favoritesListadapter.SelectedIndex = -1;
            favoritesRepository.SwitchFlight(fligth.Id, () => Activity.RunOnUiThread(() =>
            {
                if (progressHud != null)
                {
                    progressHud.DismissWithStatus(true);
                    progressHud = null;
                }
            }), () => Activity.RunOnUiThread(() =>
            {
                if (progressHud != null)
                {
                    progressHud.DismissWithStatus(false);
                    progressHud = null;
                }
            }));
        }

        /// <summary>
        /// Unlike flights, services are toggled without a progress dialog or callbacks.
        /// </summary>
        private void OnServiceAddToFaforites(IServicesModel service)
        {
            favoritesRepository.SwitchService(service.Code);

            // Read after SwitchService: a service now in the favourites was just added.
            var state = favoritesRepository.ServicesFavorites.Contains(service.Code) ? "add to " : "del from ";

            tracker.TrackEvent("Airport service", "Airport service " + state + " favorites ", service.Code, 0);
        }

        /// <summary>
        /// One handler serves all five repository events, and each of them triggers a full Update.
        /// </summary>
        private void RepositoryUpdateEnded(object sender, EventArgs e)
        {
            Update();
        }

        /// <summary>
        /// Requires the fragment to be attached, because Activity is used to reach the UI thread;
        /// exceptions from the model or list update are tracked instead of thrown.
        /// </summary>
        private void RunUpdateModelTask()
        {
            Activity.RunOnUiThread(() =>
            {
                try
                {
                    UpdateModel();
                    UpdateListValues();
                }
                catch (Exception e)
                {
                    tracker.TrackException(true, e);
                }
            });
        }

        /// <summary>
        /// UpdateModel must run first so that favoritesListadapter exists. The first call builds
        /// the adapter chain and attaches it to the list view with the click handler; later calls
        /// only notify both adapters.
        /// </summary>
        private void UpdateListValues()
        {
            if (favoritesSectionAdapter == null)
            {
                favoritesSectionAdapter = new SectionListAdapter(Activity, new SlideExpandableListAdapter(favoritesListadapter));
                favoritesSectionAdapter.SetOnItemClickListener(favoritesListadapter);
                var favoritesListView = (ListView) View.FindViewById(Resource.Id.favoritesListView);
                favoritesListView.Adapter = favoritesSectionAdapter;
                favoritesListView.ItemClick += ListViewOnItemClick;
            }
            else
            {
                favoritesListadapter.NotifyDataSetChanged();
                favoritesSectionAdapter.NotifyDataSetChanged();
            }

            CheckNoResults();
            CheckNoFavorites();
        }

        /// <summary>
        /// Applies the text filter, then sorts services by name and flights by scheduled date.
        /// Departures are listed before arrivals and taxis before hotels.
        /// </summary>
        private void UpdateModel()
        {
            var departures = AllDepartures ?? new FlightDetailsDepartureDto[0];
            var arrivals = AllArrivals ?? new FlightDetailsArrivalDto[0];
            var hotels = AllHotels ?? new HotelDto[0];
            var taxies = AllTaxies ?? new TaxiDto[0];

            hotels = ApplyServicesTextFilter(hotels);
            hotels = hotels.OrderBy(x => x.Name).ToArray();

            taxies = ApplyServicesTextFilter(taxies);
            taxies = taxies.OrderBy(x => x.Name).ToArray();

            departures = ApplyTextFilter(departures);
            departures = departures.OrderBy(x => x.ScheduledDate).ToArray();

            arrivals = ApplyTextFilter(arrivals);
            arrivals = arrivals.OrderBy(x => x.ScheduledDate).ToArray();

            var flightItems = new List<SectionListItem>();

            foreach (var departure in departures)
                AddFlightItem(departure, flightItems);
            foreach (var arrival in arrivals)
                AddFlightItem(arrival, flightItems);

            var serviceItems = new List<SectionListItem>();
            foreach (var taxi in taxies)
                AddServiceItem(taxi, serviceItems);
            foreach (var hotel in hotels)
                AddServiceItem(hotel, serviceItems);

            // Adapters and their favourite-click handlers are created only once, so the handlers
            // are never attached twice; later calls swap in new items and the current favourite
            // sets.
            if (favoritesListadapter == null)
            {
                var flightAdapter = new FlightInfoAdapter(Activity, Resource.Layout.FlightInfoListItemView, flightItems,
                    favoritesRepository.FlightFavorites);
                flightAdapter.FavoriteClick += (sender, args) => OnFlightAddToFaforites(args.Flight);

                var serviceAdapter = new ServicesInfoAdapter(Activity, Resource.Layout.ServiceInfoListItemView, serviceItems,
                    favoritesRepository.ServicesFavorites, false)
                {
                    Tracker = tracker
                };

                serviceAdapter.FavoriteClick += (sender, args) => OnServiceAddToFaforites(args.Service);

                favoritesListadapter = new FavoritesAdapter(flightAdapter, serviceAdapter);
            }
            else
            {
                favoritesListadapter.FlightsAdapter.UpdateItems(flightItems, favoritesRepository.FlightFavorites);
                favoritesListadapter.ServicesAdapter.UpdateItems(serviceItems, favoritesRepository.ServicesFavorites);
            }
        }

        /// <summary>
        /// The warning panel shows when the network state has the NoNetwork or the Unknown flag.
        /// </summary>
        private void UpdateNetworkState()
        {
            Activity.RunOnUiThread(() => WarningVisibility((networkManager.NetworkState.HasFlag(NetworkStateTypes.NoNetwork) ||
                                                            networkManager.NetworkState.HasFlag(NetworkStateTypes.Unknown))));
        }

        private void UpdateNetworkStateHandler(object sender, EventArgs e)
        {
            UpdateNetworkState();
        }

        /// <summary>
        /// Without the Available flag, the panel shows the internet-required text plus, when known,
        /// the flights repository's last update as time then day.month.year; with that flag it
        /// shows the no-results text instead.
        /// </summary>
        private void WarningVisibility(bool visible)
        {
            var root = View.FindViewById(Resource.Id.non_updated_info_panel);

            if (visible)
            {
                var text = new StringBuilder();

                if (!networkManager.NetworkState.HasFlag(NetworkStateTypes.Available))
                {
                    text.Append(Resources.GetString(Resource.String.internet_required));
                    if (flightRepository.LastModifiedDate != null)
                        text.AppendLine("\n" + Resources.GetString(Resource.String.internet_last_modified_date_title) + " " +
                                        flightRepository.LastModifiedDate.Value.ToString("HH:mm, dd.MM.yyyy"));
                }
                else
                {
                    text.Append(Resources.GetString(Resource.String.no_airport_results));
                }

                var textToShow = (TextView) View.FindViewById(Resource.Id.non_updated_message);
                textToShow.Text = text.ToString();

                root.Visibility = ViewStates.Visible;
            }
            else
            {
                root.Visibility = ViewStates.Gone;
            }
        }

        /// <summary>
        /// Captures the search text at the moment it was scheduled, for comparison when the delay
        /// ends.
        /// </summary>
        internal class SearchAction
        {
            private readonly FavoritesTableFragment parent;
            private readonly string text;

            public SearchAction(FavoritesTableFragment parent, string text)
            {
                this.text = text;
                this.parent = parent;
            }

            /// <summary>
            /// The comparison is exact and case-sensitive, so any edit made after scheduling makes
            /// this search do nothing; the search for the newer text refreshes instead.
            /// </summary>
            public void Search()
            {
                var currentText = ((EditText) parent.View.FindViewById(Resource.Id.f_favorites_search_box)).Text;

                if (text.Equals(currentText))
                {
                    parent.RunUpdateModelTask();
                }
            }
        }
    }
}
