// One test per job of the design: jobs 1-16 run the app on the device stand-in against the backend stand-in
// (job 17, the core calls the app does not make, is in CoreJobTest).
using System;
using System.IO;
using System.Linq;
using System.Net;
using Newtonsoft.Json.Linq;
using Xunit;

namespace SydaRa.Talratro.Client.Tests
{
    /// <summary>Device tests run one at a time within each device collection; the collections run side by side (every test
    /// has its own backend port and HOME).</summary>
    [CollectionDefinition("device")]
    public class DeviceCollection
    {
    }

    /// <summary>
    /// WaitingJobTests go here, so their long waits overlap the quick device tests instead of
    /// queuing behind them.
    /// </summary>
    [CollectionDefinition("device, waiting")]
    public class WaitingDeviceCollection
    {
    }

    [Collection("device")]
    public class JobTests
    {
        [Fact]
        public void Job01_StartShowsSplashThenMainScreenWithFourTabs_AfterCoreStartAndPushRegistration()
        {
            using (var stage = Online())
            {
                // If the main activity never started, its IndexOf is -1 and the comparison fails.
                // A missing splash start is caught by the finish check on the next line.
                var start = stage.DeviceLog;
                Assert.True(start.IndexOf("start activity: SplashScreenActivity") < start.IndexOf("start activity: TalratroActivity"), start);
                Assert.Contains("finish activity: SplashScreenActivity", start);
                var dump = stage.Do("dump");
                Assert.Contains("activity TalratroActivity", dump);
                // SelectMany keeps tab order, so a missing, extra or renamed tab changes the
                // sequence.
                Assert.Equal(new[] { "Timetable", "Services", "Favorites", "About" }, new[] { "timetable", "services", "favorites", "about" }.SelectMany(t => Stage.Texts(dump, "tab_" + t)));
                Assert.Contains("text=\"Timetable\" selected", dump);
                // The app's configuration file must have been written into the device's files
                // folder under this stage's home.
                Assert.True(File.Exists(Path.Combine(stage.Home, ".device", "files", "Application.config")));
                Assert.Contains("POST /api/registration -> 200", stage.BackendLog);
            }
        }

        [Fact]
        public void Job02_TimetableShowsDeparturesInDaySectionsWithCurrentTimeMarker_AndSwitchesToArrivals()
        {
            using (var stage = Online())
            {
                var dump = stage.Do("dump");
                var sections = Stage.Texts(dump, "section_title");
                // Only the part of each section title before its first comma is compared.
                Assert.Equal(new[] { "Yesterday", "Today", "Tomorrow" }, sections.Select(s => s.Split(',')[0]));
                var board = stage.Api("flight?language=en");
                // The marker belongs to the latest departure scheduled at or before the board's
                // actualDate. It must sit in that flight's row and appear exactly once in the
                // dump.
                var current = board["flights"].Where(f => (string)f["direction"] == "Departure" && (DateTime)f["scheduledDate"] <= (DateTime)board["actualDate"])
                    .OrderBy(f => (DateTime)f["scheduledDate"]).Last();
                Assert.Contains("id=top_current_time", Stage.Row(dump, "flight_no", (string)current["flightNo"]));
                Assert.Equal(1, dump.Split('\n').Count(l => l.Contains("id=top_current_time")));
                // PS 101 is a departure and PS 102 an arrival, so only the first one belongs on
                // the departures board.
                Assert.Contains("PS 101", Stage.Texts(dump, "flight_no"));
                Assert.DoesNotContain("PS 102", Stage.Texts(dump, "flight_no"));

                stage.Do("tap timetable_flights_view_case_right");
                dump = stage.Do("dump");
                Assert.Contains("id=timetable_arrival_list_view", dump);
                // The arrivals must appear exactly in this order.
                Assert.Equal(new[] { "PS 102", "LH 1492", "PS 9302", "PS 214", "PS 9002", "TK 459", "PS 712" }, Stage.Texts(dump, "flight_no"));
            }
        }

        [Fact]
        public void Job03_TimetableTerminalFilterAndTextSearch_ShowMatchingFlightsOrNoResultsMessage()
        {
            using (var stage = Online())
            {
                // Tapping the same terminal twice turns the filter on and then off again.
                stage.Do("tap timetable_terminal_filter_view_a");
                Assert.Equal(new[] { "PS 213" }, Stage.Texts(stage.Do("dump"), "flight_no"));
                stage.Do("tap timetable_terminal_filter_view_a");
                stage.Do("type timetable_search_field Lufthansa");
                var dump = stage.Do("dump");
                Assert.Equal(new[] { "LH 1493" }, Stage.Texts(dump, "flight_no"));
                Assert.DoesNotContain("id=timetable_search_no_results", dump);
                stage.Do("type timetable_search_field no such flight");
                dump = stage.Do("dump");
                Assert.Empty(Stage.Texts(dump, "flight_no"));
                Assert.Contains("id=timetable_search_no_results", dump);
            }
        }

        [Fact]
        public void Job04_TappingAFlightExpandsItsDetails_AndTappingAgainCollapsesThem()
        {
            using (var stage = Online())
            {
                // The expanding tap reports the detail form opening, and the details are then read
                // from that flight's row.
                Assert.Contains("action=\"Departure flight detail form open\"", stage.Tap("flight_no", "PS 9301"));
                var row = Stage.Row(stage.Do("dump"), "flight_no", "PS 9301");
                Assert.Contains("id=flight_info_container", row);
                Assert.Contains("id=gate text=\"D21\"", row);
                Assert.Contains("id=craft_type text=\"Boeing 767-300\"", row);
                Assert.Contains("id=airlines text=\"Ukraine International\"", row);
                Assert.Contains("id=flight_plan text=\"Kyiv Boryspil - Istanbul - Dubai\"", row);
                Assert.Contains("id=scheduled_date text=\"11:20\"", row);
                // The second tap must not report the form opening and must remove the details.
                Assert.DoesNotContain("detail form open", stage.Tap("flight_no", "PS 9301"));
                Assert.DoesNotContain("id=flight_info_container", stage.Do("dump"));

                // In Favorites the row that showed an arrival's details shows a departure's gate again.
                Star(stage, "PS 9301");
                stage.Do("tap timetable_flights_view_case_right");
                Star(stage, "PS 102");
                stage.Do("tap tab_favorites");
                // Searching narrows Favorites to PS 102, so its row is the one that shows the
                // arrival details.
                stage.Do("type f_favorites_search_box PS 102");
                Assert.Contains("action=\"Arrival flight detail form open\"", stage.Tap("flight_no", "PS 102"));
                Assert.DoesNotContain("detail form open", stage.Tap("flight_no", "PS 102"));
                stage.Do("tap f_favorites_search_clear");
                stage.Tap("flight_no", "PS 9301");
                Assert.Contains("id=gate text=\"D21\"", Stage.Row(stage.Do("dump"), "flight_no", "PS 9301"));
            }
        }

        [Fact]
        public void Job05_StarringAFlightSubscribesAndUnstarringUnsubscribesThroughTheBackend_WithProgressHud()
        {
            using (var stage = Online())
            {
                var id = stage.FlightId("PS 9301");
                // Star returns only after the HUD closed and the backend logged one more
                // subscription request.
                var output = Star(stage, "PS 9301");
                Assert.Contains("dialog shown: ProgressHUD", output);
                Assert.Contains("/subscription/" + id + " -> 200", stage.BackendLog);
                // The trailing slash tells a subscription POST apart from the registration POST
                // checked in Job01.
                Assert.Contains("POST /api/registration/", stage.BackendLog);
                Assert.Contains("drawable=star_filled", Stage.Row(stage.Do("dump"), "flight_no", "PS 9301"));
                // The backend's own list is read, so it must hold exactly this flight.
                Assert.Equal(new[] { id }, Subscriptions(stage));

                Star(stage, "PS 9301");
                Assert.Contains("DELETE /api/registration/", stage.BackendLog);
                Assert.Contains("drawable=star_empty", Stage.Row(stage.Do("dump"), "flight_no", "PS 9301"));
                Assert.Empty(Subscriptions(stage));
                // After a star and an unstar, no prompt shows yet. The third star tap brings it,
                // so unstar taps count too.
                Assert.DoesNotContain("id=rateDialog", stage.Do("dump"));
                Star(stage, "PS 9301");
                Assert.Contains("id=rateDialog", stage.Do("dump"));
            }
        }

        [Fact]
        public void Job06_ServicesListHotelsAndTaxis_SearchExpandCallAndStar()
        {
            using (var stage = Online())
            {
                stage.Do("tap tab_services");
                var dump = stage.Do("dump");
                // The first section title is skipped, and the rest must be the two service groups
                // in this order.
                Assert.Equal(new[] { "Taxis", "Hotels" }, Stage.Texts(dump, "section_title").Skip(1));
                Assert.Equal(new[] { "Airport Taxi", "City Cab", "Comfort Transfer", "Airport Hotel Boryspil", "Kyiv Centre Inn", "Riverside Lodge" }, Stage.Texts(dump, "service_title"));
                stage.Do("type textSearchPlace lodge");
                Assert.Equal(new[] { "Riverside Lodge" }, Stage.Texts(stage.Do("dump"), "service_title"));

                // The trailing 0 picks the first matching element; after the search only one
                // service is left.
                stage.Do("tap service_title 0");
                dump = stage.Do("dump");
                Assert.Contains("id=service_image drawable=en-H3.jpg", dump);
                Assert.Contains("Quiet rooms by the Dnipro river.", Stage.Texts(dump, "service_info_text").Single());
                Assert.Equal(new[] { "+38 (044) 390-55-66" }, Stage.Texts(dump, "service_phone_text1"));

                stage.Do("tap service_phone_button1 0");
                // The dialog shows the number with formatting removed, and the call intent goes
                // out only after the positive button is tapped.
                Assert.Contains("dialog AlertDialog message=\"+380443905566\"", stage.Do("dump"));
                Assert.Contains("intent for another app: android.intent.action.CALL data=tel:+380443905566", stage.Do("tap dialog:positive"));

                stage.Do("tap favorite_image 0");
                Assert.Contains("id=favorite_image drawable=fav_icon_pressed", stage.Do("dump"));
                stage.Do("tap tab_favorites");
                Assert.Equal(new[] { "Riverside Lodge" }, Stage.Texts(stage.Do("dump"), "service_title"));
            }
        }

        [Fact]
        public void Job07_FavoritesShowStarredFlightsAndServices_SearchThem_AndTheEmptyMessageOpensTheTutorial()
        {
            using (var stage = Online())
            {
                // The first-start tutorial overlay is closed first, so the taps below reach the
                // screen.
                stage.Do("tap tutorial_overlay");
                stage.Do("tap tab_favorites");
                // With nothing starred, Favorites shows the empty message. Tapping it returns to
                // Timetable with the tutorial.
                Assert.Contains("id=f_favorites_empty_message", stage.Do("dump"));
                stage.Do("tap f_favorites_empty_message");
                var dump = stage.Do("dump");
                Assert.Contains("id=tutorial_overlay", dump);
                Assert.Contains("text=\"Timetable\" selected", dump);
                stage.Do("tap tutorial_overlay");

                Star(stage, "PS 9301");
                stage.Do("tap tab_services");
                // The three-argument Tap finds the row whose service_title has this text and taps
                // its favorite_image.
                stage.Tap("service_title", "Riverside Lodge", "favorite_image");
                stage.Do("tap tab_favorites");
                // The test waits until the starred flight appears in Favorites before checking the
                // rest of the dump.
                dump = stage.Until("id=flight_no text=\"PS 9301\"");
                Assert.Equal(new[] { "Riverside Lodge" }, Stage.Texts(dump, "service_title"));
                Assert.DoesNotContain("id=f_favorites_empty_message", dump);
                // The search matches the flight by its arrival airport, ignoring case, and hides
                // the starred service that does not match.
                stage.Do("type f_favorites_search_box dubai");
                dump = stage.Do("dump");
                Assert.Equal(new[] { "PS 9301" }, Stage.Texts(dump, "flight_no"));
                Assert.Empty(Stage.Texts(dump, "service_title"));
            }
        }

        [Fact]
        public void Job08_AboutShowsVersionAndBuildType_OpensMailAndFeedback_AndTheTutorialButtonShowsTheTutorial()
        {
            using (var stage = Online())
            {
                stage.Do("tap tutorial_overlay");
                stage.Do("tap tab_about");
                Assert.Contains("id=AboutFragment_BuildVersion text=\"v.1.0 (DEV)\"", stage.Do("dump"));
                Assert.Contains("intent for another app: android.intent.action.VIEW data=mailto:info@example.com", stage.Do("tap AboutFragment_EMailTextView"));
                var feedback = stage.Do("tap AboutFragment_Feedback");
                Assert.Contains("android.intent.action.SEND", feedback);
                Assert.Contains("feedback@example.com", feedback);
                stage.Do("tap AboutFragment_Tutorial");
                var dump = stage.Do("dump");
                Assert.Contains("id=tutorial_overlay", dump);
                Assert.Contains("text=\"Timetable\" selected", dump);
            }
        }

        [Fact]
        public void Job09_TutorialPointsAtAFlightStarOnTheFirstStartOnly_AndClosesOnTap()
        {
            using (var stage = Online())
            {
                // The tutorial pointing at a star shows on the first start. After a restart, even
                // 1500 ms later, it must not come back.
                stage.Until("id=tutorial_star");
                stage.Do("tap tutorial_overlay");
                Assert.DoesNotContain("id=tutorial_overlay", stage.Do("dump"));
                stage.QuitDevice();
                stage.StartDevice();
                stage.Do("wait 1500");
                Assert.DoesNotContain("id=tutorial_overlay", stage.Do("dump"));
            }
        }

        [Fact]
        public void Job10_BannersAreDownloadedWithTheirSite_ShownInTheServicesGallery_AndOpenThePromotionPage()
        {
            using (var stage = Online())
            {
                stage.Do("tap tab_services");
                // The test waits until exactly two banner pages are in the gallery.
                var dump = stage.Until(d => d.Split('\n').Count(l => l.Contains("id=banner_page")) == 2);
                Assert.Contains("_banner-en-1.jpg", dump);
                // Banners are listed from storage by a prefix that carries the language.
                Assert.Contains("GET /storage/promotion-android?restype=container&comp=list&prefix=banner-en -> 200", stage.BackendLog);
                // The promotion's site is cached under site_cache_en and must hold exactly these
                // two HTML files.
                var site = Directory.GetFiles(Path.Combine(stage.Home, "site_cache_en", "promo-dutyfree-en"), "*.html", SearchOption.AllDirectories);
                Assert.Equal(new[] { "index.html", "more.html" }, site.Select(Path.GetFileName).OrderBy(n => n));
                Assert.DoesNotContain("analytics: exception", stage.Do("tap listOfStoresSmallCards 1"));

                Assert.Contains("start activity: PromotionActivity", stage.Do("tap banner_page 0"));
                dump = stage.Do("dump");
                Assert.Contains("id=PromotionFragment_Header text=\"Duty Free spring sale\"", dump);
                Assert.Contains("id=PromotionFragment_HeaderImage drawable=picture.jpg", dump);
                Assert.Contains("id=PromotionFragment_PhoneButton", dump);
                Assert.Contains("id=PromotionFragment_MailButton", dump);
                // The web view loads the cached index.html from disk, not from the backend.
                Assert.Contains("url=file://" + Path.GetDirectoryName(site.First(f => f.EndsWith("index.html"))) + "/index.html", dump);
                // Tapping in the page moves to the second page's header. The first back returns to
                // the first page, and the second back closes the promotion.
                stage.Do("tap PromotionFragment_WebView 0");
                stage.Until("id=PromotionFragment_Header text=\"Shops and opening hours\"");
                Assert.Contains("info@example.com", stage.Do("tap PromotionFragment_MailButton"));
                stage.Do("back");
                stage.Until("id=PromotionFragment_Header text=\"Duty Free spring sale\"");
                stage.Do("back");
                Assert.Contains("activity TalratroActivity", stage.Do("dump"));
            }
        }

        [Fact]
        public void Job11_PushMessageShowsANotification_WhoseTapOpensFavoritesWithThatFlightExpanded()
        {
            using (var stage = Online())
            {
                var id = stage.FlightId("PS 101");
                Star(stage, "PS 101");
                // The pushed message carries the text and the flight id. The notification tap then
                // opens Favorites with that flight expanded.
                stage.Do("push Message=PS 101 has departed;FlightId=" + id);
                Assert.Contains("notification id=notification:0 title=\"Talratro\" text=\"PS 101 has departed\"", stage.Do("dump"));
                var opened = stage.Do("tap notification:0");
                // Opening the notification restarts through the splash screen.
                Assert.Contains("start activity: SplashScreenActivity", opened);
                var dump = stage.Until("id=flight_info_container");
                Assert.Contains("text=\"Favorites\" selected", dump);
                Assert.Contains("id=flight_info_container", Stage.Row(dump, "flight_no", "PS 101"));
            }
        }

        [Fact]
        public void Job15_FavoritesAreReplacedByTheServersSubscriptionsAtTheNextStart()
        {
            using (var stage = Online())
            {
                Star(stage, "PS 101");
                stage.QuitDevice();
                // The state file is a JSON object with a single property, whose name is used as
                // the registration identity.
                var identity = ((JObject)JToken.Parse(File.ReadAllText(stage.StateFile))).Properties().Single().Name;
                using (var client = new WebClient())
                {
                    // While the device is stopped, the server's subscriptions are changed
                    // directly: PS 9301 is added and PS 101 removed.
                    var subscription = stage.Url + "api/registration/" + identity + "/subscription/";
                    client.UploadString(subscription + stage.FlightId("PS 9301"), "POST", string.Empty);
                    client.UploadString(subscription + stage.FlightId("PS 101"), "DELETE", string.Empty);
                }

                stage.StartDevice();
                stage.Do("tap tab_favorites");
                // After the restart, Favorites must show only what the server holds.
                Assert.Equal(new[] { "PS 9301" }, Stage.Texts(stage.Until("id=flight_no"), "flight_no"));
            }
        }

        [Fact]
        public void Job16_ScreensEventsAndExceptionsReachTheAnalyticsTracker()
        {
            using (var stage = Online())
            {
                Assert.Contains("analytics: screenview screen=\"SplashScreen\"", stage.DeviceLog);
                Assert.Contains("analytics: screenview screen=\"Departures\"", stage.DeviceLog);
                foreach (var tab in new[] { "Services", "Favorites", "About" })
                {
                    Assert.Contains("analytics: screenview screen=\"" + tab + "\"", stage.Do("tap tab_" + tab.ToLowerInvariant()));
                }

                stage.Do("tap tab_timetable");
                Assert.Contains("analytics: screenview screen=\"Arrivals\"", stage.Do("tap timetable_flights_view_case_right"));
                stage.Do("tap timetable_flights_view_case_left");
                // The expected category, action and label must match the app's texts exactly,
                // including their spacing.
                Assert.Contains("category=\"Departure flight\" action=\"Departure flight add to  favorites\" label=\"Kyiv Boryspil PS 101\"", Star(stage, "PS 101"));
                stage.Do("tap tab_services");
                Assert.Contains("action=\"Airport service add to  favorites \" label=\"H2\"", stage.Tap("service_title", "Kyiv Centre Inn", "favorite_image"));
                stage.Do("tap tab_timetable");
                // With the backend stopped, tapping the first row's star makes the push call fail.
                // The test waits up to 20 s for that exception to reach analytics.
                stage.StopBackend();
                stage.Do("tap imgFavorite 0");
                // The predicate ignores the dump and reads the device log.
                stage.Until(d => stage.DeviceLog.Contains("analytics: exception screen=\"Departures\" description=\"PushNotificationManager.Unsubscribe error"), 20);
            }
        }

        internal static Stage Online(bool copyData = false)
        {
            var stage = new Stage(copyData);
            stage.StartBackend();
            stage.StartDevice();
            // Every job starts only after the board shows a flight and registration has succeeded.
            stage.Until(d => d.Contains("id=flight_no") && stage.BackendLog.Contains("POST /api/registration -> 200"));
            return stage;
        }

        /// <summary>Taps the star of a flight on the board and waits until the backend answered and the HUD closed; returns the output.</summary>
        internal static string Star(Stage stage, string flightNo)
        {
            // Subscription lines are counted before the tap, so the wait ends only on a new one
            // and not on one logged earlier.
            var before = stage.BackendLog.Split('\n').Count(l => l.Contains("/subscription/"));
            var output = stage.Tap("flight_no", flightNo, "imgFavorite");
            stage.Until(d => !d.Contains("dialog ProgressHUD") && stage.BackendLog.Split('\n').Count(l => l.Contains("/subscription/")) > before);
            return output;
        }

        private static string[] Subscriptions(Stage stage)
        {
            // The identity from the state file is used to ask the backend for its subscription
            // list.
            var identity = ((JObject)JToken.Parse(File.ReadAllText(stage.StateFile))).Properties().Single().Name;
            return stage.Api("registration/" + identity + "/subscription").Select(t => (string)t).ToArray();
        }
    }

    /// <summary>The jobs that wait for the core's timers (retries, the 30 s refresh) or for many round trips.</summary>
    [Collection("device, waiting")]
    public class WaitingJobTests
    {
        [Fact]
        public void Job12_EachTabWarnsWhileTheBackendIsDown_AndTheWarningsGoWhenItIsBack()
        {
            // The device starts with no backend running, so every tab has to show its offline
            // state.
            using (var stage = new Stage())
            {
                stage.StartDevice();
                Assert.Contains("text=\"No internet connection.\"", stage.Until("id=timetable_warning"));
                // Filtering, typing and clearing are done while offline. The final check for FATAL
                // EXCEPTION shows these steps did not crash the app.
                stage.Do("tap timetable_terminal_filter_view_a");
                stage.Do("type timetable_search_field PS");
                stage.Do("tap timetable_search_field_clear");
                stage.Do("tap tab_services");
                Assert.Contains("id=warningMessage", stage.Do("dump"));
                stage.Do("tap tab_favorites");
                Assert.Contains("id=non_updated_info_panel", stage.Do("dump"));

                stage.StartBackend();
                // The wait is up to 45 s because the warnings clear only once the core reaches the
                // restarted backend by itself.
                stage.Until(d => !d.Contains("id=non_updated_info_panel"), 45);
                stage.Do("tap tab_services");
                Assert.DoesNotContain("id=warningMessage", stage.Do("dump"));
                stage.Do("tap tab_timetable");
                Assert.DoesNotContain("id=timetable_warning", stage.Do("dump"));
                // The terminal chosen before any flight came in shows again, and so do the others once it is cleared.
                stage.Until("id=timetable_terminal_filter_view_a");
                stage.Do("tap timetable_terminal_filter_view_a");
                // Once terminal A is cleared, other terminals such as C show again.
                Assert.Contains("id=timetable_terminal_filter_view_c", stage.Do("dump"));
                Assert.DoesNotContain("FATAL EXCEPTION", stage.DeviceLog);
            }
        }

        [Fact]
        public void Job13_RatePromptAfterThreeStars_LaterAsksAgainAfterTenMore_RateOpensTheMarketAndStopsAsking()
        {
            using (var stage = JobTests.Online())
            {
                // The main screen is closed and opened again from a notification; the prompt shows on the new one.
                stage.Until("id=tutorial_star");
                stage.Do("tap tutorial_overlay");
                // Back closes the main screen. The pushed message has no flight id, and its tap
                // opens a new main screen.
                stage.Do("back");
                stage.Do("push Message=Hello");
                stage.Do("tap notification:0");
                stage.Until("activity TalratroActivity");
                // Three star taps bring the prompt, counting stars and unstars alike.
                for (var i = 0; i < 3; i++)
                {
                    JobTests.Star(stage, "PS 101");
                }

                Assert.Contains("id=rateDialog", stage.Do("dump"));
                stage.Do("tap rateLaterButton");
                Assert.DoesNotContain("id=rateDialog", stage.Do("dump"));
                // After "later", 9 more taps bring no prompt and the 10th does.
                for (var i = 0; i < 9; i++)
                {
                    JobTests.Star(stage, "PS 101");
                }

                Assert.DoesNotContain("id=rateDialog", stage.Do("dump"));
                JobTests.Star(stage, "PS 101");
                Assert.Contains("id=rateDialog", stage.Do("dump"));
                // Rate opens the store, and three more taps then bring no prompt.
                Assert.Contains("intent for another app: android.intent.action.VIEW data=market://", stage.Do("tap rateButton"));
                for (var i = 0; i < 3; i++)
                {
                    JobTests.Star(stage, "PS 101");
                }

                Assert.DoesNotContain("id=rateDialog", stage.Do("dump"));
            }
        }

        [Fact]
        public void Job14_TheBoardRefreshesByItself_AndCachedDataIsShownAfterARestartWithTheBackendDown()
        {
            using (var stage = JobTests.Online(copyData: true))
            {
                // The backend's flights.json is edited in the copied data, so PS 105 becomes PS
                // 1050. The board must show the new number within 50 s with no tap.
                var flights = Path.Combine(stage.Data, "flights.json");
                File.WriteAllText(flights, File.ReadAllText(flights).Replace("\"flightNo\": \"PS 105\"", "\"flightNo\": \"PS 1050\""));
                stage.Until("text=\"PS 1050\"", 50);
                stage.Do("tap tab_services");
                stage.Until("text=\"Riverside Lodge\"");
                stage.QuitDevice();

                // After the restart with the backend down, the board and the services come from
                // the cache, and the warning gives the last update.
                stage.StopBackend();
                stage.StartDevice();
                var dump = stage.Until("id=timetable_warning");
                Assert.Contains("PS 1050", Stage.Texts(dump, "flight_no"));
                Assert.Contains("Last update", Stage.Texts(dump, "timetable_warning_text").Single());
                stage.Do("tap tab_services");
                Assert.Contains("Riverside Lodge", Stage.Texts(stage.Do("dump"), "service_title"));
            }
        }
    }
}
