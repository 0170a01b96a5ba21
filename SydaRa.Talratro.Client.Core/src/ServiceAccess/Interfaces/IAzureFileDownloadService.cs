/*
 * Declares async blob listing by relative URL and a cancellable file download taking header names
 * to parse and an optional ETag, returning a string dictionary.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using SydaRa.Talratro.Client.Core.Business.Azure;
namespace SydaRa.Talratro.Client.Core.ServiceAccess.Interfaces
{
    public interface IAzureFileDownloadService
    {
        Task<BlobList> GetBlobList(string relativeUrl);
        Task<Dictionary<string, string>> DownloadFile(string url, string fileName, string[] parseHeaders, CancellationToken cancellationToken, string eTag = null);
    }
}
