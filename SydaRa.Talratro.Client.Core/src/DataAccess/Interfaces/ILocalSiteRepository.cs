/*
 * Declares a store of site containers, updated with a string key and SiteContainerModel pair, with
 * per-container path lookups, new version path generation, a site map lookup and an intermediate
 * element cache that can be stored, listed, located on disk and dropped.
 */
using System.Collections.Generic;
using SydaRa.Talratro.Client.Core.Business.Model;
namespace SydaRa.Talratro.Client.Core.DataAccess.Interfaces
{
    public interface ILocalSiteRepository : IWritableRepository<KeyValuePair<string, SiteContainerModel>>
    {
        string GetSitePath(string container);
        string GenerateNewVersionPath(string container);
        string GetAbsoluteElementPath(string container, string name);
        void StoreInIntermediateCache(string container, string elementPath, SiteElement element);
        SiteElement[] GetIntermediateCache(string container);
        string GetIntermediateCacheFilePath(string container, SiteElement element);
        void DropIntermediateCache(string container);
        SiteContainerModel GetSiteMap(string container);
    }
}
