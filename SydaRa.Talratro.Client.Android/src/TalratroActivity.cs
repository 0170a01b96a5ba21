/*
 * Runs the main screen's four tabs as fragments in one container. Each fragment is created on its
 * first visit, is afterwards only hidden and shown, and uses its tab name as its fragment tag.
 * OnResume and OnPause set the resumed flag that decides whether SwitchTab sends OnAppear and
 * OnDisappear. A flight id from the launching or a later intent waits in pendingFlightId until the
 * activity is resumed, then opens Favorites. The tutorial is an overlay on main_root, and closing
 * it is remembered in local preferences.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Support.V4.App;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using SydaRa.Talratro.Client.Core.DataAccess.Interfaces;
using SydaRa.Talratro.Client.Core.ServiceAccess;
using SydaRa.Talratro.Client.Core.ServiceAccess.Interfaces;
using CommonServiceLocator;
using Fragment = Android.Support.V4.App.Fragment;

namespace SydaRa.Talratro.Client.Android
{
    /// <summary>
    /// Main screen: the Timetable, Services, Favorites and About tabs, the rate prompt and the
    /// tutorial. A "FlightId" extra (from a push notification) opens that flight in Favorites.
    /// </summary>
    [Activity(Label = "@string/app_name", ScreenOrientation = ScreenOrientation.Portrait, LaunchMode = LaunchMode.SingleTask)]
    public class TalratroActivity : FragmentActivity
    {
        private const string FlightIdExtra = "FlightId";
        /// <summary>
        /// Preferences key set to bool.TrueString when the tutorial is closed; any other value,
        /// including none, lets it show again.
        /// </summary>
        private const string TutorialShownKey = "TutorialShown";
        private const int TutorialDelay = 1000;

        /// <summary>
        /// Parallel to tabButtons: index i of both names the same tab, and both loops over
        /// tabs.Length index into tabButtons.
        /// </summary>
        private readonly string[] tabs = { TabSpecification.Timetable, TabSpecification.Services, TabSpecification.Favorites, TabSpecification.About };
        private readonly int[] tabButtons = { Resource.Id.tab_timetable, Resource.Id.tab_services, Resource.Id.tab_favorites, Resource.Id.tab_about };

        private string currentTab;
        private string pendingFlightId;
        /// <summary>
        /// True between OnResume and OnPause; fragments are told they appear or disappear only
        /// while it is set.
        /// </summary>
        private bool resumed;
        /// <summary>
        /// Non-null exactly while the overlay is attached; Back and ShowTutorial check it.
        /// </summary>
        private View tutorialView;

        private Fragment CurrentFragment
        {
            get { return currentTab == null ? null : SupportFragmentManager.FindFragmentByTag(currentTab); }
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.Main);

            for (var i = 0; i < tabs.Length; i++)
            {
                // A local declared inside the loop body gives each handler its own tab; capturing
                // i would make every click see its final value, tabs.Length.
                var tab = tabs[i];
                FindViewById(tabButtons[i]).Click += (sender, e) => SwitchTab(tab);
            }

            // The as cast gives null when the registered rate service is another implementation,
            // and the dialog setup is then skipped.
            var rateService = ServiceLocator.Current.GetInstance<IRateService>() as AndroidRateService;
            if (rateService != null)
            {
                rateService.InitDialog(this);
            }

            // resumed is still false here, so the Timetable gets its OnAppear from OnResume rather
            // than from SwitchTab.
            SwitchTab(TabSpecification.Timetable);

            pendingFlightId = Intent.GetStringExtra(FlightIdExtra);
            // A launch with a flight id goes straight to that flight, so the tutorial is not
            // scheduled then.
            if (string.IsNullOrEmpty(pendingFlightId))
            {
                // Shown once, on the first start, after the board has had time to fill.
                FindViewById(Resource.Id.main_root).PostDelayed(() => ShowTutorial(false), TutorialDelay);
            }
        }

        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);
            // With SingleTask launch mode a running activity receives later intents here;
            // replacing Intent keeps later reads of it current.
            Intent = intent;
            pendingFlightId = intent.GetStringExtra(FlightIdExtra);
            // When paused, the id waits for OnResume to open it.
            if (resumed)
            {
                OpenPendingFlight();
            }
        }

        protected override void OnResume()
        {
            base.OnResume();
            // Set before OpenPendingFlight, so the SwitchTab inside it sends OnAppear to
            // Favorites.
            resumed = true;
            ((ITabFragment)CurrentFragment).OnAppear();
            OpenPendingFlight();
        }

        protected override void OnPause()
        {
            base.OnPause();
            resumed = false;
            ((ITabFragment)CurrentFragment).OnDisappear();
        }

        public override void OnBackPressed()
        {
            // An open tutorial takes Back first and only closes itself.
            if (tutorialView != null)
            {
                CloseTutorial();
                return;
            }

            // Back first closes an expanded row of the current tab.
            if (!CollapseSelectedRow(CurrentFragment))
            {
                base.OnBackPressed();
            }
        }

        public void HideSoftKeyBoard(EditText editText)
        {
            var inputManager = (InputMethodManager)GetSystemService(InputMethodService);
            // The field's window token tells the input manager which window's keyboard to hide;
            // focus is then removed from the field.
            inputManager.HideSoftInputFromWindow(editText.WindowToken, HideSoftInputFlags.None);
            editText.ClearFocus();
        }

        /// <summary>
        /// Shows the tutorial over the timetable, pointing at the star of a visible flight. Without
        /// force it is shown only until it has been closed once.
        /// </summary>
        public void ShowTutorial(bool force)
        {
            var preferences = ServiceLocator.Current.GetInstance<ILocalPreferences>();
            // Returns when an overlay is already up, or, unless forced, once the preference holds
            // bool.TrueString; a missing preference lets it show.
            if (tutorialView != null || (!force && preferences.GetProperty(TutorialShownKey) == bool.TrueString))
            {
                return;
            }

            // The overlay points into the timetable list, so that tab is made current and
            // ScrollListForTutorial runs before the overlay is added.
            SwitchTab(TabSpecification.Timetable);
            var timetable = (TimeTableFragment)SupportFragmentManager.FindFragmentByTag(TabSpecification.Timetable);
            timetable.ScrollListForTutorial();

            var root = FindViewById<ViewGroup>(Resource.Id.main_root);
            // Inflated with root for its layout parameters but not attached; AddView attaches it,
            // and any click on it closes it.
            tutorialView = LayoutInflater.Inflate(Resource.Layout.Tutorial, root, false);
            tutorialView.Click += (sender, e) => CloseTutorial();
            root.AddView(tutorialView);

            // The list lays out the scrolled rows first, then the star can be found on screen.
            root.PostDelayed(() => PointAtStar(timetable), 300);
        }

        private void PointAtStar(TimeTableFragment timetable)
        {
            // The overlay may have been closed, or the fragment's view destroyed, during the 300
            // ms wait.
            if (tutorialView == null || timetable.View == null)
            {
                return;
            }

            var location = new int[2];
            // The list's top screen y, location[1], goes to GetVisibleListItem; the array is
            // reused below for the star's position.
            timetable.View.FindViewById(Resource.Id.timetable_departure_list_view).GetLocationOnScreen(location);
            var row = timetable.GetVisibleListItem(location[1]);
            var star = row == null ? null : row.FindViewById(Resource.Id.imgFavorite);
            if (star == null)
            {
                return;
            }

            var overlayLocation = new int[2];
            tutorialView.GetLocationOnScreen(overlayLocation);
            star.GetLocationOnScreen(location);

            var pointer = tutorialView.FindViewById(Resource.Id.tutorial_star);
            // Sized like the star and offset by the star's screen position minus the overlay's: a
            // star at (600, 900) over an overlay at (0, 75) gives margins 600 and 825.
            pointer.LayoutParameters = new FrameLayout.LayoutParams(star.Width, star.Height)
            {
                LeftMargin = location[0] - overlayLocation[0],
                TopMargin = location[1] - overlayLocation[1]
            };
            pointer.Visibility = ViewStates.Visible;
        }

        private void CloseTutorial()
        {
            FindViewById<ViewGroup>(Resource.Id.main_root).RemoveView(tutorialView);
            tutorialView = null;
            // Marks the tutorial as seen, so the automatic start from OnCreate no longer shows it;
            // ShowTutorial(true) still can.
            ServiceLocator.Current.GetInstance<ILocalPreferences>().SetProperty(TutorialShownKey, bool.TrueString);
        }

        private void OpenPendingFlight()
        {
            if (string.IsNullOrEmpty(pendingFlightId))
            {
                return;
            }

            // Cleared before use, so each id is expanded once even though both OnNewIntent and
            // OnResume call this.
            var flightId = pendingFlightId;
            pendingFlightId = null;
            // SwitchTab runs its transaction immediately, so the Favorites fragment can be found
            // by tag on the next line even on its first visit.
            SwitchTab(TabSpecification.Favorites);
            ((FavoritesTableFragment)SupportFragmentManager.FindFragmentByTag(TabSpecification.Favorites)).ExpandFlight(flightId);
        }

        /// <summary>
        /// Shows the tab's fragment (created on its first visit) and hides the previous one; the
        /// fragments hear OnDisappear / OnAppear while the activity is resumed.
        /// </summary>
        private void SwitchTab(string tab)
        {
            if (tab == currentTab)
            {
                return;
            }

            var manager = SupportFragmentManager;
            var transaction = manager.BeginTransaction();
            var previous = CurrentFragment;
            if (previous != null)
            {
                var searchField = GetSearchField(previous);
                if (searchField != null)
                {
                    HideSoftKeyBoard(searchField);
                }

                transaction.Hide(previous);
            }

            var next = manager.FindFragmentByTag(tab);
            // A first visit creates the fragment and adds it under its tab tag; later visits only
            // show the kept one, so its state survives switching.
            if (next == null)
            {
                next = CreateFragment(tab);
                transaction.Add(Resource.Id.tab_content, next, tab);
            }
            else
            {
                transaction.Show(next);
            }

            transaction.Commit();
            // Runs the commit now rather than later, so the fragments are added or shown before
            // OnAppear and before any FindFragmentByTag that follows.
            manager.ExecutePendingTransactions();

            if (resumed && previous != null)
            {
                ((ITabFragment)previous).OnDisappear();
            }

            currentTab = tab;
            for (var i = 0; i < tabs.Length; i++)
            {
                FindViewById(tabButtons[i]).Selected = tabs[i] == tab;
            }

            if (resumed)
            {
                ((ITabFragment)next).OnAppear();
            }
        }

        private static Fragment CreateFragment(string tab)
        {
            switch (tab)
            {
                case TabSpecification.Services:
                    return new ServicesTableFragment();
                case TabSpecification.Favorites:
                    return new FavoritesTableFragment();
                case TabSpecification.About:
                    return new AboutFragment();
                default:
                    return new TimeTableFragment();
            }
        }

        private static EditText GetSearchField(Fragment fragment)
        {
            if (fragment.View == null)
            {
                return null;
            }

            if (fragment is TimeTableFragment)
            {
                return ((TimeTableFragment)fragment).GetSearchField();
            }

            if (fragment is ServicesTableFragment)
            {
                return ((ServicesTableFragment)fragment).GetSearchField();
            }

            if (fragment is FavoritesTableFragment)
            {
                return ((FavoritesTableFragment)fragment).GetSearchField();
            }

            return null;
        }

        /// <summary>
        /// Tries each fragment type in turn and returns true when it collapsed a row, which
        /// consumes the Back press.
        /// </summary>
        private static bool CollapseSelectedRow(Fragment fragment)
        {
            var timetable = fragment as TimeTableFragment;
            if (timetable != null && timetable.IsRowSelected())
            {
                timetable.CollapseSelected();
                return true;
            }

            var services = fragment as ServicesTableFragment;
            if (services != null && services.IsRowSelected())
            {
                services.CollapseSelected();
                return true;
            }

            var favorites = fragment as FavoritesTableFragment;
            if (favorites != null && favorites.IsRowSelected())
            {
                favorites.CollapseSelected();
                return true;
            }

            return false;
        }
    }
}
