// The rules starring rests on: FavoritesRepository over the real PushNotificationManager, and the manager's
// registration retry and bulk unsubscribe (the push service and the preferences are tiny fakes).
using System.Collections.Generic;
using System.Threading;
using SydaRa.Talratro.Client.Core.DataAccess;
using SydaRa.Talratro.Client.Core.PushNotification.Interfaces;
using Xunit;

namespace SydaRa.Talratro.Client.Tests
{
    public class FavoritesAndPushTests
    {
        /// <summary>
        /// xUnit builds a new instance for each fact, so every test starts with a fresh service,
        /// fresh preferences and a fresh manager.
        /// </summary>
        private readonly PushService service = new PushService();
        private readonly Preferences preferences = new Preferences();
        private readonly IPushNotificationManager manager;

        public FavoritesAndPushTests()
        {
            manager = Core.Make<IPushNotificationManager>("PushNotificationManager", service, preferences);
        }

        [Fact]
        public void FlightSwitch_IsSavedOnlyAfterThePushCallSucceeds_FailsWithoutIdentityOrOnError_AndIgnoresASecondSwitchWhileOneIsPending()
        {
            var favorites = new FavoritesRepository(manager, preferences);
            var result = string.Empty;
            var updated = new ManualResetEventSlim();
            favorites.FlightsFavoritesUpdated += (s, e) => updated.Set();

            // Before CheckUrl there is no identity. The switch fails through the error callback at
            // once, and the service gets no call.
            favorites.SwitchFlight("F1", () => result += "ok ", () => result += "error ");
            Assert.Equal("error ", result);
            Assert.Empty(service.Calls);

            manager.CheckUrl("channel");
            // The service answers synchronously, so "ok" is appended before SwitchFlight returns.
            // A second repository over the same preferences sees F1, which shows it was saved.
            favorites.SwitchFlight("F1", () => result += "ok ", () => result += "error ");
            Assert.Equal("error ok ", result);
            Assert.True(favorites.IsFlightInFavorites("F1"));
            // The update event is awaited rather than assumed, since it may be raised on another
            // thread.
            Assert.True(updated.Wait(5000));
            Assert.Equal(new[] { "F1" }, new FavoritesRepository(manager, preferences).FlightFavorites);

            // Unstarring F1 now fails, so F1 must stay a favorite both in memory and in the
            // preferences.
            service.Failing = call => call == "Unsubscribe F1";
            favorites.SwitchFlight("F1", () => result += "ok ", () => result += "error ");
            Assert.Equal("error ok error ", result);
            Assert.True(favorites.IsFlightInFavorites("F1"));
            Assert.Equal(new[] { "F1" }, new FavoritesRepository(manager, preferences).FlightFavorites);

            // With Hold set, F2's subscribe stays unanswered. F3's switch is then dropped without
            // any call, which is why Calls ends with "Subscribe F2", and F2 is not yet a favorite.
            service.Hold = true;
            favorites.SwitchFlight("F2", () => result += "F2 ", () => result += "error ");
            favorites.SwitchFlight("F3", () => result += "F3 ", () => result += "error ");
            Assert.Equal(new[] { "Register channel", "Subscribe F1", "Unsubscribe F1", "Subscribe F2" }, service.Calls);
            Assert.False(favorites.IsFlightInFavorites("F2"));
            // Releasing the held answer appends "F2 " and saves F1 and F2.
            service.Pending();
            Assert.Equal("error ok error F2 ", result);
            Assert.Equal(new[] { "F1", "F2" }, new FavoritesRepository(manager, preferences).FlightFavorites);
            favorites.SwitchFlight("F3", () => result += "F3 ", () => result += "error ");
            // Once nothing is pending, F3's switch goes through as the fifth call.
            Assert.Equal("Subscribe F3", service.Calls[4]);
        }

        [Fact]
        public void ServiceSwitch_TogglesAndIsSavedAtOnce_WithoutAnyPushCall()
        {
            var favorites = new FavoritesRepository(manager, preferences);
            var updated = new ManualResetEventSlim();
            favorites.ServicesFavoritesUpdated += (s, e) => updated.Set();
            // Services are toggled and saved locally; the assertion at the end shows no push
            // request is made.
            favorites.SwitchService("H1");
            favorites.SwitchService("T2");
            Assert.True(favorites.IsServiceInFavorites("H1"));
            Assert.True(updated.Wait(5000));
            favorites.SwitchService("H1");
            Assert.False(favorites.IsServiceInFavorites("H1"));
            Assert.Equal(new[] { "T2" }, new FavoritesRepository(manager, preferences).ServicesFavorites);
            Assert.Empty(service.Calls);
        }

        [Fact]
        public void Registration_IsRetriedAtMostThreeTimesInARow_AndASuccessStoresTheIdentity()
        {
            // With every call failing, CheckUrl makes 4 Register calls: the first one and three
            // retries. The identity stays empty.
            service.Failing = call => true;
            manager.CheckUrl("channel-1");
            Assert.Equal(4, service.Calls.Count);
            Assert.Equal(string.Empty, manager.Identity);

            var other = new PushService();
            // Failing reads Calls.Count after the call is added, so calls 1 and 2 fail (1 < 3, 2 <
            // 3) and call 3 succeeds (3 < 3 is false). That gives exactly three Register calls.
            other.Failing = call => other.Calls.Count < 3;
            var retrying = Core.Make<IPushNotificationManager>("PushNotificationManager", other, preferences);
            retrying.CheckUrl("channel-2");
            Assert.Equal(new[] { "Register channel-2", "Register channel-2", "Register channel-2" }, other.Calls);
            Assert.Equal("identity-1", retrying.Identity);
        }

        [Fact]
        public void BulkUnsubscribe_GoesThroughTheIdsOneByOne_AndReportsOnlyThoseThatSucceeded()
        {
            var done = new List<IList<string>>();
            // Without an identity, Unsubscribe returns false, makes no request and never calls
            // back.
            Assert.False(manager.Unsubscribe(new[] { "A" }, (ids, e) => done.Add(ids)));
            Assert.Empty(service.Calls);

            manager.CheckUrl("channel");
            service.Failing = call => call == "Unsubscribe B";
            // B fails but C is still tried. The callback runs once, listing only A and C.
            Assert.True(manager.Unsubscribe(new[] { "A", "B", "C" }, (ids, e) => done.Add(ids)));
            Assert.Equal(new[] { "Register channel", "Unsubscribe A", "Unsubscribe B", "Unsubscribe C" }, service.Calls);
            Assert.Equal(new[] { "A", "C" }, Assert.Single(done));

            // An empty list returns true, but the callback is not run, so done keeps its single
            // entry.
            Assert.True(manager.Unsubscribe(new string[0], (ids, e) => done.Add(ids)));
            Assert.Single(done);
        }
    }
}
