/*
 * Reads one flight object from a JSON stream and returns the DTO subtype chosen by its direction.
 */
using System.IO;
using SydaRa.Talratro.Client.Core.Business.Model;
using SydaRa.Talratro.Client.Core.Business.Model.Dictionary;
using SydaRa.Talratro.Client.Core.ServiceAccess.Extensions;
using SydaRa.Talratro.Client.Core.ServiceAccess.Interfaces;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SydaRa.Talratro.Client.Core.ServiceAccess
{
    public class FlightSerializer : ISerializer<FlightDetailsDto>
    {
        public FlightDetailsDto Deserialize(StreamReader jsonStream)
        {
            // DateParseHandling.None keeps timestamps as raw strings for ServerTimeToDateTime.
            // Without it, Json.NET would convert them to DateTime, and reading them back as
            // strings would change their format.
            var reader = new JsonTextReader(jsonStream) { DateParseHandling = DateParseHandling.None };
            var jobj = JObject.Load(reader);

            return SerializerExtension.FlightDetailsFromJson(jobj);
        }
    }
}
