// The caches the offline start rests on: CommonRepository (through the flights repository), BannerRepository,
// LocalSiteRepository, and the preference arrays that hold the favourites (AndroidLocalPreferences).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SydaRa.Talratro.Client.Core.Business.Model;
using SydaRa.Talratro.Client.Core.DataAccess;
using SydaRa.Talratro.Client.Core.DataAccess.Interfaces;
using Xunit;

namespace SydaRa.Talratro.Client.Tests
{
    /// <summary>
    /// Each test writes through one repository, then builds a new one on the same Config, as an app
    /// restart would, and checks what the constructor reloads and what its clean-up deletes. A
    /// cache file overwritten with cut-off XML must give an empty repository rather than an
    /// exception. xUnit makes a new instance per test, so each test gets its own folder, which
    /// Dispose deletes.
    /// </summary>
    public class CacheTests : IDisposable
    {
        private readonly string folder = Core.TempFolder();

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        [Fact]
        public void FlightCache_IsReloadedWithBothDirections_AndAnUnreadableCacheLeavesTheRepositoryEmptyAndUninitialized_AndANullModelIsCachedAsTheStub()
        {
            var config = new Config(folder);
            var empty = Core.Make<IFlightsRepository>("FlightsRepository", config);
            Assert.False(empty.TryInitialize());
            Assert.Null(empty.LastModifiedDate);
            var now = new DateTime(2014, 5, 1, 12, 0, 0);
            // Update also writes the cache that the next repository reads. The dashboard holds one
            // flight of each direction, so both subtypes must survive the round trip.
            empty.Update(new FlightDashboardDto
            {
                ActualDate = now,
                Flights = new FlightDetailsDto[]
                {
                    new FlightDetailsArrivalDto { Id = "A1", ScheduledDate = now, Status = new FlightStatusDto() },
                    new FlightDetailsDepartureDto { Id = "D1", Gate = "D21", ScheduledDate = now, Status = new FlightStatusDto() }
                }
            });

            var reloaded = Core.Make<IFlightsRepository>("FlightsRepository", config);
            Assert.True(reloaded.TryInitialize());
            Assert.True(reloaded.IsDataFromCache);
            Assert.Equal(now, reloaded.LastModifiedDate);
            Assert.Equal("A1", reloaded.GetFlightsByType<FlightDetailsArrivalDto>().Single().Id);
            Assert.Equal("D21", reloaded.GetFlightsByType<FlightDetailsDepartureDto>().Single().Gate);

            // The flights cache is cut off mid-element, so TryInitialize fails and leaves neither
            // flights nor a date.
            File.WriteAllText(Path.Combine(folder, "flightrepository_en.cache"), "<FlightDashboardDto><Flights>");
            var broken = Core.Make<IFlightsRepository>("FlightsRepository", config);
            Assert.False(broken.TryInitialize());
            Assert.Empty(broken.GetFlights());
            Assert.Null(broken.LastModifiedDate);

            // A null update must not throw, and a new repository on the folder then gives no
            // hotels.
            Core.Make<IHotelRepository>("HotelRepository", config).Update(null);
            Assert.Empty(Core.Make<IHotelRepository>("HotelRepository", config).GetHotels());
        }

        [Fact]
        public void BannerCache_IsReloaded_CleanUpDeletesStrayFiles_OrAllFilesWhenAPictureIsMissing_AndAnUnreadableListGivesNoBannersUntilItIsWrittenAgain()
        {
            var config = new Config(folder);
            var banners = Core.Make<IBannerRepository>("BannerRepository", config);
            var cache = Path.Combine(folder, "banners_cache_en");
            var models = new[] { new BannerModel { Id = "u1", ETag = "e1", Name = "b1.jpg" }, new BannerModel { Id = "u2", ETag = "e2", Name = "b2.jpg" } };
            foreach (var model in models)
            {
                // Pictures are written where a download would put them. Judging by the listing
                // below, e1 and b1.jpg give e1_b1.jpg.
                File.WriteAllText(banners.GetAbsoluteFilePath(model.ETag, model.Name), model.Id);
            }

            // This picture has an ETag that no model lists, so the next repository's clean-up
            // deletes it.
            File.WriteAllText(Path.Combine(cache, "e0_b1.jpg"), "an older picture");
            banners.Update(models);

            var reloaded = Core.Make<IBannerRepository>("BannerRepository", config);
            Assert.Equal(new[] { "u1", "u2" }, reloaded.GetBanners().Select(b => b.Id));
            // Ordinal ordering puts container.meta first.
            Assert.Equal(new[] { "container.meta", "e1_b1.jpg", "e2_b2.jpg" }, Directory.GetFiles(cache).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal));

            // With one listed picture gone, the next repository drops every banner and empties the
            // cache folder, the list file included.
            File.Delete(banners.GetAbsoluteFilePath("e2", "b2.jpg"));
            Assert.Empty(Core.Make<IBannerRepository>("BannerRepository", config).GetBanners());
            Assert.Empty(Directory.GetFiles(cache));

            // A cut-off list file gives no banners. Writing again, by Update or by Remove,
            // replaces that file with a readable one.
            var meta = Path.Combine(cache, "container.meta");
            File.WriteAllText(meta, "<ArrayOfBannerModel><BannerModel>");
            var broken = Core.Make<IBannerRepository>("BannerRepository", config);
            Assert.Empty(broken.GetBanners());
            broken.Update(new BannerModel { Id = "u3", ETag = "e3", Name = "b3.jpg" });
            Assert.Equal("u3", broken.GetBanners().Single().Id);
            File.WriteAllText(meta, "<ArrayOfBannerModel><BannerModel>");
            Core.Make<IBannerRepository>("BannerRepository", config).Remove(new[] { "u3" });
            Assert.DoesNotContain("<BannerModel>", File.ReadAllText(meta));
        }

        [Fact]
        public void SiteCache_CleanUpKeepsOnlyTheCurrentVersionAndTheIntermediateCache_AndDeletesBrokenContainers()
        {
            var config = new Config(folder);
            var sites = new LocalSiteRepository(config);
            var version = sites.GenerateNewVersionPath("site");
            File.WriteAllText(Path.Combine(sites.GetSitePath("site"), version, "index.html"), "page");
            sites.Update(new KeyValuePair<string, SiteContainerModel>("site", new SiteContainerModel { ContainerPath = version, Elements = new[] { new SiteElement { ETag = "e1", Name = "index.html" } } }));
            // This is a version folder that the map does not name, so the clean-up deletes it.
            Directory.CreateDirectory(Path.Combine(sites.GetSitePath("site"), "20000101000000"));
            sites.StoreInIntermediateCache("site", sites.GetAbsoluteElementPath("site", "index.html"), new SiteElement { ETag = "e2", Name = "more.html" });

            // This container is broken, because its map lists gone.html, which was never written.
            sites.Update(new KeyValuePair<string, SiteContainerModel>("missing", new SiteContainerModel { ContainerPath = sites.GenerateNewVersionPath("missing"), Elements = new[] { new SiteElement { ETag = "e3", Name = "gone.html" } } }));
            Directory.CreateDirectory(Path.Combine(sites.GetSitePath("nomap"), "20000101000000"));

            // The clean-up keeps only the mapped site, with just its current version and its
            // intermediate cache. It answers null for the broken site and for the site without a
            // map.
            var reloaded = new LocalSiteRepository(config);
            Assert.Equal(new[] { "site" }, Directory.GetDirectories(Path.Combine(folder, "site_cache_en")).Select(Path.GetFileName));
            Assert.Equal(
                new[] { sites.GetIntermediateCachePath("site"), Path.Combine(sites.GetSitePath("site"), version) }.OrderBy(p => p),
                Directory.GetDirectories(sites.GetSitePath("site")).OrderBy(p => p));
            Assert.Equal("page", File.ReadAllText(reloaded.GetAbsoluteElementPath("site", "index.html")));
            Assert.Equal("e2", reloaded.GetIntermediateCache("site").Single().ETag);
            Assert.Null(reloaded.GetSiteMap("missing"));
            Assert.Null(reloaded.GetSiteMap("nomap"));

            reloaded.DropIntermediateCache("site");
            Assert.Empty(reloaded.GetIntermediateCache("site"));
        }

        [Fact]
        public void PreferenceArrays_RoundTrip_AShorterArrayLeavesNoStaleEntries_AndEmptyOrMissingArraysReadAsNull()
        {
            var home = Environment.GetEnvironmentVariable("HOME");
            // HOME is restored in finally, so other tests see the old value.
            Environment.SetEnvironmentVariable("HOME", folder);
            try
            {
                var context = new AppContext();
                var preferences = new AndroidLocalPreferences(context);
                preferences.SetArray("favorites", new[] { "a", "b", "c" });
                Assert.Equal(new[] { "a", "b", "c" }, preferences.GetArray("favorites"));
                // Array items sit under keys such as favorites_1, so going from three items to one
                // must also remove favorites_1 and favorites_2.
                preferences.SetArray("favorites", new[] { "x" });
                Assert.Equal(new[] { "x" }, preferences.GetArray("favorites"));
                var stored = context.GetSharedPreferences(context.PackageName, Android.Content.FileCreationMode.Private);
                Assert.Null(stored.GetString("favorites_1", null));
                Assert.Null(stored.GetString("favorites_2", null));

                // An empty array reads back as null, like one never set, while a missing single
                // property reads as an empty string.
                preferences.SetArray("favorites", new string[0]);
                Assert.Null(preferences.GetArray("favorites"));
                Assert.Null(preferences.GetArray("never-set"));
                Assert.Equal(string.Empty, preferences.GetProperty("never-set"));
            }
            finally
            {
                Environment.SetEnvironmentVariable("HOME", home);
            }
        }

        private sealed class AppContext : Android.Content.Context
        {
            /// <summary>
            /// A new Guid per context gives each test its own package name, and therefore its own
            /// preference store.
            /// </summary>
            private readonly string name = "tests-" + Guid.NewGuid().ToString("N");

            public override string PackageName => name;
        }
    }
}
