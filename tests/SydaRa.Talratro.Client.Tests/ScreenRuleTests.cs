// The rules the list screens rest on, on the device stand-in: the timetable's and the favourites' filters, and how
// ServicesInfoAdapter splits a service description into text and phone numbers.
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace SydaRa.Talratro.Client.Tests
{
    /// <summary>
    /// The tests of this collection run one after another. Each one still builds its own Stage,
    /// with its own port and folder.
    /// </summary>
    [CollectionDefinition("device, rules")]
    public class RulesDeviceCollection
    {
    }

    [Collection("device, rules")]
    public class ScreenRuleTests
    {
        [Fact]
        public void TimetableSearch_IgnoresCaseAndTheSpaceInFlightNumbers_MatchesCityAirlineAndTime_AndCombinesWithTheTerminalFilter()
        {
            using (var stage = Start())
            {
                // "ps9301" finds "PS 9301", so the match ignores case and the space in the flight
                // number.
                Assert.Equal(new[] { "PS 9301" }, Search(stage, "timetable_search_field", "ps9301"));
                Assert.Equal(new[] { "TK 458" }, Search(stage, "timetable_search_field", "13:40"));
                // A city typed in upper case matches as well.
                Assert.Equal(new[] { "PS 9301" }, Search(stage, "timetable_search_field", "DUBAI"));
                // The search text is still in the field, so switching to the right-hand list shows
                // that list's Dubai flight. The search stays in force across the switch.
                stage.Do("tap timetable_flights_view_case_right");
                Assert.Equal(new[] { "PS 9302" }, Stage.Texts(stage.Do("dump"), "flight_no"));
                // The search is cleared so that the terminal filter can be checked on its own.
                stage.Do("tap timetable_search_field_clear");
                stage.Do("tap timetable_terminal_filter_view_a");
                Assert.Equal(new[] { "PS 214" }, Stage.Texts(stage.Do("dump"), "flight_no"));
                // A second tap on the same terminal turns the filter off again, bringing back all
                // seven flights of this list in the sample data.
                stage.Do("tap timetable_terminal_filter_view_a");
                Assert.Equal(7, Stage.Texts(stage.Do("dump"), "flight_no").Length);
                stage.Do("tap timetable_terminal_filter_view_a");
                // With terminal A switched on a third time, the search narrows within the filter:
                // the filter and the search apply together.
                Assert.Equal(new[] { "PS 214" }, Search(stage, "timetable_search_field", "ukraine"));
                stage.Do("tap timetable_flights_view_case_left");
                // Switching back to the left-hand list keeps both the filter and the search, which
                // leaves PS 213.
                Assert.Equal(new[] { "PS 213" }, Stage.Texts(stage.Do("dump"), "flight_no"));
            }
        }

        [Fact]
        public void FavoritesSearch_MatchesServiceNamePhoneDescriptionAndCode_AndFlightTime()
        {
            using (var stage = Start())
            {
                foreach (var flight in new[] { "PS 9301", "PS 213" })
                {
                    // The log length is taken before the tap, so a subscription line from the
                    // previous flight cannot satisfy the wait. The wait also holds until the
                    // progress dialog is gone, so the next tap lands on the list.
                    var before = stage.BackendLog.Length;
                    stage.Tap("flight_no", flight, "imgFavorite");
                    stage.Until(d => stage.BackendLog.Substring(before).Contains("/subscription/") && !d.Contains("dialog ProgressHUD"));
                }

                stage.Do("tap tab_services");
                stage.Tap("service_title", "Airport Taxi", "favorite_image");
                stage.Tap("service_title", "Kyiv Centre Inn", "favorite_image");
                stage.Do("tap tab_favorites");
                // The services are sorted here because their order on screen is not part of the
                // rule.
                Assert.Equal(new[] { "Airport Taxi", "Kyiv Centre Inn" }, Stage.Texts(stage.Do("dump"), "service_title").OrderBy(t => t));
                Assert.Equal(new[] { "Airport Taxi" }, Search(stage, "f_favorites_search_box", "FIXED FARE", "service_title"));
                // "INN" finds "Kyiv Centre Inn", so the search ignores case. The lower-case code
                // "h2" and part of a phone number also find it.
                Assert.Equal(new[] { "Kyiv Centre Inn" }, Search(stage, "f_favorites_search_box", "INN", "service_title"));
                Assert.Equal(new[] { "Kyiv Centre Inn" }, Search(stage, "f_favorites_search_box", "h2", "service_title"));
                Assert.Equal(new[] { "Kyiv Centre Inn" }, Search(stage, "f_favorites_search_box", "494-11", "service_title"));
                Assert.Equal(new[] { "PS 213" }, Search(stage, "f_favorites_search_box", "16:05"));
                // While the search is "16:05", only the flight matches, and no service appears.
                Assert.Empty(Stage.Texts(stage.Do("dump"), "service_title"));
                stage.Do("type f_favorites_search_box nothing like this");
                // A search that matches nothing shows the empty-filter message rather than a bare
                // list.
                Assert.Contains("id=f_favorites_filtered_empty_message", stage.Do("dump"));
            }
        }

        [Fact]
        public void ServiceDescription_LinesStartingWithPlus38AreTrimmedIntoAtMostTwoPhones_AndTheRestStaysText_AndNoPhoneHidesThem()
        {
            // With copied data, the test can overwrite hotel.json without touching the
            // repository's sample data.
            using (var stage = new Stage(copyData: true))
            {
                // H1 has a +38 number in the middle of one line and a line that starts with +38
                // once its spaces are trimmed. It also lists two phones. H3 has no phones key at
                // all.
                File.WriteAllText(Path.Combine(stage.Data, "api", "en", "hotel.json"), @"[
                    { ""code"": ""H1"", ""name"": ""Three Phones"", ""text"": [""Open all day."", ""Call +38 (044) 000-00-00 at night."", ""   +38 (044) 222-22-22  ""],
                      ""phones"": [""+38 (044) 111-11-11"", ""+38 (044) 333-33-33""] },
                    { ""code"": ""H2"", ""name"": ""One Phone"", ""text"": [""Breakfast included.""], ""phones"": [""+38 (044) 494-11-22""] },
                    { ""code"": ""H3"", ""name"": ""No Phone"", ""text"": [""Pets welcome.""] } ]");
                stage.StartBackend();
                stage.StartDevice();
                stage.Do("tap tab_services");
                stage.Until("text=\"Three Phones\"");
                stage.Tap("service_title", "Three Phones");
                var row = Stage.Row(stage.Do("dump"), "service_title", "Three Phones");
                // The dump writes line breaks as \n. Only the line that starts with +38 leaves the
                // text; the line with +38 in the middle stays.
                Assert.Equal(new[] { "Open all day.\\nCall +38 (044) 000-00-00 at night.\\n" }, Stage.Texts(row, "service_info_text"));
                Assert.Equal(new[] { "+38 (044) 222-22-22" }, Stage.Texts(row, "service_phone_text1"));
                // The trimmed line from the text takes the first slot and the first listed phone
                // takes the second. The second listed phone, 333, is not shown, so at most two
                // numbers appear.
                Assert.Equal(new[] { "+38 (044) 111-11-11" }, Stage.Texts(row, "service_phone_text2"));

                stage.Tap("service_title", "One Phone");
                row = Stage.Row(stage.Do("dump"), "service_title", "One Phone");
                Assert.Equal(new[] { "+38 (044) 494-11-22" }, Stage.Texts(row, "service_phone_text1"));
                // With a single phone, the second phone container is left out of the row.
                Assert.DoesNotContain("id=service_phone_container2", row);

                // The row that showed a service's phones is bound to one without phones.
                stage.Do("type textSearchPlace three");
                // Tapping here first puts the phones of Three Phones into that row, so that the
                // next search has something to clear.
                stage.Tap("service_title", "Three Phones");
                stage.Do("type textSearchPlace no phone");
                row = Stage.Row(stage.Do("dump"), "service_title", "No Phone");
                Assert.Contains("id=service_info_text text=\"Pets welcome.\\n\"", row);
                // The row no longer has even the first phone container, so it hides its phone
                // views rather than keeping the previous service's numbers.
                Assert.DoesNotContain("id=service_phone_container1", row);
            }
        }

        private static Stage Start()
        {
            var stage = new Stage();
            stage.StartBackend();
            stage.StartDevice();
            // Waiting for both a flight on screen and the registration POST answered with 200
            // means every test starts on a device that has already registered with the backend.
            stage.Until(d => d.Contains("id=flight_no") && stage.BackendLog.Contains("POST /api/registration -> 200"));
            return stage;
        }

        private static string[] Search(Stage stage, string field, string text, string id = "flight_no")
        {
            // Each call replaces the field's text, and the answer is read from a fresh dump. By
            // default it returns the flight numbers.
            stage.Do("type " + field + " " + text);
            return Stage.Texts(stage.Do("dump"), id);
        }
    }
}
