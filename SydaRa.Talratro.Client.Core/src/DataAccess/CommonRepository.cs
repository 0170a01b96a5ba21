/*
 * Holds one model of type T in memory and in a single XML file named from cacheName and the
 * current language; e.g. cacheName "x" with language "en" gives x_en.cache. GetCurrent loads the
 * model lazily: from the file when it can be read, or from CreateStubModel when the file is
 * missing or broken. IsInitialized becomes true only after a good file read or an Update, and
 * TryInitialize reports it. All access goes through one re-entrant lock.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using SydaRa.Talratro.Client.Core.Configuration.Interfaces;
using SydaRa.Talratro.Client.Core.DataAccess.Interfaces;

namespace SydaRa.Talratro.Client.Core.DataAccess
{
    public abstract class CommonRepository<T> : BaseRepository<T>
        where T : class
    {
        private readonly string cacheName;
        private readonly string metaFile;

        private readonly object syncObject = new object();
        private T currentModel;
        private bool isInitialized;

        protected CommonRepository(IConfiguration configuration, string cacheName)
        {
            this.cacheName = cacheName;
            metaFile = Path.Combine(configuration.SpecialFolder,
                cacheName + "_" + configuration.CurrentIsoLanguageName + ".cache");
        }

        public bool IsInitialized
        {
            get { return isInitialized; }
            protected set { isInitialized = value; }
        }

        /// <summary>
        /// True when the model came from the file, false after an Update.
        /// </summary>
        protected bool IsInitializedFromCache { get; set; }

        protected abstract T CreateStubModel();

        /// <summary>
        /// Virtual so subclasses can supply a serializer with extra types or overrides; the same
        /// serializer is used for both reading and writing.
        /// </summary>
        public virtual XmlSerializer CreateSerializer()
        {
            return new XmlSerializer(typeof (T));
        }

        public override bool TryInitialize()
        {
            lock (this.syncObject)
            {
                if (this.IsInitialized)
                {
                    return true;
                }

                // GetCurrent sets IsInitialized only on a successful file read; a stub leaves it
                // false.
                this.GetCurrent();

                if (this.isInitialized)
                {
                    // Raises UpdateEnded, with no BeginUpdate before it, once the model loads from
                    // cache; a repository that is already initialized returns true at the top
                    // without raising it.
                    EndUpdate();

                    return true;
                }

                return false;
            }
        }

        public sealed override void Update(T model)
        {
            lock (this.syncObject)
            {
                this.UpdateCore(model);
                // Set once UpdateCore returns, even when that call only logged a failed write.
                this.isInitialized = true;
            }
        }

        public virtual void UpdateCore(T model)
        {
            // A null model is stored as the stub, in memory and in the file, so a later start
            // reads the stub back.
            this.currentModel = model ?? this.CreateStubModel();
            this.IsInitializedFromCache = false;

            try
            {
                XmlSerializer serializer = this.CreateSerializer();

                using (FileStream serializationStream = File.Open(this.metaFile, FileMode.Create))
                {
                    serializer.Serialize(serializationStream, this.currentModel);
                }
            }
            catch (Exception processException)
            {
                Shell.LoggingService.Error("Cannot save to cache " + this.cacheName, processException);
            }
        }

        /// <summary>
        /// Get current value from cache if required or get current from inner value.
        /// </summary>
        protected T GetCurrent()
        {
            lock (this.syncObject)
            {
                // Once a stub has been assigned after a missing or unreadable file, currentModel
                // is non-null and the file is not read again until Update replaces the model.
                if (this.currentModel == null)
                {
                    if (File.Exists(this.metaFile))
                    {
                        // get data from cache use current serialization technique
                        try
                        {
                            XmlSerializer serializer = this.CreateSerializer();

                            using (FileStream deserializationStream = File.OpenRead(this.metaFile))
                            {
                                this.currentModel = (T) serializer.Deserialize(deserializationStream);
                            }

                            this.IsInitialized = true;
                            this.IsInitializedFromCache = true;
                        }
                        catch (Exception processException)
                        {
                            Shell.LoggingService.Error("Can't load from cache " + this.cacheName, processException);

                            this.currentModel = this.CreateStubModel();
                        }
                    }
                    else
                    {
                        this.currentModel = this.CreateStubModel();
                    }
                }

                return this.currentModel;
            }
        }
    }
}
