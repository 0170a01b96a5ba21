/*
 * Maps flight JSON tokens to flight DTOs and converts server timestamps to DateTime. The flight
 * serializers call FlightDetailsFromJson for every flight object. It chooses the DTO subtype from
 * the "direction" field, and the departure case also fills gate, desk and timing fields.
 * ServerTimeToDateTime cuts off fractional seconds so that the fixed ParseExact pattern matches.
 */
using System;
using System.Collections.Generic;
using SydaRa.Talratro.Client.Core.Business.Model;
using SydaRa.Talratro.Client.Core.Business.Model.Dictionary;
using Newtonsoft.Json.Linq;

namespace SydaRa.Talratro.Client.Core.ServiceAccess.Extensions
{
    public static partial class SerializerExtension
    {
        /// <summary>
        /// Matching is exact and case-sensitive: "Arrival" fills only the base details, "Departure"
        /// adds the departure fields, and any other value throws NotImplementedException. The
        /// departure dates use the nullable converter, so a missing or empty value becomes null
        /// instead of throwing.
        /// </summary>
        public static FlightDetailsDto FlightDetailsFromJson(JToken jsonObject)
        {
            switch (jsonObject["direction"].Value<string>())
            {
                case "Arrival":
                    return FillFlightBaseDetails<FlightDetailsArrivalDto>(jsonObject);
                case "Departure":
                    var fd = FillFlightBaseDetails<FlightDetailsDepartureDto>(jsonObject);
                    fd.Gate = jsonObject.Value<string>("gate");
                    fd.RegistrationDeskRangeFrom = jsonObject.Value<string>("registrationDeskRangeFrom");
                    fd.RegistrationDeskRangeTo = jsonObject.Value<string>("registrationDeskRangeTo");
                    fd.RegistrationDeskSeparate1 = jsonObject.Value<string>("registrationDeskSeparate1");
                    fd.RegistrationDeskSeparate2 = jsonObject.Value<string>("registrationDeskSeparate2");
                    fd.RegistrationStartDate = jsonObject.Value<string>("registrationStartDate").ServerTimeToDateTimeNull();
                    fd.RegistrationEndDate = jsonObject.Value<string>("registrationEndDate").ServerTimeToDateTimeNull();
                    fd.BoardingStartDate = jsonObject.Value<string>("boardingStartDate").ServerTimeToDateTimeNull();
                    fd.BoardingEndDate = jsonObject.Value<string>("boardingEndDate").ServerTimeToDateTimeNull();
                    return fd;
                default:
                    throw new NotImplementedException();
            }
        }

        private static FlightStatusDto GetStatusType(JToken jsonObject)
        {
            return new FlightStatusDto
                        {
                            Text = jsonObject.Value<string>("text"),
                            Value = (FlightStatusType)System.Enum.Parse(typeof(FlightStatusType), jsonObject.Value<string>("value"))
                        };
        }

        /// <summary>
        /// Everything from the first '.' to the end is removed. For example, "...T10:20:30.123"
        /// becomes "...T10:20:30" before parsing. A suffix without a dot, such as a zone
        /// designator, is kept and makes ParseExact throw FormatException. The null provider means
        /// the current culture is used.
        /// </summary>
        public static DateTime ServerTimeToDateTime(this string date)
        {
            int dotPos = date.IndexOf('.');
            int tailSize = date.Length - dotPos;
            // Remove milliseconds that cause exception in  DateTime.ParseExact
            string cuttoffDate = dotPos >= 0 ? date.Remove(dotPos, tailSize) : date;
            return DateTime.ParseExact(cuttoffDate, "yyyy-MM-ddTHH:mm:ss", null);
        }

        /// <summary>
        /// Null or empty input gives null. Any other text goes through the strict parser above.
        /// </summary>
        public static DateTime? ServerTimeToDateTimeNull(this string date)
        {
            if (string.IsNullOrEmpty(date)) return null;

            return ServerTimeToDateTime(date);
        }

        private static string GetConnectionAirport<T>(JToken x) where T: FlightDetailsDto
        {
            return x.ToString();
        }
    }
}
