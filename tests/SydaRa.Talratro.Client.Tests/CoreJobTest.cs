// Job 17: the core calls that the app itself does not make, on the core started by Shell against the backend stand-in.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CommonServiceLocator;
using SydaRa.Talratro.Client.Core;
using SydaRa.Talratro.Client.Core.Business.Model;
using SydaRa.Talratro.Client.Core.DataAccess.Interfaces;
using SydaRa.Talratro.Client.Core.OperationManagement.Interfaces;
using SydaRa.Talratro.Client.Core.PushNotification.Interfaces;
using SydaRa.Talratro.Client.Core.ServiceAccess;
using SydaRa.Talratro.Client.Core.ServiceAccess.Exceptions;
using SydaRa.Talratro.Client.Core.ServiceAccess.Interfaces;
using Xunit;

namespace SydaRa.Talratro.Client.Tests
{
    /// <summary>
    /// The class reads ServiceLocator.Current, which is static for the whole process. The "locator"
    /// collection keeps it from running at the same time as other tests in that collection.
    /// </summary>
    [Collection("locator")]
    public class CoreJobTest
    {
        [Fact]
        public void Job17_OneFlightById_SubscriptionsListAndBulkUnsubscribe_AndRemovingABanner()
        {
            // The test gets a new empty folder, so the core's cache under it starts empty. The
            // container.meta read near the end can then only come from this run.
            var folder = Core.TempFolder();
            using (var stage = new Stage())
            {
                stage.StartBackend();
                // Shell.Start receives registrations for the configuration and the preferences.
                // The core is pointed at this stage's backend URL and the test's folder, and the
                // test afterwards resolves the core's services from the locator.
                Shell.Start(container =>
                {
                    container.Register<SydaRa.Talratro.Client.Core.Configuration.Interfaces.IConfiguration>(new Config(folder, stage.Url));
                    container.Register<ILocalPreferences>(new Preferences());
                });
                var locator = ServiceLocator.Current;
                var banners = locator.GetInstance<IBannerRepository>();
                try
                {
                    var id = stage.FlightId("PS 9301");
                    // The id comes from the running backend. The IsType check shows that the
                    // departure subclass was chosen for this flight.
                    var flight = Call<FlightDetailsDto>(done => locator.GetInstance<IFlightsService>().GetFlightAsync(id, done));
                    Assert.Equal("PS 9301", Assert.IsType<FlightDetailsDepartureDto>(flight).FlightNo);

                    var push = locator.GetInstance<IPushNotificationManager>();
                    push.CheckUrl("channel-of-the-test");
                    // Registration answers asynchronously here. Identity stays empty until it
                    // succeeds, so the test polls before subscribing.
                    Core.Wait(() => push.Identity != string.Empty);
                    var ids = new[] { id, stage.FlightId("PS 101") };
                    foreach (var flightId in ids)
                    {
                        // Each Subscribe is waited for before the next one starts, because Call
                        // blocks until its callback runs.
                        Call<string>(done => push.Subscribe(flightId, done));
                    }

                    // GetSubscriptions hands its callback only a list, so the lambda adapts it to
                    // Call's (result, error) shape with a null error. Both sides are sorted, so
                    // the order the backend returns does not matter.
                    Assert.Equal(ids.OrderBy(i => i), Call<string[]>(done => push.GetSubscriptions(list => done(list, null))).OrderBy(i => i));
                    // Assert.Equal compares in order, so the reported list must hold every id, in
                    // the order they were passed.
                    Assert.Equal(ids, Call<IList<string>>(done => push.Unsubscribe(ids, done)));
                    Assert.Empty(Call<string[]>(done => push.GetSubscriptions(list => done(list, null))));

                    // Both banners must be loaded before one is removed. Otherwise Single() below
                    // would see an incomplete list.
                    Core.Wait(() => banners.GetBanners().Length == 2);
                    // The banner operation would list the removed banner again: it is stopped and let finish first.
                    locator.GetInstance<IOperationManager>().Stop();
                    System.Threading.Thread.Sleep(2000);
                    // Remove takes an array of ids. The checks cover both the in-memory list and
                    // container.meta on disk, which afterwards may name only the remaining banner.
                    var removed = banners.GetBanners()[0];
                    banners.Remove(new[] { removed.Id });
                    Assert.DoesNotContain(removed.Id, banners.GetBanners().Select(b => b.Id));
                    var meta = File.ReadAllText(Path.Combine(folder, "banners_cache_en", "container.meta"));
                    Assert.DoesNotContain(removed.Id, meta);
                    Assert.Contains(banners.GetBanners().Single().Id, meta);
                }
                finally
                {
                    // Stop runs in finally, so the core's operations are halted even when an
                    // assertion failed. An IOException from the delete is swallowed, so cleanup
                    // cannot replace the test's own outcome.
                    locator.GetInstance<IOperationManager>().Stop();
                    try
                    {
                        Directory.Delete(folder, true);
                    }
                    catch (IOException)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Call turns a callback call into a blocking one. TrySet ignores any second answer. If no
        /// answer comes within 20000 ms, the assertion fails. If the error was set, Task.Wait
        /// itself throws an AggregateException wrapping it, which ServiceErrorTests relies on.
        /// </summary>
        internal static T Call<T>(Action<Action<T, Exception>> call)
        {
            var answer = new TaskCompletionSource<T>();
            call((result, error) =>
            {
                if (error != null)
                {
                    answer.TrySetException(error);
                }
                else
                {
                    answer.TrySetResult(result);
                }
            });
            Assert.True(answer.Task.Wait(20000));
            return answer.Task.Result;
        }

    }

    public class ServiceErrorTests
    {
        // BaseService asks for gzip, and the backend gzips its error bodies too.
        [Fact]
        public void ServiceErrors_ReachTheCallerAsServiceAccessException_WithTheBackendsErrorCode()
        {
            using (var stage = new Stage())
            {
                stage.StartBackend();
                // The service is built directly, without Shell or the locator, over a serializer
                // and a config aimed at the running backend.
                var service = new FlightsService(new SerializationManager(), new Config(Path.GetTempPath(), stage.Url));
                // The id is not among the backend's flights. The error reaches the test as the
                // inner exception of the AggregateException that Call throws.
                var error = Assert.Throws<AggregateException>(() => CoreJobTest.Call<FlightDetailsDto>(done => service.GetFlightAsync("XX1-20000101", done)));
                var missing = Assert.IsType<ServiceAccessException>(error.InnerException);
                Assert.Equal("FlightNotFound", missing.ResponseStatus.ErrorCode);
            }
        }
    }
}
