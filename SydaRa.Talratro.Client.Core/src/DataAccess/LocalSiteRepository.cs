/*
 * Keeps downloaded site containers on disk under a cache root for each language, with one
 * subfolder per container. Each subfolder holds an XML site map, timestamped version folders and
 * an intermediate cache of files named by ETag and element name. Site maps are held in a
 * dictionary after their first load and are written back by Update. The constructor removes
 * containers whose map is missing or incomplete and deletes version folders other than the current
 * one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using SydaRa.Talratro.Client.Core.Business.Model;
using SydaRa.Talratro.Client.Core.Configuration.Interfaces;
using SydaRa.Talratro.Client.Core.DataAccess.Interfaces;
using static SydaRa.Talratro.Client.Core.Shell;

namespace SydaRa.Talratro.Client.Core.DataAccess
{
    public class LocalSiteRepository : BaseRepository<KeyValuePair<string, SiteContainerModel>>, ILocalSiteRepository
    {
        /// <summary>
        /// This separator joins the ETag and the element name in intermediate cache file names. It
        /// must not occur inside either part, or GetIntermediateCache cannot split the name back.
        /// </summary>
        private const string DefaultSeparator = "{!@!}";


        /// <summary>
        /// This maps a container name to its loaded map. A null value marks a container dropped by
        /// cleanup, and GetSiteMap returns it as it is.
        /// </summary>
        private readonly Dictionary<string, SiteContainerModel> currentModel;

        private readonly string metaFile;

        private readonly string specialFolder;

        private readonly object syncObject = new object();


        #region Constructors

        public LocalSiteRepository(IConfiguration configuration)
        {
            this.currentModel = new Dictionary<string, SiteContainerModel>();

            // Each language gets its own cache root, so changing the language does not reuse
            // another language's files.
            this.specialFolder = Path.Combine(configuration.SpecialFolder, "site_cache_" + configuration.CurrentIsoLanguageName);

            if (!Directory.Exists(this.specialFolder))
            {
                Directory.CreateDirectory(this.specialFolder);
            }

            this.metaFile = "container.meta";

            // This must run after metaFile is set, because the cleanup reads each container's map
            // through GetSiteMap.
            this.TryCleanCache();
        }

        #endregion

        #region ILocalSiteRepository

        public void DropIntermediateCache(string container)
        {
            // The delete is recursive and throws if the folder does not exist.
            Directory.Delete(this.GetIntermediateCachePath(container), true);
        }

        public string GenerateNewVersionPath(string container)
        {
            string result;

            lock (this.syncObject)
            {
                // The folder name is the local time to the second. Two calls within the same
                // second return the same name and share the existing folder.
                var path = DateTime.Now.ToString("yyyyMMddHHmmss");
                var sitePath = Path.Combine(this.GetSitePath(container), path);

                if (!Directory.Exists(sitePath))
                {
                    Directory.CreateDirectory(sitePath);
                }

                result = path;
            }

            return result;
        }

        public string GetAbsoluteElementPath(string container, string name)
        {
            // The container needs a site map; without one, reading ContainerPath throws a
            // NullReferenceException.
            return Path.Combine(this.GetSitePath(container), this.GetSiteMap(container).ContainerPath, name);
        }

        public SiteElement[] GetIntermediateCache(string container)
        {
            var path = this.GetIntermediateCachePath(container);
            var result = new List<SiteElement>();
            if (Directory.Exists(path))
            {
                foreach (var file in Directory.GetFiles(path))
                {
                    var name = Path.GetFileName(file);
                    if (name != null)
                    {
                        // A name made of ETag, separator and element name splits into exactly two
                        // parts. Any other shape, such as a name with an empty part, is skipped.
                        var splitted = name.Split(new[] { DefaultSeparator }, StringSplitOptions.RemoveEmptyEntries);

                        if (splitted.Length == 2)
                        {
                            result.Add(new SiteElement
                            {
                                Name = splitted[1],
                                ETag = splitted[0]
                            });
                        }
                    }
                }
            }

            return result.ToArray();
        }

        public string GetIntermediateCacheFilePath(string container, SiteElement element)
        {
            return Path.Combine(this.GetIntermediateCachePath(container), element.ETag + DefaultSeparator + element.Name);
        }

        public string GetIntermediateCachePath(string container)
        {
            return Path.Combine(this.GetSitePath(container), "intermediate_сache");
        }

        public SiteContainerModel GetSiteMap(string container)
        {
            lock (this.syncObject)
            {
                // After the first successful load the map comes from memory, including the null
                // entries left by cleanup.
                if (this.currentModel.ContainsKey(container))
                {
                    return this.currentModel[container];
                }

                var sitemapMetafile = Path.Combine(this.GetSitePath(container), this.metaFile);

                if (!File.Exists(sitemapMetafile))
                {
                    return null;
                }

                try
                {
                    var serializer = new XmlSerializer(typeof(SiteContainerModel));

                    using (var input = File.OpenRead(sitemapMetafile))
                    {
                        this.currentModel[container] = (SiteContainerModel)serializer.Deserialize(input);
                    }

                    return this.currentModel[container];
                }
                catch (Exception ex)
                {
                    // A failed read is logged and not kept, so the next call tries the file again.
                    LoggingService.Error("Can't load local site map from cache", ex);

                    return null;
                }
            }
        }

        public string GetSitePath(string container)
        {
            return Path.Combine(this.specialFolder, container);
        }

        public void StoreInIntermediateCache(string container, string elementPath, SiteElement element)
        {
            var cachePath = this.GetIntermediateCachePath(container);
            if (!Directory.Exists(cachePath))
            {
                Directory.CreateDirectory(cachePath);
            }

            // A copy with the same ETag and name is overwritten; different ETags for one name are
            // kept side by side.
            File.Copy(elementPath, Path.Combine(cachePath, element.ETag + DefaultSeparator + element.Name), true);
        }

        public override void Update(KeyValuePair<string, SiteContainerModel> model)
        {
            lock (this.syncObject)
            {
                try
                {
                    this.BeginUpdate();

                    // The memory entry is set before the file is written. A failed write is only
                    // logged, and GetSiteMap still returns the new map.
                    this.currentModel[model.Key] = model.Value;
                    var serializer = new XmlSerializer(typeof(SiteContainerModel));
                    var sitePath = this.GetSitePath(model.Key);
                    var sitemapMetafile = Path.Combine(sitePath, this.metaFile);

                    if (!Directory.Exists(sitePath))
                    {
                        Directory.CreateDirectory(sitePath);
                    }

                    // FileMode.Create truncates any previous map file.
                    using (var output = File.Open(sitemapMetafile, FileMode.Create))
                    {
                        serializer.Serialize(output, model.Value);
                    }
                }
                catch (Exception ex)
                {
                    LoggingService.Error("Can't store site map in cache", ex);
                }
                finally
                {
                    // EndUpdate runs even when the write fails, closing the bracket opened by
                    // BeginUpdate.
                    this.EndUpdate();
                }
            }
        }

        #endregion

        #region Private

        private void TryCleanCache()
        {
            try
            {
                foreach (var containerPath in Directory.GetDirectories(this.specialFolder))
                {
                    string container = Path.GetFileName(containerPath);

                    if (container != null)
                    {
                        var map = this.GetSiteMap(container);
                        var intermediateCachePath = this.GetIntermediateCachePath(container);

                        // A missing or unreadable map leaves the whole container folder unusable,
                        // so the folder is removed.
                        if (map == null)
                        {
                            this.currentModel[container] = null;
                            Directory.Delete(containerPath, true);
                        }
                        else if (map.Elements.Any(x => !File.Exists(this.GetAbsoluteElementPath(container, x.Name))))
                        {
                            // This branch runs when an element listed in the map is absent from
                            // the current version folder, so the container is dropped as
                            // incomplete.
                            this.currentModel[container] = null;
                            Directory.Delete(containerPath, true);
                        }
                        else
                        {
                            foreach (var path in Directory.GetDirectories(containerPath))
                            {
                                var currentVersionPath = Path.Combine(this.GetSitePath(container), map.ContainerPath);

                                // Only the current version folder and the intermediate cache are
                                // kept. If ContainerPath names one timestamp folder, every other
                                // timestamp folder is deleted. Paths are compared as exact
                                // strings.
                                if (path != currentVersionPath && path != intermediateCachePath)
                                {
                                    Directory.Delete(path, true);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure stops the cleanup for the remaining containers; it is logged and
                // construction goes on.
                LoggingService.Error("Clean cache attemt failed", ex);
            }
        }

        #endregion
    }
}
