using SydaRa.Talratro.Client.Core.Business.Model;
namespace SydaRa.Talratro.Client.Core.DataAccess.Interfaces
{
    /// <summary>
    /// Promotion banners with their downloaded pictures; updated as a whole array or one banner
    /// at a time.
    /// </summary>
    public interface IBannerRepository : IWritableRepository<BannerModel[]>
    {
        string GetAbsoluteFilePath(string etag, string name);
        BannerModel[] GetBanners();
        void Remove(string[] ids);
        void Update(BannerModel model);
    }
}
