// The rules the banners rest on: BannerOperation with the real repositories and download service against the backend
// stand-in (a copy of its data that the tests change); a thin wrapper records downloads and can change a blob on the
// backend right after it was listed.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SydaRa.Talratro.Client.Core.Business.Azure;
using SydaRa.Talratro.Client.Core.DataAccess;
using SydaRa.Talratro.Client.Core.DataAccess.Interfaces;
using SydaRa.Talratro.Client.Core.OperationManagement;
using SydaRa.Talratro.Client.Core.ServiceAccess;
using SydaRa.Talratro.Client.Core.ServiceAccess.Interfaces;
using Xunit;

namespace SydaRa.Talratro.Client.Tests
{
    /// <summary>
    /// Each test drives full runs of BannerOperation through Run, which waits for the completion
    /// callback, then checks the recorded downloads and what the repositories keep on disk. xUnit
    /// builds a new instance per test, so each test gets its own backend and an empty cache folder,
    /// and Dispose removes both. A complete run leaves Period at four hours. A run cut short by a
    /// changed blob leaves it at five minutes, and the elements fetched so far wait in the site's
    /// intermediate cache for the retry.
    /// </summary>
    public class BannerOperationTests : IDisposable
    {
        private const string Site = "promo-dutyfree-en";
        private readonly Stage stage = new Stage(copyData: true);
        private readonly string folder = Core.TempFolder();
        private readonly Config config;
        private readonly Files files;
        private readonly IBannerRepository banners;
        private readonly LocalSiteRepository sites;
        private readonly BannerOperation operation;

        public BannerOperationTests()
        {
            stage.StartBackend();
            config = new Config(folder, stage.Url);
            files = new Files(new AzureFileDownloadService(new SerializationManager(), config));
            // The repository is built by name through Core.Make, and the same call on the same
            // config later acts as an app restart.
            banners = Core.Make<IBannerRepository>("BannerRepository", config);
            sites = new LocalSiteRepository(config);
            operation = new BannerOperation(banners, files, config, sites);
        }

        public void Dispose()
        {
            stage.Dispose();
            Directory.Delete(folder, true);
        }

        [Fact]
        public void ACachedBannerIsReused_AndAChangedETagDownloadsTheNewPictureUnderANewName()
        {
            // A first run on an empty cache fetches both banner pictures and the three elements of
            // the one site, which only the first banner links to.
            Run();
            Assert.Equal(new[] { "banner-en-1.jpg", "banner-en-2.jpg", "index.html", "more.html", "picture.jpg" }, files.Downloads.OrderBy(n => n));
            var first = banners.GetBanners();
            Assert.Equal(new[] { true, false }, first.Select(b => b.SiteCached));
            Assert.Equal("promo-dutyfree-en", first[0].DetailsContainer);
            var etags = first.Select(b => b.ETag).ToArray();

            Run();
            Assert.Empty(files.Downloads);

            // Appending to the blob changes its ETag, so only that banner is fetched again, and it
            // is stored at a path built from the new ETag.
            File.AppendAllText(Path.Combine(stage.Data, "storage", "promotion-android", "banner-en-2.jpg"), "changed");
            Run();
            Assert.Equal(new[] { "banner-en-2.jpg" }, files.Downloads);
            var second = banners.GetBanners();
            Assert.Equal(etags[0], second[0].ETag);
            Assert.NotEqual(etags[1], second[1].ETag);
            Assert.True(File.Exists(banners.GetAbsoluteFilePath(second[1].ETag, "banner-en-2.jpg")));
            Assert.Equal(TimeSpan.FromHours(4).TotalMilliseconds, operation.Period);
        }

        [Fact]
        public void ABlobChangedBetweenListingAndDownload_AbortsTheRun_KeepsWhatWasFetched_AndTheRetryCompletesTheSite()
        {
            Run();
            var before = sites.GetSiteMap(Site);
            Thread.Sleep(1100); // a new site version is a folder named by the second
            File.AppendAllText(Path.Combine(stage.Data, "storage", Site, "index.html"), "<!-- new -->");
            File.AppendAllText(Path.Combine(stage.Data, "storage", Site, "more.html"), "<!-- new -->");
            // The hook runs after the site container is listed and before its blobs are fetched,
            // so more.html changes again and no longer matches the ETag that was listed.
            files.AfterListing = container =>
            {
                if (container.StartsWith(Site))
                {
                    File.AppendAllText(Path.Combine(stage.Data, "storage", Site, "more.html"), "<!-- newer -->");
                }
            };
            // Run still expects true, so the abort is not reported as a failure. Only the listed
            // index.html reaches the intermediate cache, and the old site map stays in use.
            Run();
            Assert.Equal(new[] { "index.html", "more.html" }, files.Downloads);
            Assert.Same(before, sites.GetSiteMap(Site));
            Assert.Equal(new[] { "index.html" }, sites.GetIntermediateCache(Site).Select(e => e.Name));
            Assert.Equal(TimeSpan.FromMinutes(5).TotalMilliseconds, operation.Period);

            // The retry takes index.html from the intermediate cache, downloads only more.html and
            // switches the map to a new version folder.
            files.AfterListing = container => { };
            Run();
            Assert.Equal(new[] { "more.html" }, files.Downloads);
            var after = sites.GetSiteMap(Site);
            Assert.NotEqual(before.ContainerPath, after.ContainerPath);
            Assert.EndsWith("<!-- newer -->", File.ReadAllText(sites.GetAbsoluteElementPath(Site, "more.html")));
            Assert.EndsWith("<!-- new -->", File.ReadAllText(sites.GetAbsoluteElementPath(Site, "index.html")));
            Assert.Equal(new[] { "index.html", "more.html", "picture.jpg" }, after.Elements.Select(e => e.Name).OrderBy(n => n));
            Assert.Empty(sites.GetIntermediateCache(Site));
            Assert.Equal(TimeSpan.FromHours(4).TotalMilliseconds, operation.Period);
        }

        // A lost picture makes BannerRepository's clean-up empty the cache, so the next run downloads the banners again.
        [Fact]
        public void ABannerPictureLostFromTheCacheIsDownloadedAgainAfterARestart()
        {
            Run();
            var banner = banners.GetBanners()[1];
            var picture = banners.GetAbsoluteFilePath(banner.ETag, banner.Name);
            File.Delete(picture);
            var restarted = Core.Make<IBannerRepository>("BannerRepository", config);
            Run(new BannerOperation(restarted, files, config, new LocalSiteRepository(config)));
            Assert.True(File.Exists(picture));
            Assert.Equal(2, restarted.GetBanners().Length);
        }

        private void Run(BannerOperation run = null)
        {
            // Cleared first, so the assertions see only this run's files.
            files.Downloads.Clear();
            // The callback completes this task, and a timeout after 30 seconds or a false result
            // fails the test.
            var done = new TaskCompletionSource<bool>();
            (run ?? operation).Execute(ok => done.SetResult(ok), CancellationToken.None);
            Assert.True(done.Task.Wait(30000));
            Assert.True(done.Task.Result);
        }

        private sealed class Files : IAzureFileDownloadService
        {
            private readonly IAzureFileDownloadService inner;

            public Files(IAzureFileDownloadService inner)
            {
                this.inner = inner;
            }

            public readonly List<string> Downloads = new List<string>();
            /// <summary>
            /// Called with the listed path before the list is handed back, so a change it makes
            /// lands between listing and download.
            /// </summary>
            public Action<string> AfterListing = container => { };

            public async Task<BlobList> GetBlobList(string relativeUrl)
            {
                var list = await inner.GetBlobList(relativeUrl);
                AfterListing(relativeUrl);
                return list;
            }

            public Task<Dictionary<string, string>> DownloadFile(string url, string fileName, string[] parseHeaders, CancellationToken cancellationToken, string eTag = null)
            {
                // Keeps what follows the last slash, so a url ending in
                // /promotion-android/banner-en-2.jpg records banner-en-2.jpg. A url with no slash
                // gives -1 + 1 = 0 and is kept whole.
                Downloads.Add(url.Substring(url.LastIndexOf('/') + 1));
                return inner.DownloadFile(url, fileName, parseHeaders, cancellationToken, eTag);
            }
        }
    }
}
