/*
 * Data for one banner, kept as an array in the banner cache's meta file; Id picks the entry to
 * replace or remove, and ETag with Name names its cached file.
 */
namespace SydaRa.Talratro.Client.Core.Business.Model
{
    public class BannerModel
    {
        public string DetailsContainer { get; set; }

        public string BannerName { get; set; }

        public string PromotionTitle { get; set; }

        public string DetailsUrl { get; set; }

        public string ETag { get; set; }

        public string Name { get; set; }

        public string Id { get; set; }

        public string PhoneNumber { get; set; }
        public bool SiteCached { get; set; }
    }
}
