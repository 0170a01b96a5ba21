/*
 * Keeps the banner list in memory and in an XML meta file inside a per-language cache folder,
 * which also holds each banner's file under the name ETag_Name. The list is read from disk on the
 * first GetBanners call and then served from memory; Update and Remove replace it and rewrite the
 * whole file. All reads and writes take one lock, and each write is bracketed by BeginUpdate and
 * EndUpdate so listeners hear of it. The constructor creates the folder and runs a cleanup that
 * deletes files no banner refers to.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using SydaRa.Talratro.Client.Core.Business.Model;
using SydaRa.Talratro.Client.Core.Configuration.Interfaces;
using SydaRa.Talratro.Client.Core.DataAccess.Interfaces;

namespace SydaRa.Talratro.Client.Core.DataAccess
{
    internal class BannerRepository : BaseRepository<BannerModel[]>, IBannerRepository
    {
        private readonly string metaFile;
        private readonly string specialFolder;

        private readonly object syncObject = new object();
        /// <summary>
        /// Null means not yet loaded, or dropped after a failed read or a cache wipe; the next
        /// GetBanners call reads the meta file again.
        /// </summary>
        private BannerModel[] currentModel;

        public BannerRepository(IConfiguration configuration)
        {
            // One folder per language, e.g. banners_cache_en under the configured special folder,
            // so each language gets a separate cache.
            specialFolder = Path.Combine(configuration.SpecialFolder,
                "banners_cache_" + configuration.CurrentIsoLanguageName);
            if (!Directory.Exists(specialFolder))
            {
                Directory.CreateDirectory(specialFolder);
            }

            metaFile = Path.Combine(specialFolder, "container.meta");

            // Runs after metaFile is set, because the cleanup loads the banner list from it.
            TryCleanCache();
        }

        protected string CacheFolder
        {
            get { return specialFolder; }
        }

        /// <summary>
        /// Get ablosute file path with specified name.
        /// </summary>
        public string GetAbsoluteFilePath(string etag, string name)
        {
            // For ETag "e1" and name "a.png" this gives e1_a.png in the cache folder, so a changed
            // ETag yields a new file name.
            return Path.Combine(this.CacheFolder, etag + "_" + name);
        }

        public BannerModel[] GetBanners()
        {
            lock (this.syncObject)
            {
                if (this.currentModel == null)
                {
                    if (!File.Exists(this.metaFile))
                    {
                        // A missing meta file counts as an empty list, and that list is kept, so
                        // the file is not checked again until an update writes it.
                        this.currentModel = new BannerModel[0];
                    }
                    else
                    {
                        try
                        {
                            XmlSerializer serializer = new XmlSerializer(typeof (BannerModel[]));

                            using (FileStream deserializationStream = File.OpenRead(this.metaFile))
                            {
                                this.currentModel = (BannerModel[]) serializer.Deserialize(deserializationStream);
                            }
                        }
                        catch (Exception processException)
                        {
                            Shell.LoggingService.Error("Can't load banners from cache", processException);

                            // currentModel stays null and the empty array is not kept, so each
                            // later call tries the file again.
                            this.currentModel = null;

                            return new BannerModel[0];
                        }
                    }
                }

                // Callers get the stored array itself, not a copy.
                return this.currentModel;
            }
        }

        public void Remove(string[] ids)
        {
            List<BannerModel> oldArray;
            // Monitor locks are re-entrant, so the GetBanners call below takes the same lock
            // without blocking.
            lock (this.syncObject)
            {
                try
                {
                    this.BeginUpdate();

                    // Copies the list GetBanners gives, which loads it when currentModel is null
                    // (after a wipe or a failed read).
                    oldArray = new List<BannerModel>(this.GetBanners());

                    // Drops every banner whose Id appears in ids; ids that match nothing are
                    // ignored.
                    oldArray.RemoveAll(x => ids.Any(y => y == x.Id));

                    this.currentModel = oldArray.ToArray();

                    XmlSerializer serializer = new XmlSerializer(typeof (BannerModel[]));

                    // FileMode.Create truncates an existing file, so the whole list is rewritten
                    // each time.
                    using (FileStream serializationStream = File.Open(this.metaFile, FileMode.Create))
                    {
                        serializer.Serialize(serializationStream, this.currentModel);
                    }
                }
                catch (Exception processException)
                {
                    Shell.LoggingService.Error("Can't store banners in cache", processException);
                }
                finally
                {
                    this.EndUpdate();
                }
            }            
        }

        public override void Update(BannerModel[] model)
        {
            lock (this.syncObject)
            {
                try
                {
                    this.BeginUpdate();

                    // The in-memory list is replaced before the write, so if serialising fails the
                    // new list is still served until the repository is recreated, and only the
                    // file keeps the old one.
                    this.currentModel = model;

                    XmlSerializer serializer = new XmlSerializer(typeof (BannerModel[]));

                    using (FileStream serializationStream = File.Open(this.metaFile, FileMode.Create))
                    {
                        serializer.Serialize(serializationStream, model);
                    }
                }
                catch (Exception processException)
                {
                    Shell.LoggingService.Error("Can't store banners in cache", processException);
                }
                finally
                {
                    this.EndUpdate();
                }
            }
        }

        public void Update(BannerModel model)
        {
            lock (this.syncObject)
            {
                try
                {
                    this.BeginUpdate();

                    var oldArray = new List<BannerModel>(this.GetBanners());

                    // Matching is by Id; a banner with a new Id is appended at the end.
                    var old = oldArray.FirstOrDefault(x => x.Id == model.Id);

                    if (old == null)
                    {
                        oldArray.Add(model);
                    }
                    else
                    {
                        // Fields are copied onto the existing object, which is also an element of
                        // the array returned by earlier GetBanners calls, so holders of that array
                        // see the new values.
                        old.DetailsUrl = model.DetailsUrl;
                        old.DetailsContainer = model.DetailsContainer;
                        old.ETag = model.ETag;
                        old.PhoneNumber = model.PhoneNumber;
                        old.SiteCached = model.SiteCached;

                        old.Name = model.Name;
                        old.BannerName = model.BannerName;
                        old.PromotionTitle = model.PromotionTitle;
                    }

                    this.currentModel = oldArray.ToArray();

                    XmlSerializer serializer = new XmlSerializer(typeof (BannerModel[]));

                    using (FileStream serializationStream = File.Open(this.metaFile, FileMode.Create))
                    {
                        serializer.Serialize(serializationStream, this.currentModel);
                    }
                }
                catch (Exception processException)
                {
                    Shell.LoggingService.Error("Can't store banners in cache", processException);
                }
                finally
                {
                    this.EndUpdate();
                }
            }
        }

        /// <summary>
        /// Remove all unnecessary files.
        /// </summary>
        private void TryCleanCache()
        {
            try
            {
                var banners = this.GetBanners();

                // If any listed banner file is missing, the whole folder is wiped, including the
                // meta file, and the loaded list with it.
                if (banners.Any(x => !File.Exists(this.GetAbsoluteFilePath(x.ETag, x.Name))))
                {
                    string[] files = Directory.GetFiles(this.specialFolder);

                    foreach (string file in files)
                    {
                        File.Delete(file);
                    }

                    this.currentModel = null;

                    return;
                }

                // Keeps only each banner's ETag_Name file and the meta file. If the meta file
                // could not be read, banners is empty, All is true for every file, and everything
                // but the meta file is deleted.
                var filesForRemove = Directory.GetFiles(this.specialFolder)
                    .Where(@file => banners.All(x => this.GetAbsoluteFilePath(x.ETag, x.Name) != file) && @file != this.metaFile);

                foreach (string file in filesForRemove)
                {
                    File.Delete(file);
                }
            }
            catch (Exception cleanException)
            {
                Shell.LoggingService.Error("Clean cache attemt failed", cleanException);
            }
        }
    }
}
