/*
 * Reads the app's XML configuration file once, in the constructor, and exposes the result through
 * IConfiguration. XPath queries pull the build type and two connection strings into fields; a
 * missing node gives an empty string rather than an error. The locale name is looked up in Android
 * string resources on every read, and the documents folder comes from the runtime environment. Any
 * load or parse failure is rethrown as a TypeInitializationException, so callers handle a single
 * exception type.
 */
using System;
using System.IO;
using System.Xml;
using Android.Content;
using SydaRa.Talratro.Client.Core.Configuration.Interfaces;

namespace SydaRa.Talratro.Client.Android.Configuration
{
	public class CoreConfiguration : IConfiguration
	{
        private readonly string connectionString;

        private readonly Context context;

        private readonly string storageConnectionString;

        public CoreConfiguration(Context context, FileInfo configFile)
		{
			try
			{
				XmlDocument doc = new XmlDocument();
				// With no resolver set, external DTDs and entities named in the file are not
				// fetched while it loads.
				doc.XmlResolver = null;
                doc.Load(configFile.FullName);

			    // The XPath ends in the value attribute, so Value is the setting text itself. When
			    // no add element has that key, SelectSingleNode returns null and the property is
			    // set to an empty string.
			    XmlNode buildTypeNode = doc.SelectSingleNode("/configuration/appSettings/add[@key=\"BuildType\"]/@value");
			    BuildType = buildTypeNode != null ? buildTypeNode.Value : string.Empty;

			    // Only the add element named "Talratro.Api" is read here. Its connectionString
			    // attribute is returned as BaseServiceUrl without being parsed.
			    XmlNode connectionStringNode = doc.SelectSingleNode("/configuration/connectionStrings/add[@name=\"Talratro.Api\"]/@connectionString");
                connectionString = connectionStringNode != null ? connectionStringNode.Value : string.Empty;
			    XmlNode storageConnectionStringNode =
					doc.SelectSingleNode(
						"/configuration/connectionStrings/add[@name=\"Talratro.Storage\"]/@connectionString");
                storageConnectionString = storageConnectionStringNode != null ? storageConnectionStringNode.Value : string.Empty;

                //timeout
				DefaultTimeout =  TimeSpan.FromSeconds(60);
			    this.context = context;
			}
			catch (Exception ex)
			{
				// The original exception is kept as InnerException. Because the constructor
				// throws, no half-built instance reaches the caller.
				throw new TypeInitializationException("Can't initialize core configuration", ex);
			}
		}
        #region implemented abstract members of IConfiguration

        public string BaseServiceUrl
        {
            get
            {
                return connectionString;
            }
        }

        public string BaseStorageUrl
        {
            get
            {
                return storageConnectionString;
            }
        }

        public string BuildType
        {
            get;
            private set;
        }

        public string CurrentIsoLanguageName
        {
            get
            {
                // The resource is resolved on every read, so the value follows the context's
                // resources at the time of the call.
                return context.GetString(Resource.String.txt_custom_iso_locale_name);
            }
        }

        public TimeSpan DefaultTimeout
        {
            get;
            private set;
        }

        public string SpecialFolder
        {
            get
            {
                return System.Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            }
        }

        #endregion

        public string GooglePlusClientId
        {
            get { return ""; }
        }

        public string ShareAppUrl
        {
            get { return ""; }
        }
	}
}
