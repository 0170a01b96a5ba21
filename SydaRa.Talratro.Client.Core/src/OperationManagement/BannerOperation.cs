/*
 * Refreshes the locally cached promotional banners and the small sites their metadata points to,
 * using Azure Blob Storage listings. Execute lists the language-specific banner blobs and reuses a
 * cached banner when both its URL and ETag match. Otherwise it downloads the banner along with its
 * metadata. For each banner with a details container, it compares that container's listing with
 * the previous site version and with an intermediate cache, using CheckForDifferences. It then
 * builds a new version folder from copied and freshly downloaded files. A successful run sets the
 * next period to four hours and a failed one to five minutes; both paths end with EndUpdate and
 * the handler.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

using SydaRa.Talratro.Client.Core.Business.Azure;
using SydaRa.Talratro.Client.Core.Business.Model;
using SydaRa.Talratro.Client.Core.Configuration.Interfaces;
using SydaRa.Talratro.Client.Core.DataAccess.Interfaces;
using SydaRa.Talratro.Client.Core.OperationManagement.Interfaces;
using SydaRa.Talratro.Client.Core.ServiceAccess.Interfaces;

namespace SydaRa.Talratro.Client.Core.OperationManagement
{
    /// <summary>
    /// Reports a fixed name, priority 5 and a non-blocking flag, while Period changes with the
    /// outcome of the last Execute.
    /// </summary>
    public class BannerOperation : IOperation
    {
        /// <summary>
        /// Appended to "promotion" to form the container name, so the listing request starts with
        /// "promotion-android".
        /// </summary>
        private const string VersionPostfix = "-android";
        /// <summary>
        /// Kept in milliseconds: four hours is 14,400,000. A failed run lowers it to 300,000, which
        /// is five minutes.
        /// </summary>
        private double period = TimeSpan.FromHours(4).TotalMilliseconds;

        private readonly IBannerRepository bannerRepository;
        private readonly IConfiguration configuration;
        private readonly IAzureFileDownloadService fileService;
        private readonly ILocalSiteRepository siteRepository;

        public BannerOperation(
            IBannerRepository bannerRepository,
            IAzureFileDownloadService fileService,
            IConfiguration configuration,
            ILocalSiteRepository siteRepository)
        {
            this.siteRepository = siteRepository;
            this.configuration = configuration;
            this.fileService = fileService;
            this.bannerRepository = bannerRepository;
        }

        /// <summary>
        /// Set at the end of every Execute, whether it succeeded or failed.
        /// </summary>
        public DateTime? LastExecuted { get; set; }

        public string Name
        {
            get { return "BannerOperation"; }
        }

        public bool NonBlocking
        {
            get { return true; }
        }

        public double Period
        {
            get
            {
                return period;
            }
        }

        public int Priority
        {
            get { return 5; }
        }

        /// <summary>
        /// This is async void, so callers cannot await it. Completion is signalled only through
        /// executedHandler, which is passed true whether the run succeeded or failed.
        /// </summary>
        public async void Execute(Action<bool> executedHandler, CancellationToken cancellationToken)
        {
            Shell.LoggingService.Debug("Starting banner operation");
            try
            {
                // Collects every banner in the current listing, whether reused or downloaded, for
                // the batch update after the loop.
                var banners = new List<BannerModel>();

                var cached = this.bannerRepository.GetBanners();

                // The Blob REST query restype=container&comp=list lists blobs, and the prefix
                // keeps only names starting with "banner-" plus the language code, e.g.
                // "banner-en".
                var blobList =
                    await
                        this.fileService.GetBlobList(
                            string.Format(
                                "promotion{0}?restype=container&comp=list&prefix=banner-{1}",
                                VersionPostfix,
                                this.configuration.CurrentIsoLanguageName));

                // If the listing or its blob collection is null, the loop is skipped and an empty
                // array is written below; the run still counts as a success.
                if (blobList != null && blobList.Blobs != null)
                {
                    foreach (var banner in blobList.Blobs)
                    {
                        cancellationToken.ThrowIfCancellationRequested();

                        // A changed blob carries a new ETag, so matching on both URL and ETag
                        // forces a re-download whenever the content changes.
                        var cachedBanner = cached.FirstOrDefault(x => x.Id == banner.Url && x.ETag == banner.Properties.Etag);

                        BannerModel newModel;

                        if (cachedBanner == null)
                        {
                            // The ETag takes part in building the path, so each content version
                            // gets its own file.
                            var fileName = this.bannerRepository.GetAbsoluteFilePath(banner.Properties.Etag, banner.Name);
                            // The array names the metadata keys to fetch with the file, and the
                            // returned properties are read back by those same five keys.
                            var properties =
                                await
                                    this.fileService.DownloadFile(
                                        banner.Url,
                                        fileName,
                                        new[]
                                            {
                                                "phone_number", "details_container", "details_url", "banner_name",
                                                "promotion_title"
                                            },
                                        cancellationToken);

                            newModel = new BannerModel
                            {
                                Id = banner.Url,
                                ETag = banner.Properties.Etag,
                                Name = banner.Name,
                                PhoneNumber = properties["phone_number"],
                                DetailsContainer = properties["details_container"],
                                DetailsUrl = properties["details_url"],
                                BannerName = properties["banner_name"],
                                PromotionTitle = properties["promotion_title"]
                            };

                            Shell.LoggingService.Debug("Banner updated " + banner.Name);
                        }
                        else
                        {
                            newModel = cachedBanner;
                            Shell.LoggingService.Debug("No need to update banner " + banner.Name);
                        }

                        banners.Add(newModel);

                        // The site check also runs for reused banners, so a site can be refreshed
                        // even when the banner image is unchanged.
                        var detailsContainer = newModel.DetailsContainer;

                        if (!string.IsNullOrEmpty(detailsContainer))
                        {
                            Shell.LoggingService.Debug("Checkin site for banner " + banner.Name);
                            // This call has no prefix, so it lists every blob in the details
                            // container.
                            BlobList availableBlobs =
                                await
                                    this.fileService.GetBlobList(
                                        newModel.DetailsContainer + "?restype=container&comp=list");

                            if (availableBlobs != null && availableBlobs.Blobs != null)
                            {
                                // Starts as the full listing, and CheckForDifferences removes each
                                // entry that is already available locally, leaving only the blobs
                                // to download. notChanged pairs each reusable element with true if
                                // it comes from the intermediate cache and false if it comes from
                                // the previous version.
                                var availableBlobList = new List<Blob>(availableBlobs.Blobs);
                                var notChanged = new List<Tuple<SiteElement, bool>>();
                                var cachedSite = this.siteRepository.GetSiteMap(detailsContainer);
                                if (cachedSite != null)
                                {
                                    CheckForDifferences(
                                        cancellationToken,
                                        availableBlobList,
                                        notChanged,
                                        availableBlobs.Blobs,
                                        cachedSite.Elements,
                                        false);
                                }

                                // Holds files stored by StoreInIntermediateCache during a run that
                                // ended before Update. Checking it lets a retried run reuse those
                                // files instead of downloading them again.
                                var intermediate = this.siteRepository.GetIntermediateCache(detailsContainer);
                                CheckForDifferences(
                                    cancellationToken,
                                    availableBlobList,
                                    notChanged,
                                    availableBlobs.Blobs,
                                    intermediate,
                                    true);

                                Shell.LoggingService.DebugFormatted(
                                    "Site differences {0} for banner {1}",
                                    availableBlobList.Count,
                                    banner.Name);

                                // A count of zero means every remote file matched a cached one, so
                                // no new version is built. For example, three blobs that all match
                                // leave the count at 0.
                                if (availableBlobList.Count > 0)
                                {
                                    var model = new SiteContainerModel();

                                    // Every change produces a fresh version folder under the site
                                    // path, so files are never written into the version currently
                                    // in use.
                                    var newVersion =
                                        this.siteRepository.GenerateNewVersionPath(detailsContainer);

                                    model.ContainerPath = newVersion;

                                    var fullNewVersionName =
                                        Path.Combine(
                                            this.siteRepository.GetSitePath(detailsContainer),
                                            newVersion);

                                    var totalElements = new List<SiteElement>();

                                    // Unchanged files are copied into the new folder first, with
                                    // overwrite enabled, so the version is complete without
                                    // downloading them.
                                    foreach (var element in notChanged)
                                    {
                                        var destFileName = Path.Combine(fullNewVersionName, element.Item1.Name);
                                        var sourceFileName = element.Item2
                                                                 ? this.siteRepository.GetIntermediateCacheFilePath(
                                                                     detailsContainer,
                                                                     element.Item1)
                                                                 : this.siteRepository.GetAbsoluteElementPath(
                                                                     detailsContainer,
                                                                     element.Item1.Name);

                                        File.Copy(sourceFileName, destFileName, true);

                                        totalElements.Add(
                                            new SiteElement
                                                {
                                                    ETag = element.Item1.ETag,
                                                    Name = element.Item1.Name
                                                });

                                        Shell.LoggingService.DebugFormatted(
                                            "Site element {0} for banner {1} copied from {2}", element.Item1.Name,
                                            banner.Name, element.Item2 ? "intermediate cache" : "previous version");
                                    }

                                    // Whatever is left after both comparisons is downloaded into
                                    // the new version folder.
                                    foreach (var blob in availableBlobList)
                                    {
                                        cancellationToken.ThrowIfCancellationRequested();

                                        var fileName = Path.Combine(fullNewVersionName, blob.Name);
                                        var properties =
                                            await this.fileService.DownloadFile(blob.Url, fileName, null, cancellationToken);

                                        // If the response has no ETag, the empty string fails the
                                        // comparison below and the run is aborted.
                                        var downloadedETag = properties.ContainsKey("ETag")
                                                                 ? properties["ETag"]
                                                                 : string.Empty;

                                        // Catches a blob that changed between listing and
                                        // download. The InvalidDataException is logged at debug
                                        // level and leads to a retry in five minutes.
                                        if (downloadedETag != blob.Properties.Etag)
                                        {
                                            throw new InvalidDataException(
                                                string.Format(
                                                    "Blob was changed {0}. Expected {1} was {2}",
                                                    blob.Url,
                                                    blob.Properties.Etag,
                                                    downloadedETag));
                                        }

                                        var siteElement = new SiteElement
                                                              {
                                                                  ETag = blob.Properties.Etag,
                                                                  Name = blob.Name
                                                              };

                                        totalElements.Add(siteElement);

                                        // Each file is recorded right after it downloads, so a
                                        // later failure in this loop leaves it reusable by the
                                        // next run.
                                        this.siteRepository.StoreInIntermediateCache(detailsContainer, fileName, siteElement);


                                        Shell.LoggingService.DebugFormatted(
                                            "Site element {0} for banner {1} updated", blob.Name, banner.Name);
                                    }

                                    model.Elements = totalElements.ToArray();

                                    // The new version is stored only after every file has been
                                    // copied or downloaded. The intermediate cache is then dropped
                                    // because its files now live in that version.
                                    this.siteRepository.Update(new KeyValuePair<string, SiteContainerModel>(detailsContainer, model));
                                    this.siteRepository.DropIntermediateCache(detailsContainer);
                                }

                                // Set whenever the details listing was obtained, including when no
                                // new version was needed.
                                newModel.SiteCached = true;
                            }
                        }

                        // Each banner is persisted as soon as it is processed, in addition to the
                        // full batch written after the loop.
                        this.bannerRepository.Update(newModel);
                    }
                }

                Shell.LoggingService.Debug("BannerOperation Ok");
                // Writes the complete list gathered in this run, reused and new banners alike.
                this.bannerRepository.Update(banners.ToArray());

                this.LastExecuted = DateTime.Now;
                // Restores the normal four-hour interval after any earlier failure had shortened
                // it.
                this.period = TimeSpan.FromHours(4).TotalMilliseconds;
            }
            catch (Exception ex)
            {
                // Cancellation includes the ThrowIfCancellationRequested checks in the loops. Only
                // unexpected errors are logged as warnings.
                if (ex is OperationCanceledException)
                {
                    Shell.LoggingService.Debug("BannerOperation cancelled");
                }
                else if (ex is InvalidDataException)
                {
                    Shell.LoggingService.DebugFormatted(
                         "BannerOperation data mismatch. {0}", ex.Message);
                }
                else
                {
                    Shell.LoggingService.Warn("BannerOperation error ", ex);
                }

                this.LastExecuted = DateTime.Now;
                // A shorter period makes the retry come sooner after any failure.
                this.period = TimeSpan.FromMinutes(5).TotalMilliseconds;
            }

            // Runs after both the success and the failure paths, so the repository's update is
            // always ended.
            this.bannerRepository.EndUpdate();

            if (executedHandler != null)
                executedHandler(true);
        }

        /// <summary>
        /// Each blob whose name and ETag both match an element of cache is added to notChanged,
        /// tagged with isFromIntermediate, and removed from difference. For example, with blobs
        /// a(E1) and b(E2) and a cache holding a(E1) and b(E9), a is reused and b stays in
        /// difference. A null or empty cache changes nothing. The loop runs over blobs rather than
        /// difference, so removing entries never changes the collection being enumerated.
        /// </summary>
        private static void CheckForDifferences(
            CancellationToken cancellationToken,
            ICollection<Blob> difference,
            ICollection<Tuple<SiteElement, bool>> notChanged,
            IEnumerable<Blob> blobs,
            ICollection<SiteElement> cache,
            bool isFromIntermediate)
        {
            if (cache != null && cache.Count > 0)
            {
                foreach (var element in blobs)
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    var sameName = cache.FirstOrDefault(x => x.ETag == element.Properties.Etag && x.Name == element.Name);
                    if (sameName != null)
                    {
                        notChanged.Add(
                            new Tuple<SiteElement, bool>(sameName, isFromIntermediate));

                        difference.Remove(element);
                    }
                }
            }
        }
    }
}
