/*
 * Adds one generic helper to the static partial SerializerExtension class. It builds any
 * FlightDetailsDto type that has a parameterless constructor from a JSON token, so parsers for
 * each direction can reuse these fields.
 */
using System.Linq;
using SydaRa.Talratro.Client.Core.Business.Model;
using SydaRa.Talratro.Client.Core.Business.Model.Dictionary;
using Newtonsoft.Json.Linq;

namespace SydaRa.Talratro.Client.Core.ServiceAccess.Extensions
{
    public static partial class SerializerExtension
    {
        /// <summary>
        /// Fills the fields both directions share from the camelCase JSON. A missing category is
        /// Regular; missing optional dates and connections stay null.
        /// </summary>
        private static T FillFlightBaseDetails<T>(JToken jsonObject) where T : FlightDetailsDto, new()
        {
            // Value<string> yields null for an absent key, which the empty check in the
            // initializer turns into Regular.
            var category = jsonObject.Value<string>("category");
            // The as cast gives null when the key is absent or not an array, leaving
            // ConnectionAirports null.
            var connections = jsonObject["connectionAirports"] as JArray;

            // A present category must match an enum name exactly, since Enum.Parse here is
            // case-sensitive: "Charter" parses, while other casing or an unknown name throws
            // ArgumentException. A missing or null canceled reads as false.
            return new T
                       {
                           Id = jsonObject.Value<string>("id"),
                           FlightNo = jsonObject.Value<string>("flightNo"),
                           Airline = jsonObject.Value<string>("airline"),
                           CraftType = jsonObject.Value<string>("craftType"),
                           DepartureAirport = jsonObject.Value<string>("departureAirport"),
                           ArrivalAirport = jsonObject.Value<string>("arrivalAirport"),
                           ConnectionAirports = connections != null ? connections.Select(GetConnectionAirport<T>).ToArray() : null,
                           Terminal = jsonObject.Value<string>("terminal"),
                           Canceled = jsonObject.Value<bool?>("canceled") ?? false,
                           Category = string.IsNullOrEmpty(category)
                                          ? FlightCategoryType.Regular
                                          : (FlightCategoryType)System.Enum.Parse(typeof(FlightCategoryType), category),
                           ScheduledDate = jsonObject.Value<string>("scheduledDate").ServerTimeToDateTime(),
                           EstimatedDate = jsonObject.Value<string>("estimatedDate").ServerTimeToDateTimeNull(),
                           ActualDate = jsonObject.Value<string>("actualDate").ServerTimeToDateTimeNull(),
                           Status = GetStatusType(jsonObject["status"])
                       };
        }
    }
}
