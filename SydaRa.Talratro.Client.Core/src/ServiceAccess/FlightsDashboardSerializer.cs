/*
 * Reads the flight dashboard JSON: the server's actual date and the array of flights, with each
 * flight mapped by its direction.
 */
using System.IO;
using System.Linq;
using SydaRa.Talratro.Client.Core.Business.Model;
using SydaRa.Talratro.Client.Core.ServiceAccess.Extensions;
using SydaRa.Talratro.Client.Core.ServiceAccess.Interfaces;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SydaRa.Talratro.Client.Core.ServiceAccess
{
    public class FlightsDashboardSerializer : ISerializer<FlightDashboardDto>
    {
        public FlightDashboardDto Deserialize(StreamReader jsonStream)
        {
            var reader = new JsonTextReader(jsonStream) { DateParseHandling = DateParseHandling.None };
            var jobj = JObject.Load(reader);

            // A single flight with an unknown direction throws and fails the whole dashboard. A
            // missing "flights" key makes Select throw instead of returning an empty array.
            return new FlightDashboardDto
            {
                ActualDate = jobj.Value<string>("actualDate").ServerTimeToDateTime(),
                Flights = jobj["flights"].Select(SerializerExtension.FlightDetailsFromJson).ToArray()
            };
        }
    }
}
