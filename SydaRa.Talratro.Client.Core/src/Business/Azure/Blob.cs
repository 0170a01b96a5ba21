/*
 * Shapes for XmlSerializer to read a blob listing: an EnumerationResults root whose array items,
 * named Blob, each carry a name, a URL and an ETag.
 */
using System.Xml.Serialization;

namespace SydaRa.Talratro.Client.Core.Business.Azure
{
    public class Blob
    {
        public string Name { get; set; }

        public BlobProperties Properties { get; set; }

        public string Url { get; set; }
    }

    [XmlRoot(ElementName = "EnumerationResults")]
    public class BlobList
    {
        [XmlArrayItem(ElementName = "Blob")]
        public Blob[] Blobs { get; set; }
    }

    public class BlobProperties
    {
        public string Etag { get; set; }
    }
}
