/*
 * Downloads blobs from storage over HTTP and reads blob listings. DownloadFile can send a stored
 * ETag so that an unchanged blob raises NotModifiedAccessException instead of being downloaded
 * again. It returns the response's ETag plus any requested metadata headers, and it writes to disk
 * through a temporary file. GetBlobList prefixes the configured storage base URL and passes the
 * response body to the serialization manager. Both methods build their requests through
 * CreateBaseRequest, so they share one timeout and one decompression setting.
 */
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using SydaRa.Talratro.Client.Core.Business.Azure;
using SydaRa.Talratro.Client.Core.Configuration.Interfaces;
using SydaRa.Talratro.Client.Core.ServiceAccess.Exceptions;
using SydaRa.Talratro.Client.Core.ServiceAccess.Interfaces;

namespace SydaRa.Talratro.Client.Core.ServiceAccess
{
    public class AzureFileDownloadService : IAzureFileDownloadService
    {
        private readonly IConfiguration configuration;
        private readonly ISerializationManager serializationManager;

        public AzureFileDownloadService(ISerializationManager manager, IConfiguration configuration)
        {
            this.configuration = configuration;
            this.serializationManager = manager;
        }

        /// <summary>
        /// Builds the result dictionary from the response headers before the body is read, so a
        /// failed copy still leaves no partial result. The "ETag" key is always added, and its
        /// value is null if the header is absent. Only the body copy observes cancellationToken.
        /// </summary>
        public async Task<Dictionary<string, string>> DownloadFile(string url, string fileName,
                                                                   string[] parseHeaders,
                                                                   CancellationToken cancellationToken,
                                                                   string eTag = null)
        {
            var headers = new Dictionary<string, string>();

            var requestUri = new System.Uri(url);

            var webRequest = this.CreateBaseRequest(requestUri);
            // With If-None-Match set, an unchanged blob comes back as 304, which surfaces as a
            // WebException that the catch block converts.
            if (!string.IsNullOrEmpty(eTag))
                webRequest.Headers[HttpRequestHeader.IfNoneMatch] = eTag;

            try
            {
                using (WebResponse response = await webRequest.GetResponseAsync())
                {
                    headers.Add("ETag", response.Headers["ETag"]);

                    if (parseHeaders != null)
                    {
                        foreach (var parseHeader in parseHeaders)
                        {
                            // Each requested name is read from its "x-ms-meta-" header and stored
                            // under the bare name. A repeated name, or the name "ETag", makes Add
                            // throw ArgumentException.
                            headers.Add(parseHeader, response.Headers["x-ms-meta-" + parseHeader]);
                        }
                    }

                    // The body goes to fileName + "_" first, and the target is overwritten only
                    // after the whole copy finishes. If the copy fails or is cancelled, the
                    // existing target stays as it was and the temporary file is left behind.
                    var temporaryFileName = fileName + "_";

                    using (var responseStream = response.GetResponseStream())
                    using (var file = File.Create(temporaryFileName))
                    {
                        await responseStream.CopyToAsync(file, 4096, cancellationToken);
                    }

                    File.Copy(temporaryFileName, fileName, true);
                    File.Delete(temporaryFileName);
                }
            }
            catch (WebException webEx)
            {
                // The error response is disposed whether or not it is a 304. Any status other than
                // 304, or no response at all, is rethrown unchanged.
                using (var response = webEx.Response as HttpWebResponse)
                {
                    if (response != null && response.StatusCode == HttpStatusCode.NotModified)
                        throw new NotModifiedAccessException("File not modified");
                }

                throw;
            }

            return headers;
        }

        /// <summary>
        /// The relative URL is appended to BaseStorageUrl by plain string concatenation, so
        /// separators must already be correct. Errors are not translated.
        /// </summary>
        public async Task<BlobList> GetBlobList(string relativeUrl)
        {
            var url = this.configuration.BaseStorageUrl + relativeUrl;
            var requestUri = new System.Uri(url);

            var webRequest = this.CreateBaseRequest(requestUri);

            using (var response = await webRequest.GetResponseAsync())
            using (var sr = new StreamReader(response.GetResponseStream()))
            {
                return this.serializationManager.Deserialize<BlobList>(sr);
            }
        }

        /// <summary>
        /// Compressed bodies are inflated by the framework here, unlike BaseService, which decodes
        /// gzip by hand.
        /// </summary>
        private HttpWebRequest CreateBaseRequest(System.Uri requestUri)
        {
            HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(requestUri);

            httpWebRequest.Timeout = (int)this.configuration.DefaultTimeout.TotalMilliseconds;
            httpWebRequest.AutomaticDecompression = DecompressionMethods.Deflate | DecompressionMethods.GZip;

            return httpWebRequest;
        }
    }
}
