/*
 * A container path with the elements it holds, each element named and tagged with an ETag.
 */
namespace SydaRa.Talratro.Client.Core.Business.Model
{
    public class SiteContainerModel
    {
        public string ContainerPath { get; set; }

        public SiteElement[] Elements { get; set; }
    }

    public class SiteElement
    {
        public string ETag { get; set; }

        public string Name { get; set; }
    }
}
