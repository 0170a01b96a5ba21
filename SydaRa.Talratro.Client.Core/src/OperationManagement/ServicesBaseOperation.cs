/*
 * Provides the shared picture-caching step for operations that load service listings; subclasses
 * supply the IOperation members and call GetImageFiles once their listing has arrived. Next to
 * each picture the step keeps an empty marker file whose name ends in the ETag last received, and
 * it sends that ETag with the next download request. After a download it swaps the marker for one
 * carrying the new ETag. Configuration and FileService are set by the constructor and read by
 * GetImageFiles.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SydaRa.Talratro.Client.Core.Business.Model;
using SydaRa.Talratro.Client.Core.Configuration.Interfaces;
using SydaRa.Talratro.Client.Core.OperationManagement.Interfaces;
using SydaRa.Talratro.Client.Core.ServiceAccess.Exceptions;
using SydaRa.Talratro.Client.Core.ServiceAccess.Interfaces;

namespace SydaRa.Talratro.Client.Core.OperationManagement
{
    public abstract class ServicesBaseOperation : IOperation
    {
        protected ServicesBaseOperation(IAzureFileDownloadService fileService, IConfiguration configuration)
        {
            FileService = fileService;
            Configuration = configuration;
        }

        public abstract DateTime? LastExecuted { get; set; }

        public abstract string Name { get; }

        public abstract bool NonBlocking { get; }

        public abstract double Period { get; }

        public abstract int Priority { get; }

        protected IConfiguration Configuration { get; set; }

        protected IAzureFileDownloadService FileService { get; set; }

        public abstract void Execute(Action<bool> executedHandler, CancellationToken cancellationToken);

        /// <summary>
        /// Downloads each listing's picture into the store subfolder and sets its FileName to the
        /// local path. A failing item is logged and the loop goes on with the next listing, so only
        /// that listing lacks its picture.
        /// </summary>
        protected async Task<bool> GetImageFiles(IEnumerable<IServicesModel> model, CancellationToken cancellationToken, string storeSubfolder)
        {
            var specialFolder = Configuration.SpecialFolder;
            var imageStoreDirectory = Path.Combine(specialFolder, storeSubfolder);

            // Creates the subfolder on first use; errors here, in the file listing below, or from
            // a null model at the foreach are not caught and leave the method as exceptions.
            if (!Directory.Exists(imageStoreDirectory))
            {
                Directory.CreateDirectory(imageStoreDirectory);
            }

            var files = Directory.GetFiles(imageStoreDirectory);

            foreach (var servicesModel in model)
            {
                try
                {
                    // Example: language "en" and Code "H7" give "en-H7.jpg", stored as
                    // SpecialFolder/hotels/en-H7.jpg when storeSubfolder is "hotels".
                    var serviceFile = Configuration.CurrentIsoLanguageName + "-" + servicesModel.Code + ".jpg";
                    var localFile = Path.Combine(specialFolder, storeSubfolder, serviceFile);

                    // Matches a marker such as "en-H7.jpg.abc"; the trailing dot keeps the picture
                    // "en-H7.jpg" itself from matching, and the marker's last dot-separated part,
                    // "abc", becomes the ETag sent with the request.
                    var currentFile = files.FirstOrDefault(x => x.Contains(serviceFile + "."));
                    string eTag = null;
                    if (currentFile != null)
                    {
                        eTag = currentFile.Split('.').Last();
                    }

                    try
                    {
                        // BaseStorageUrl is joined with no separator, so it must end with a slash;
                        // when no marker exists the ETag passed is null.
                        var headers = await FileService.DownloadFile(
                            $"{Configuration.BaseStorageUrl}promotion-services/{serviceFile}",
                            localFile,
                            null,
                            cancellationToken,
                            eTag);
                        var newEtag = headers.ContainsKey("ETag") ? headers["ETag"] : null;

                        if (newEtag != null)
                        {
                            // Writes an empty marker carrying the new ETag; the old marker is
                            // deleted just after, even when no ETag header came back.
                            using (File.Create(Path.Combine(imageStoreDirectory, serviceFile + "." + newEtag))) { }
                        }

                        if (currentFile != null)
                        {
                            File.Delete(currentFile);
                        }
                    }
                    catch (NotModifiedAccessException)
                    {
                    }
                    // Reached after a download or after a NotModifiedAccessException, which skips
                    // the marker swap and keeps the existing file; FileName points at the local
                    // path in both cases.
                    servicesModel.FileName = localFile;
                }
                catch (Exception ex)
                {
                    Shell.LoggingService.Warn("can't get image for hotel: " + servicesModel.Name, ex);
                }
            }

            // Item failures are logged and swallowed inside the loop, so any call that gets this
            // far reports true.
            return true;
        }
    }
}
