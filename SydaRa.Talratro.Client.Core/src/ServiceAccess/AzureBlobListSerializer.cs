/*
 * Turns an XML blob listing read from a stream into a BlobList through XmlSerializer.
 */
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using SydaRa.Talratro.Client.Core.Business.Azure;
using SydaRa.Talratro.Client.Core.ServiceAccess.Interfaces;

namespace SydaRa.Talratro.Client.Core.ServiceAccess
{
    public class AzureBlobListSerializer : ISerializer<BlobList>
    {
        public BlobList Deserialize(StreamReader jsonStream)
        {
            var reader = new XmlSerializer(typeof(BlobList));
            // A DTD in the input makes reading throw, and with no resolver no external resources
            // are fetched.
            var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
            using (var xmlReader = XmlReader.Create(jsonStream, settings))
            {
                return (BlobList)reader.Deserialize(xmlReader);
            }
        }
    }
}
