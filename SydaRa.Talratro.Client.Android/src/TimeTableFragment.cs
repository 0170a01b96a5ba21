/*
 * Shows a departures and an arrivals timetable from a flights repository, filtered by terminal
 * buttons and a search field. Update copies the repository arrays into allDepartures and
 * allArrivals. RunUpdateModelTask then runs UpdateModel on the UI thread, which filters, sorts and
 * groups the flights into dated section items and finds each tab's current position.
 * UpdateListValues follows, pushing those results to the adapters and scrolling to the current
 * position. OnAppear attaches the repository, favorites and network handlers and OnDisappear
 * detaches them. Terminal taps, debounced search text and tab switches all feed into the same
 * update path, and analytics events are sent along the way.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Text;
using Android.Graphics;
using Android.OS;
using Android.Support.V4.App;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using SydaRa.Talratro.Client.Core.Business.Model;
using SydaRa.Talratro.Client.Core.DataAccess.Interfaces;
using SydaRa.Talratro.Client.Core.Crosscutting.Analytics.Interfaces;

using CommonServiceLocator;
using SydaRa.Talratro.Client.Core.ServiceAccess.Interfaces;
using SydaRa.Talratro.Client.Core.ServiceAccess.Dictionary;

namespace SydaRa.Talratro.Client.Android
{
    /// <summary>
    /// Most public members read View or the adapters built in OnCreateView, so they need the
    /// fragment's view to exist before they are called.
    /// </summary>
    public class TimeTableFragment : Fragment, ITabFragment
    {
        #region Fields

        /// <summary>
        /// All four services are resolved from the service locator in the constructor, so the
        /// locator must be configured before the fragment is instantiated.
        /// </summary>
        private readonly IFavoritesRepository favoritesRepository;
        private readonly INetworkStateManager networkManager;
        private readonly IFlightsRepository repository;
        private readonly IAnalyticsTracker tracker;

        /// <summary>
        /// Filled in OnCreate in the order yesterday, today, tomorrow; CreateFlightItem depends on
        /// that order by indexing it 0, 1 and 2.
        /// </summary>
        private readonly List<string> days = new List<string>();
        /// <summary>
        /// Terminal names of every flight that made it into a list; UpdateModel adds to it and
        /// nothing in this class removes entries.
        /// </summary>
        private readonly Collection<string> terminalFilters = new Collection<string>();

        /// <summary>
        /// Unfiltered snapshots from the last Update, so changing a filter rebuilds the lists
        /// without reading the repository again.
        /// </summary>
        private FlightDetailsArrivalDto[] allArrivals = new FlightDetailsArrivalDto[0];
        private FlightDetailsDepartureDto[] allDepartures = new FlightDetailsDepartureDto[0];
        
        /// <summary>
        /// Index of the last arrival item scheduled at or before the repository's last-modified
        /// time, or -1 when no such item exists; recomputed in UpdateModel.
        /// </summary>
        private int arrivalCurrentDatePosition;
        private SectionListAdapter arrivalsSectionAdapter;
        private FlightInfoAdapter arrivalsflightsListadapter;
        
        /// <summary>
        /// Used only for the "dd MMMM" part of section titles, with month names taken from string
        /// resources.
        /// </summary>
        private DateTimeFormatInfo dateFormatInfo;
        
        private int departureCurrentDatePosition;
        private FlightInfoAdapter departuresFlightsListadapter;
        private SectionListAdapter departuresSectionAdapter;

        /// <summary>
        /// Mirrors the search field; ApplyTextFilter writes the lowercased form back into it.
        /// </summary>
        private string filterText;
        /// <summary>
        /// True while the left segment (departures) is shown; starts true to match the segment
        /// selected in OnCreateView.
        /// </summary>
        private bool isDeparturesSelected = true;
        private DateTime? lastUpdateDate;
        private int listItemResource;
        /// <summary>
        /// Set whenever list content or filters change; UpdateListValues clears it only once both
        /// tabs have found a current position.
        /// </summary>
        private bool needScrollToCurrent;
        /// <summary>
        /// At most one progress dialog is kept; a new favorite click dismisses the previous one
        /// first.
        /// </summary>
        private ProgressHUD progressHud;
        /// <summary>
        /// Holds the text of the chosen terminal button; null or empty means no terminal filter.
        /// </summary>
        private string selectedTerminal;

        #endregion

        public TimeTableFragment()
        {
            repository = ServiceLocator.Current.GetInstance<IFlightsRepository>();
            favoritesRepository = ServiceLocator.Current.GetInstance<IFavoritesRepository>();
            networkManager = ServiceLocator.Current.GetInstance<INetworkStateManager>();
            tracker = ServiceLocator.Current.GetInstance<IAnalyticsTracker>();
        }

        /// <summary>
        /// True between OnAppear and OnDisappear.
        /// </summary>
        public bool IsActive { get; private set; }

        public EditText GetSearchField()
        {
            return View.FindViewById<EditText>(Resource.Id.timetable_search_field);
        }

        /// <summary>
        /// Forces the departures tab without running the segment click handler, so no row is
        /// collapsed, nothing scrolls and no screen is tracked. It then returns the first
        /// departures row taller than 30 dip whose top on screen is at or below minTop. It returns
        /// null when no row qualifies.
        /// </summary>
        public View GetVisibleListItem(int minTop)
        {
            var departuresListView = View.FindViewById<ListView>(Resource.Id.timetable_departure_list_view);
            if (!isDeparturesSelected)
            {
                isDeparturesSelected = true;
                var leftSegment = View.FindViewById<ViewGroup>(Resource.Id.timetable_flights_view_case_left);
                var rightSegment = View.FindViewById<ViewGroup>(Resource.Id.timetable_flights_view_case_right);
                leftSegment.Selected = true;
                rightSegment.Selected = false;
                View.FindViewById(Resource.Id.timetable_flights_departures_info).Visibility = ViewStates.Visible;
                View.FindViewById(Resource.Id.timetable_flights_arrivals_info).Visibility = ViewStates.Invisible;
            }

            View result = null;
            var loc = new int[2];
            // Converts 30 dip to pixels for the current screen; at a density of 2 this gives 60
            // px.
            var dp = (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, 30, Resources.DisplayMetrics);

            for (int i = 0; i < departuresListView.ChildCount; i++)
            {
                var child = departuresListView.GetChildAt(i);

                if (child != null && child.Height > dp)
                {
                    // loc[1] is the child's top edge in screen coordinates, so minTop must be a
                    // screen y value too.
                    child.GetLocationOnScreen(loc);
                    if (loc[1] >= minTop)
                    {
                        result = child;
                        break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// ResumeRefresh collapses any open rows first, then the handlers are attached. An
        /// immediate network check and Update follow, so the screen reflects current state without
        /// waiting for an event. Each call adds the handlers again and OnDisappear removes one
        /// copy, so the two calls should alternate.
        /// </summary>
        public void OnAppear()
        {
            IsActive = true;
            ResumeRefresh();

            repository.UpdateEnded += RepositoryUpdateEnded;
            favoritesRepository.FlightsFavoritesUpdated += RepositoryUpdateEnded;
            networkManager.StateChanged += UpdateNetworkStateHandler;
            UpdateNetworkState();
            Update();

            TrackCurrentScreen();
        }

        /// <summary>
        /// The null check keeps days from being filled twice if OnCreate runs again on the same
        /// instance, because fields survive that.
        /// </summary>
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            if (dateFormatInfo == null)
            {
                // .NET requires 13 month names, so the thirteenth entry is left empty.
                dateFormatInfo = new DateTimeFormatInfo
                {
                    MonthGenitiveNames = new[]
                    {
                        Resources.GetString(Resource.String.January),
                        Resources.GetString(Resource.String.February),
                        Resources.GetString(Resource.String.March),
                        Resources.GetString(Resource.String.April),
                        Resources.GetString(Resource.String.May),
                        Resources.GetString(Resource.String.June),
                        Resources.GetString(Resource.String.July),
                        Resources.GetString(Resource.String.August),
                        Resources.GetString(Resource.String.September),
                        Resources.GetString(Resource.String.October),
                        Resources.GetString(Resource.String.November),
                        Resources.GetString(Resource.String.December),
                        string.Empty
                    }
                };
                // Month names are set to the same array so that "MMMM" yields the resource names
                // whichever form the formatter picks.
                dateFormatInfo.MonthNames = dateFormatInfo.MonthGenitiveNames;

                days.Add(Resources.GetString(Resource.String.Yesterday));
                days.Add(Resources.GetString(Resource.String.Today));
                days.Add(Resources.GetString(Resource.String.Tomorrow));
            }
        }

        /// <summary>
        /// Both tabs get an empty FlightInfoAdapter wrapped in a SlideExpandableListAdapter, which
        /// is in turn wrapped in a SectionListAdapter. The section adapter maps list positions to
        /// item positions and receives clicks. Flights only arrive later, through UpdateModel.
        /// </summary>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var fragmentView = inflater.Inflate(Resource.Layout.Fragment_Timetable, container, false);
            listItemResource = Resource.Layout.Item_Flight_Base;

            var searchField = fragmentView.FindViewById<EditText>(Resource.Id.timetable_search_field);
            // Every keystroke updates filterText and the clear button. The list refresh itself is
            // deferred through OnSearch.
            searchField.TextChanged += (sender, args) => 
            {
                filterText = searchField.Text;
                fragmentView.FindViewById(Resource.Id.timetable_search_field_clear).Visibility = !string.IsNullOrEmpty(filterText) ? ViewStates.Visible : ViewStates.Invisible;
                OnSearch(filterText); 
            };
            // Hides the terminal panel while the search field has focus; UpdateListValues restores
            // it only when focus is gone.
            searchField.FocusChange += (sender, args) => 
            {
                fragmentView.FindViewById(Resource.Id.timetable_filter_panel).Visibility = args.HasFocus ? ViewStates.Gone : ViewStates.Visible;
            };

            fragmentView.FindViewById(Resource.Id.timetable_search_field_clear).Visibility = ViewStates.Invisible;
            // Resets the search and hides the keyboard. This casts the host activity, which throws
            // InvalidCastException if the host is another activity type.
            fragmentView.FindViewById(Resource.Id.timetable_search_field_clear).Click += (sender, args) => 
            {
                var search = fragmentView.FindViewById<EditText>(Resource.Id.timetable_search_field);
                search.Text = string.Empty;
                fragmentView.FindViewById(Resource.Id.timetable_search_field_clear).Visibility = ViewStates.Invisible;
                filterText = string.Empty;
                ((TalratroActivity)Activity).HideSoftKeyBoard(search);
                OnSearch(filterText);
            };
            
            var departuresListView = fragmentView.FindViewById<ListView>(Resource.Id.timetable_departure_list_view);
            var arrivalListView = fragmentView.FindViewById<ListView>(Resource.Id.timetable_arrival_list_view);
            departuresFlightsListadapter = new FlightInfoAdapter(Activity, listItemResource, new List<SectionListItem>(), favoritesRepository.FlightFavorites);
            departuresFlightsListadapter.FavoriteClick += (sender, args) => OnAddToFaforites((ImageView)sender, args.Flight);
            departuresSectionAdapter = new SectionListAdapter(Activity, new SlideExpandableListAdapter(departuresFlightsListadapter));
            departuresSectionAdapter.SetOnItemClickListener(departuresFlightsListadapter);
            needScrollToCurrent = true;
            departuresListView.Adapter = departuresSectionAdapter;
            // Clicks go through ListViewOnItemClick so that exceptions from OnItemClick are
            // reported instead of propagating.
            departuresListView.ItemClick += ListViewOnItemClick;

            arrivalsflightsListadapter = new FlightInfoAdapter(Activity, listItemResource, new List<SectionListItem>(), favoritesRepository.FlightFavorites);
            arrivalsflightsListadapter.FavoriteClick += (sender, args) => OnAddToFaforites((ImageView)sender, args.Flight);
            arrivalsSectionAdapter = new SectionListAdapter(Activity, new SlideExpandableListAdapter(arrivalsflightsListadapter));
            arrivalsSectionAdapter.SetOnItemClickListener(arrivalsflightsListadapter);
            needScrollToCurrent = true;
            arrivalListView.Adapter = arrivalsSectionAdapter;
            arrivalListView.ItemClick += ListViewOnItemClick;

            // Terminals are identified by each button's Text, which ApplyTerminalFilter compares
            // with flight.Terminal.
            var filters = new[]
            {
                fragmentView.FindViewById<TextView>(Resource.Id.timetable_terminal_filter_view_all),
                fragmentView.FindViewById<TextView>(Resource.Id.timetable_terminal_filter_view_a),
                fragmentView.FindViewById<TextView>(Resource.Id.timetable_terminal_filter_view_c),
                fragmentView.FindViewById<TextView>(Resource.Id.timetable_terminal_filter_view_d),
            };

            foreach (var selectedFilter in filters)
            {
                // Repaints all buttons with only the tapped one highlighted. A new terminal
                // becomes the filter, and a tap on the already chosen one un-highlights it and
                // clears the filter. For example, tapping the same button twice filters on its
                // terminal and then shows all flights again. The tracked count uses the current
                // tab's unfiltered array with only the terminal filter applied.
                selectedFilter.Click += (sender, args) => 
                {
                    foreach (var terminal in filters)
                    {
                        SetTerminalSelected(terminal, selectedFilter == terminal);
                    }

                    if (selectedTerminal != selectedFilter.Text)
                    {
                        selectedTerminal = selectedFilter.Text;

                        int countOfFlights = 0;
                        if (isDeparturesSelected)
                        {
                            countOfFlights += ApplyTerminalFilter(allDepartures).Length;
                        }
                        else
                        {
                            countOfFlights += ApplyTerminalFilter(allArrivals).Length;
                        }

                        tracker.TrackEvent("Flights filter", "Flights filter", selectedFilter.Text, countOfFlights);
                        
                        selectedTerminal = selectedFilter.Text;
                    }
                    else
                    {
                        SetTerminalSelected(selectedFilter, false);
                        selectedTerminal = null;
                    }

                    // Rebuilds both lists with the new terminal and asks UpdateListValues to jump
                    // to the current flight again.
                    if (departuresFlightsListadapter != null && arrivalsflightsListadapter != null)
                    {
                        needScrollToCurrent = true;
                        RunUpdateModelTask();
                    }
                };
            }

            // Left segment shows departures and right shows arrivals; switching toggles which of
            // the two info views is visible.
            var leftSegment = fragmentView.FindViewById<ViewGroup>(Resource.Id.timetable_flights_view_case_left);
            var rightSegment = fragmentView.FindViewById<ViewGroup>(Resource.Id.timetable_flights_view_case_right);
            leftSegment.Selected = true;
            // Collapses any open departures row and refreshes both adapters. It then posts the
            // jump to departureCurrentDatePosition so it runs after the pending layout.
            leftSegment.Click += (sender, args) =>
            {
                leftSegment.Selected = true;
                rightSegment.Selected = false;
                if (!isDeparturesSelected)
                {
                    isDeparturesSelected = true;
                    View.FindViewById(Resource.Id.timetable_flights_departures_info).Visibility = ViewStates.Visible;
                    View.FindViewById(Resource.Id.timetable_flights_arrivals_info).Visibility = ViewStates.Invisible;
                }

                if (departuresFlightsListadapter != null)
                {
                    departuresFlightsListadapter.SelectedIndex = -1;
                    var departuresListView = View.FindViewById<ListView>(Resource.Id.timetable_departure_list_view);
                    departuresListView.ClearFocus();
                    ((SlideExpandableListAdapter)departuresSectionAdapter.LinkedAdapter).collapseLastOpen();
                    departuresFlightsListadapter.NotifyDataSetChanged();
                    departuresSectionAdapter.NotifyDataSetChanged();

                    departuresListView.Post(() => departuresListView.SetSelection(departureCurrentDatePosition));
                }

                CheckNoResults();
                TrackCurrentScreen();
            };

            // Mirror of the left segment handler for arrivals, using arrivalCurrentDatePosition.
            rightSegment.Click += (sender, args) =>
            {
                leftSegment.Selected = false;
                rightSegment.Selected = true;
                if (isDeparturesSelected)
                {
                    isDeparturesSelected = false;
                    View.FindViewById(Resource.Id.timetable_flights_departures_info).Visibility = ViewStates.Invisible;
                    View.FindViewById(Resource.Id.timetable_flights_arrivals_info).Visibility = ViewStates.Visible;
                }

                if (arrivalsflightsListadapter != null)
                {
                    arrivalsflightsListadapter.SelectedIndex = -1;
                    var arrivalSectionList = View.FindViewById<ListView>(Resource.Id.timetable_arrival_list_view);
                    ((SlideExpandableListAdapter)arrivalsSectionAdapter.LinkedAdapter).collapseLastOpen();
                    arrivalsflightsListadapter.NotifyDataSetChanged();
                    arrivalsSectionAdapter.NotifyDataSetChanged();
                    arrivalSectionList.ClearFocus();
                    arrivalSectionList.Post(() => arrivalSectionList.SetSelection(arrivalCurrentDatePosition));
                }

                CheckNoResults();
                TrackCurrentScreen();
            };
            return fragmentView;
        }

        /// <summary>
        /// Only detaches handlers; list contents and positions stay as they are until the next
        /// OnAppear.
        /// </summary>
        public void OnDisappear()
        {
            IsActive = false;

            repository.UpdateEnded -= RepositoryUpdateEnded;
            favoritesRepository.FlightsFavoritesUpdated -= RepositoryUpdateEnded;
            networkManager.StateChanged -= UpdateNetworkStateHandler;
        }

        /// <summary>
        /// Section headers are ignored. If the first visible row is a flight whose info is shown
        /// and has been scrolled more than 40 dip above the top, the list scrolls up by the
        /// overflow and skips the later scroll. For example, at density 1 with that row's top at
        /// -50 px, the scroll amount is -50 + 62 - 22 = -10 px. Then the section adapter toggles
        /// the row, an open event is tracked, and a delayed scroll brings the opened row to 22 dip
        /// below the list top.
        /// </summary>
        public void OnItemClick(ListView listView, AdapterView.ItemClickEventArgs itemClickEventArgs)
        {
            if (IsSection(itemClickEventArgs.Position))
            {
                return;
            }

            // Both values are converted from dip to pixels so the scroll arithmetic works in
            // screen pixels.
            var childHeight = (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, 62, Resources.DisplayMetrics);
            var topOffest = (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, 22, Resources.DisplayMetrics);
            var needScroll = true;

            var firstVisible = listView.FirstVisiblePosition;
            
            if ((isDeparturesSelected && !departuresSectionAdapter.IsSection(firstVisible)) ||
                (!isDeparturesSelected && !arrivalsSectionAdapter.IsSection(firstVisible)))
            {
                // GetChildAt(0) is the view at FirstVisiblePosition. Its Tag must be a
                // ListItemViewHolder, or the cast throws and ListViewOnItemClick reports the
                // exception.
                var firstViewVisible = listView.GetChildAt(0);
                
                if (((FlightInfoAdapter.ListItemViewHolder)(firstViewVisible.Tag)).FlightInfoContainer.Visibility == ViewStates.Visible)
                {
                    var viewTop = firstViewVisible.Top;
                    var scrollTop = viewTop + childHeight - topOffest;

                    if (scrollTop < 0)
                    {
                        listView.SmoothScrollBy(scrollTop, 330);
                        needScroll = false;
                    }
                }
            }

            int previousSelection;
            int clickedPosition;

            if (isDeparturesSelected)
            {
                // previousSelection is read before the section adapter handles the click, so it
                // holds the old selection; it differs from the clicked row unless the click
                // collapses that row. The event is tracked only when the row opens.
                previousSelection = departuresFlightsListadapter.SelectedIndex;
                departuresSectionAdapter.OnItemClick(listView, itemClickEventArgs.View, itemClickEventArgs.Position, itemClickEventArgs.Id);
                clickedPosition = departuresSectionAdapter.GetLinkedPosition(itemClickEventArgs.Position);
            }
            else
            {
                previousSelection = arrivalsflightsListadapter.SelectedIndex;
                arrivalsSectionAdapter.OnItemClick(listView, itemClickEventArgs.View, itemClickEventArgs.Position, itemClickEventArgs.Id);
                clickedPosition = arrivalsSectionAdapter.GetLinkedPosition(itemClickEventArgs.Position);
            }

            if (previousSelection != clickedPosition)
            {
                // track event
                SectionListItem sectionListItem;
                var sectionAdapter = isDeparturesSelected ? departuresSectionAdapter : arrivalsSectionAdapter;
                // The Java object from GetItem is disposed once it has been converted to a
                // SectionListItem.
                using (var sectionItemObject = sectionAdapter.GetItem(itemClickEventArgs.Position))
                {
                    sectionListItem = JavaConverter.FromJavaObject<SectionListItem>(sectionItemObject);
                }

                var flight = (FlightDetailsDto)sectionListItem.Item;

                // Any flight that is not a departure is labelled as an arrival.
                var flightType = flight is FlightDetailsDepartureDto ? "Departure flight" : "Arrival flight";

                tracker.TrackEvent(flightType, flightType + " detail form open", 
                    flight.DepartureAirport + " " + flight.FlightNo, 0);
            }

            if (needScroll)
            {
                // The callback waits 200 ms and rechecks that the clicked row is still the
                // selected one, because the section adapter's click may have collapsed it instead.
                listView.PostDelayed(
                    () =>
                    {
                        if ((isDeparturesSelected && !departuresSectionAdapter.IsSection(itemClickEventArgs.Position) &&
                            departuresFlightsListadapter.SelectedIndex == departuresSectionAdapter.GetLinkedPosition(itemClickEventArgs.Position)) ||
                           (!isDeparturesSelected && !arrivalsSectionAdapter.IsSection(itemClickEventArgs.Position) &&
                            arrivalsflightsListadapter.SelectedIndex == arrivalsSectionAdapter.GetLinkedPosition(itemClickEventArgs.Position)))
                        {
                            firstVisible = listView.FirstVisiblePosition;

                            // Converts the adapter position to a child index. For example,
                            // position 12 with 9 first visible gives child 3. A visible child is
                            // smooth-scrolled to the offset; an off-screen one is scrolled to by
                            // position.
                            var indexSelected = itemClickEventArgs.Position - firstVisible;

                            if (indexSelected >= 0 && listView.ChildCount > indexSelected)
                            {
                                var viewTop = listView.Top + topOffest;
                                var childTop = listView.GetChildAt(indexSelected).Top;
                                var scrollFirstTop = childTop - viewTop;

                                listView.SmoothScrollBy(scrollFirstTop, 300);
                            }
                            else
                            {
                                listView.SmoothScrollToPosition(itemClickEventArgs.Position);
                            }

                            // After the 300 ms smooth scroll, the row is pinned exactly topOffest
                            // pixels from the top.
                            listView.PostDelayed(() => listView.SetSelectionFromTop(itemClickEventArgs.Position, topOffest), 300);
                        }
                    }, 200);
            }
        }

        /// <summary>
        /// Debounces typing: each call posts a SearchAction 500 ms later on the calling thread's
        /// looper, and a SearchAction only acts if the text has not changed since.
        /// </summary>
        public void OnSearch(string text)
        {
            var handler = new Handler();
            handler.PostDelayed(() => new SearchAction(this, text).Search(), 500);
        }

        /// <summary>
        /// SelectedIndex of -1 means no row is expanded in that tab.
        /// </summary>
        public bool IsRowSelected()
        {
            if (arrivalsflightsListadapter == null || arrivalsflightsListadapter == null)
            {
                return false;
            }

            if (!isDeparturesSelected)
            {
                return arrivalsflightsListadapter.SelectedIndex != -1;
            }

            return departuresFlightsListadapter.SelectedIndex != -1;
        }

        /// <summary>
        /// Collapses only the tab being shown and leaves the other tab's open row as it is.
        /// </summary>
        public void CollapseSelected()
        {
            if (isDeparturesSelected)
            {
                if (departuresFlightsListadapter != null)
                {
                    departuresFlightsListadapter.SelectedIndex = -1;
                    ((SlideExpandableListAdapter)departuresSectionAdapter.LinkedAdapter).collapseLastOpen();
                    departuresFlightsListadapter.NotifyDataSetChanged();
                    departuresSectionAdapter.NotifyDataSetChanged();
                }
            }
            else if (arrivalsflightsListadapter != null)
            {
                arrivalsflightsListadapter.SelectedIndex = -1;
                ((SlideExpandableListAdapter)arrivalsSectionAdapter.LinkedAdapter).collapseLastOpen();
                arrivalsflightsListadapter.NotifyDataSetChanged();
                arrivalsSectionAdapter.NotifyDataSetChanged();
            }
        }

        /// <summary>
        /// For each tab whose adapter exists, collapses an open row, if there is one, and then
        /// posts a jump back to that tab's stored current position.
        /// </summary>
        public void ResumeRefresh()
        {
            if (departuresFlightsListadapter != null)
            {
                if (departuresFlightsListadapter.SelectedIndex != -1)
                {
                    departuresFlightsListadapter.SelectedIndex = -1;
                    ((SlideExpandableListAdapter)departuresSectionAdapter.LinkedAdapter).collapseLastOpen();
                    departuresFlightsListadapter.NotifyDataSetChanged();
                    departuresSectionAdapter.NotifyDataSetChanged();
                }

                var departureSectionList = View.FindViewById<ListView>(Resource.Id.timetable_departure_list_view);
                departureSectionList.Post(() => departureSectionList.SetSelection(departureCurrentDatePosition));
            }

            if (arrivalsflightsListadapter != null)
            {
                if (arrivalsflightsListadapter.SelectedIndex != -1)
                {
                    arrivalsflightsListadapter.SelectedIndex = -1;
                    ((SlideExpandableListAdapter)arrivalsSectionAdapter.LinkedAdapter).collapseLastOpen();
                    arrivalsflightsListadapter.NotifyDataSetChanged();
                    arrivalsSectionAdapter.NotifyDataSetChanged();
                }

                var arrivalSectionList = View.FindViewById<ListView>(Resource.Id.timetable_arrival_list_view);
                arrivalSectionList.Post(() => arrivalSectionList.SetSelection(arrivalCurrentDatePosition));
            }
        }

        /// <summary>
        /// Keeps the first visible row but places it 50 dip above the list top, which shifts the
        /// content upward; nothing happens with one child or none.
        /// </summary>
        public void ScrollListForTutorial()
        {
            var departureSectionList = View.FindViewById<ListView>(Resource.Id.timetable_departure_list_view);
            if (departureSectionList.ChildCount > 1)
            {
                var offset = (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, 50, Resources.DisplayMetrics);
                departureSectionList.SetSelectionFromTop(departureSectionList.FirstVisiblePosition, -offset);
            }
        }

        /// <summary>
        /// The view must be a TextView; a selected terminal gets black text on the selected
        /// background and the others get white text on the default background.
        /// </summary>
        private static void SetTerminalSelected(View terminal, bool isSelected)
        {
            if (isSelected)
            {
                terminal.SetBackgroundResource(Resource.Drawable.bgr_terminal_selected);
                ((TextView)terminal).SetTextColor(Color.Black);
            }
            else
            {
                terminal.SetBackgroundResource(Resource.Drawable.bgr_timetable_terminal);
                ((TextView)terminal).SetTextColor(Color.White);
            }
        }

        /// <summary>
        /// Exact, case-sensitive match on Terminal; with no terminal chosen the same array instance
        /// is returned.
        /// </summary>
        private T[] ApplyTerminalFilter<T>(T[] flights) where T : FlightDetailsDto
        {
            if (!string.IsNullOrEmpty(selectedTerminal))
            {
                return flights.Where(x => x.Terminal.Equals(selectedTerminal)).ToArray();
            }

            return flights;
        }

        /// <summary>
        /// Case-insensitive substring match on flight number, arrival airport, departure airport
        /// and airline, treating nulls as empty. The flight number is also tried with spaces
        /// removed, so "ab1" matches "AB 123". ScheduledDateTitle is compared without lowercasing.
        /// </summary>
        private T[] ApplyTextFilter<T>(T[] flights) where T : FlightDetailsDto
        {
            if (!string.IsNullOrEmpty(filterText))
            {
                return
                    flights.Where(
                        x =>
                        {
                            // This overwrites the shared field, so later readers see the lowercase
                            // form.
                            filterText = filterText.ToLowerInvariant();
                            var flightNoCompare = (x.FlightNo ?? string.Empty).ToLowerInvariant();
                            var arrivalFilter = (x.ArrivalAirport ?? string.Empty).ToLowerInvariant();
                            var departureFilter = (x.DepartureAirport ?? string.Empty).ToLowerInvariant();
                            var airlineFilter = (x.Airline ?? string.Empty).ToLowerInvariant();

                            return flightNoCompare.Contains(filterText)
                                || flightNoCompare.Replace(" ", string.Empty).Contains(filterText)
                                || arrivalFilter.Contains(filterText)
                                || departureFilter.Contains(filterText)
                                || airlineFilter.Contains(filterText)
                                || x.ScheduledDateTitle.Contains(filterText);
                        }).ToArray();
            }

            return flights;
        }

        /// <summary>
        /// Shows the no-results view only when search text is present and the current tab's list is
        /// empty. An empty search always hides it, even if the terminal filter left no flights.
        /// </summary>
        private void CheckNoResults()
        {
            if (!string.IsNullOrEmpty(filterText))
            {
                if ((isDeparturesSelected && departuresFlightsListadapter.Count == 0)
                    || (!isDeparturesSelected && arrivalsflightsListadapter.Count == 0))
                {
                    View.FindViewById(Resource.Id.timetable_search_no_results).Visibility = ViewStates.Visible;
                    return;
                }
            }

            View.FindViewById(Resource.Id.timetable_search_no_results).Visibility = ViewStates.Gone;
        }

        /// <summary>
        /// Only flights on the day before, the day of, or the day after lastUpdateDateInner get an
        /// item; any other flight returns null and UpdateModel drops it. The dates are compared by
        /// equality, so callers must pass a midnight value, as UpdateModel does with .Date. For
        /// example, a flight on the day after the last update gets days[2] as its label.
        /// </summary>
        private SectionListItem CreateFlightItem(FlightDetailsDto flight, DateTime lastUpdateDateInner)
        {
            var scheduled = flight.ScheduledDate.Date;

            var title = string.Empty;
            if (scheduled == lastUpdateDateInner.AddDays(-1))
            {
                title = days[0];
            }
            else if (scheduled == lastUpdateDateInner)
            {
                title = days[1];
            }
            else if (scheduled == lastUpdateDateInner.AddDays(1))
            {
                title = days[2];
            }

            if (title != string.Empty)
            {
                return new SectionListItem(flight, GetDateTitleForSection(title, scheduled));
            }

            return null;
        }

        /// <summary>
        /// Produces the label, a comma, the two-digit day and the resource month name, such as a
        /// "Today" label followed by the day and month.
        /// </summary>
        private string GetDateTitleForSection(string title, DateTime scheduled)
        {
            return string.Format("{0}, {1}", title, scheduled.ToString("dd MMMM", dateFormatInfo));
        }

        /// <summary>
        /// Asks the adapter of the tab being shown, since the two lists have different section
        /// layouts.
        /// </summary>
        private bool IsSection(int position)
        {
            return (isDeparturesSelected && departuresSectionAdapter.IsSection(position)) ||
                (!isDeparturesSelected && arrivalsSectionAdapter.IsSection(position));
        }

        /// <summary>
        /// Any exception from OnItemClick is passed to the tracker and swallowed, so a failing
        /// click does not propagate.
        /// </summary>
        private void ListViewOnItemClick(object sender, AdapterView.ItemClickEventArgs itemClickEventArgs)
        {
            try
            {
                OnItemClick((ListView)sender, itemClickEventArgs);
            }
            catch (Exception exception)
            {
                tracker.TrackException(true, exception);
            }
        }

        /// <summary>
        /// Replaces any open progress dialog with a new one and tracks add or remove based on the
        /// state before switching. SwitchFlight reports success or failure through two callbacks,
        /// and both move to the UI thread. On failure the icon is set back to ic_favorites_blue,
        /// but only while progressHud is still set.
        /// </summary>
        private void OnAddToFaforites(ImageView sender, FlightDetailsDto fligth)
        {
            if (progressHud != null)
            {
                progressHud.Dismiss();
            }

            progressHud = ProgressHUD.showDialog(Activity, string.Empty, true, true);

            var flightType = fligth is FlightDetailsDepartureDto ? "Departure flight" : "Arrival flight";
            var methodType = favoritesRepository.IsFlightInFavorites(fligth.Id) ? "del from " : "add to ";

            tracker.TrackEvent(flightType, flightType + " " + methodType + " favorites", 
                fligth.DepartureAirport + " " + fligth.FlightNo, 0);


            favoritesRepository.SwitchFlight(fligth.Id, () =>
            {
                Activity.RunOnUiThread(() =>
                {
                    if (progressHud != null)
                    {
                        progressHud.DismissWithStatus(true);
                        progressHud = null;
                    }

                    ServiceLocator.Current.GetInstance<IRateService>().RateApplicationIfNeed();
                });
            }, () =>
            {
                Activity.RunOnUiThread(() =>
                {
                    if (progressHud != null)
                    {
                        progressHud.DismissWithStatus(false);
                        progressHud = null;

                        sender.SetImageResource(Resource.Drawable.ic_favorites_blue);
                    }
                });
            });
        }

        /// <summary>
        /// Shared by repository updates and favorites changes; either one rebuilds both lists,
        /// which also passes the current favorites to the adapters.
        /// </summary>
        private void RepositoryUpdateEnded(object sender, EventArgs e)
        {
            Update();
        }

        /// <summary>
        /// Does nothing once the fragment is detached and Activity is null. RunOnUiThread runs
        /// immediately when already on the UI thread. Exceptions are logged and tracked rather than
        /// thrown.
        /// </summary>
        private void RunUpdateModelTask()
        {
            var activity = Activity;
            if (activity != null)
            {
                activity.RunOnUiThread(() =>
                {
                    try
                    {
                        // UpdateModel must run first because UpdateListValues reads the positions
                        // it computes.
                        UpdateModel();
                        UpdateListValues();
                    }
                    catch (Exception exception)
                    {
                        Log.Error("!!!update timetable", exception.ToString());
                        tracker.TrackException(true, exception);
                    }
                });
            }
        }

        private void TrackCurrentScreen()
        {
            tracker.TrackScreen(isDeparturesSelected ? "Departures" : "Arrivals");
        }

        /// <summary>
        /// Without a repository LastModifiedDate nothing changes and the lists keep their previous
        /// content. Null arrays from the repository become empty arrays.
        /// </summary>
        private void Update()
        {
            if (repository.LastModifiedDate.HasValue)
            {
                lastUpdateDate = repository.LastModifiedDate;
                allDepartures = repository.GetFlightsByType<FlightDetailsDepartureDto>() ?? new FlightDetailsDepartureDto[0];
                allArrivals = repository.GetFlightsByType<FlightDetailsArrivalDto>() ?? new FlightDetailsArrivalDto[0];
                RunUpdateModelTask();
            }
        }

        /// <summary>
        /// Skipped when the view is gone. Otherwise it passes each tab's current position to its
        /// adapter as CurrentTimeIndex and refreshes both lists. It then shows the terminal buttons
        /// that have flights, restores the filter panel and updates the no-results view.
        /// </summary>
        private void UpdateListValues()
        {
            if (View != null)
            {
                var departuresListView = View.FindViewById<ListView>(Resource.Id.timetable_departure_list_view);
                var arrivalListView = View.FindViewById<ListView>(Resource.Id.timetable_arrival_list_view);
                departuresFlightsListadapter.CurrentTimeIndex = departureCurrentDatePosition;
                departuresFlightsListadapter.NotifyDataSetChanged();
                departuresSectionAdapter.NotifyDataSetChanged();
                arrivalsflightsListadapter.CurrentTimeIndex = arrivalCurrentDatePosition;
                arrivalsflightsListadapter.NotifyDataSetChanged();
                arrivalsSectionAdapter.NotifyDataSetChanged();

                var filters = new[]
                {
                    View.FindViewById<TextView>(Resource.Id.timetable_terminal_filter_view_all),
                    View.FindViewById<TextView>(Resource.Id.timetable_terminal_filter_view_a),
                    View.FindViewById<TextView>(Resource.Id.timetable_terminal_filter_view_c),
                    View.FindViewById<TextView>(Resource.Id.timetable_terminal_filter_view_d),
                };
                
                foreach (var filter in filters)
                {
                    // Each button shows only while its text is among the collected terminals, so a
                    // hidden one comes back once its terminal has flights.
                    filter.Visibility = terminalFilters.Contains(filter.Text) ? ViewStates.Visible : ViewStates.Gone;
                }

                var searchField = View.FindViewById<EditText>(Resource.Id.timetable_search_field);
                if (!searchField.HasFocus)
                {
                    View.FindViewById(Resource.Id.timetable_filter_panel).Visibility = ViewStates.Visible;
                }

                CheckNoResults();

                // Only the shown tab scrolls. The flag survives while either position is -1, so a
                // tab with no flight at or before the last update keeps causing a scroll on later
                // updates.
                if (needScrollToCurrent)
                {
                    if (isDeparturesSelected)
                    {
                        // Guards against positions that are -1 or past the end of the section
                        // adapter.
                        if (departureCurrentDatePosition >= 0 && departuresSectionAdapter.Count > departureCurrentDatePosition)
                        {
                            departuresListView.SetSelection(departureCurrentDatePosition);
                        }
                    }
                    else
                    {
                        if (arrivalCurrentDatePosition >= 0 && arrivalsSectionAdapter.Count > arrivalCurrentDatePosition)
                        {
                            arrivalListView.SetSelection(arrivalCurrentDatePosition);
                        }
                    }

                    if (arrivalCurrentDatePosition != -1 && departureCurrentDatePosition != -1)
                    {
                        needScrollToCurrent = false;
                    }
                }
            }
        }

        /// <summary>
        /// Each tab goes through the same pipeline. Terminal and text filters are applied, the
        /// result is sorted by ScheduledDate, and flights outside the three-day window are dropped.
        /// The current position is the index of the last remaining item scheduled at or before the
        /// last-modified time. For example, items at 09:00, 10:00 and 11:00 with a last update at
        /// 10:30 give position 1. Positions start at -1 and stay there when no item qualifies.
        /// </summary>
        private void UpdateModel()
        {
            // Both arrays start empty and Update never stores null; empty arrays keep the filters
            // from throwing.
            var allDepartureFlights = allDepartures ?? new FlightDetailsDepartureDto[0];
            var allArrivalFlights = allArrivals ?? new FlightDetailsArrivalDto[0];

            var lastUpdateDateInner = repository.LastModifiedDate;

            if (lastUpdateDateInner.HasValue)
            {
                departureCurrentDatePosition = -1;
                arrivalCurrentDatePosition = -1;
                var lastDate = lastUpdateDateInner.Value.Date;

                allDepartureFlights = ApplyTerminalFilter(allDepartureFlights);
                allDepartureFlights = ApplyTextFilter(allDepartureFlights);
                // OrderBy is stable, so flights with equal times keep their repository order.
                allDepartureFlights = allDepartureFlights.OrderBy(x => x.ScheduledDate).ToArray();

                allArrivalFlights = ApplyTerminalFilter(allArrivalFlights);
                allArrivalFlights = ApplyTextFilter(allArrivalFlights);
                allArrivalFlights = allArrivalFlights.OrderBy(x => x.ScheduledDate).ToArray();

                var departures = new List<SectionListItem>();
                foreach (var departure in allDepartureFlights)
                {
                    var item = CreateFlightItem(departure, lastDate);
                    if (item != null)
                    {
                        departures.Add(item);
                        // Only flights that pass both filters and fall in the three-day window add
                        // their terminal here.
                        if (!terminalFilters.Contains(departure.Terminal))
                        {
                            terminalFilters.Add(departure.Terminal);
                        }

                        if (departure.ScheduledDate <= lastUpdateDateInner.Value)
                        {
                            departureCurrentDatePosition = departures.Count - 1;
                        }
                    }
                }

                var arrivals = new List<SectionListItem>();
                foreach (var arrival in allArrivalFlights)
                {
                    var item = CreateFlightItem(arrival, lastDate);
                    if (item != null)
                    {
                        arrivals.Add(item);
                        if (!terminalFilters.Contains(arrival.Terminal))
                        {
                            terminalFilters.Add(arrival.Terminal);
                        }

                        if (arrival.ScheduledDate <= lastUpdateDateInner.Value)
                        {
                            arrivalCurrentDatePosition = arrivals.Count - 1;
                        }
                    }
                }

                // Both adapters get the new items together with the current favorites.
                departuresFlightsListadapter.UpdateItems(departures, favoritesRepository.FlightFavorites);
                arrivalsflightsListadapter.UpdateItems(arrivals, favoritesRepository.FlightFavorites);
            }
        }

        /// <summary>
        /// Shows the warning when either the device network flag or the backend flag is missing.
        /// The check runs on the UI thread because it touches views.
        /// </summary>
        private void UpdateNetworkState()
        {
            Activity.RunOnUiThread(() => WarningVisibility(!networkManager.NetworkState.HasFlag(NetworkStateTypes.Available) 
                || !networkManager.NetworkState.HasFlag(NetworkStateTypes.BackendAvailible)));
        }

        private void UpdateNetworkStateHandler(object sender, EventArgs e)
        {
            UpdateNetworkState();
        }

        /// <summary>
        /// Without a device network the text is the offline warning plus, when known, the last
        /// update time. With a network but no backend, the text is the old-data notice instead.
        /// </summary>
        private void WarningVisibility(bool visible)
        {
            var warning = View.FindViewById(Resource.Id.timetable_warning);
            if (visible)
            {
                var newText = new StringBuilder();
                if (!networkManager.NetworkState.HasFlag(NetworkStateTypes.Available))
                {
                    newText.Append(Resources.GetString(Resource.String.OfflineWarning));
                    if (lastUpdateDate.HasValue)
                    {
                        // The leading "\n" and AppendLine put the timestamp on its own line.
                        newText.AppendLine("\n" + Resources.GetString(Resource.String.LastUpdate) + " " + lastUpdateDate.Value.ToString("HH:mm, dd.MM.yyyy"));
                    }
                }
                else
                {
                    newText.Append(Resources.GetString(Resource.String.OfflineOldData));
                }
                var warningText = View.FindViewById<TextView>(Resource.Id.timetable_warning_text);
                warningText.Text = newText.ToString();
                warning.Visibility = ViewStates.Visible;
            }
            else
            {
                warning.Visibility = ViewStates.Gone;
            }
        }

        /// <summary>
        /// Captures the search text at the moment OnSearch scheduled it.
        /// </summary>
        internal class SearchAction
        {
            private readonly TimeTableFragment parent;
            private readonly string text;

            public SearchAction(TimeTableFragment parent, string text)
            {
                this.text = text;
                this.parent = parent;
            }

            public void Search()
            {
                // Reads the field at run time so it can be compared with the captured text; the
                // parent's view must still exist.
                string newText = parent.View.FindViewById<EditText>(Resource.Id.timetable_search_field).Text;

                // Acts only when the adapters exist and the text has not changed during the delay.
                // For example, typing "a" then "ab" within 500 ms makes the first action see "ab"
                // and do nothing, while the second one runs.
                if (parent.departuresFlightsListadapter != null && parent.arrivalsflightsListadapter != null 
                    && text.Equals(newText))
                {
                    int countOfFlights = 0;
                    if (parent.isDeparturesSelected)
                    {
                        // The tracked count applies only the text filter, not the terminal filter.
                        countOfFlights += parent.ApplyTextFilter(parent.allDepartures).Length;
                    }
                    else
                    {
                        countOfFlights += parent.ApplyTextFilter(parent.allArrivals).Length;
                    }

                    // An empty search is not tracked but still rebuilds the lists, which shows all
                    // flights again.
                    if (!string.IsNullOrEmpty(newText))
                    {
                        parent.tracker.TrackEvent("Flights filter", "Flights filter by text", newText, countOfFlights);
                    }

                    parent.needScrollToCurrent = true;
                    parent.RunUpdateModelTask();
                }
            }
        }
    }
}
