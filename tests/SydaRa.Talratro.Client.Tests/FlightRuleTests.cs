// The rules the flight board rests on: reading the backend's flight JSON (SerializerExtension through FlightSerializer)
// and the texts built from a flight (FlightExtensions).
using System;
using System.IO;
using System.Text;
using Newtonsoft.Json.Linq;
using SydaRa.Talratro.Client.Core.Business.Model;
using SydaRa.Talratro.Client.Core.Business.Model.Dictionary;
using SydaRa.Talratro.Client.Core.Business.Model.Extensions;
using SydaRa.Talratro.Client.Core.ServiceAccess;
using SydaRa.Talratro.Client.Core.ServiceAccess.Extensions;
using Xunit;

namespace SydaRa.Talratro.Client.Tests
{
    public class FlightRuleTests
    {
        /// <summary>
        /// actualDate and registrationStartDate are empty strings. registrationEndDate,
        /// boardingEndDate and category are absent. estimatedDate carries a fraction and a Z, and
        /// boardingStartDate carries a fraction.
        /// </summary>
        private const string Departure = @"{""id"":""PS9301-20140501"",""flightNo"":""PS 9301"",""airline"":""UIA"",""direction"":""Departure"",
            ""terminal"":""D"",""departureAirport"":""Kyiv"",""arrivalAirport"":""Dubai"",""connectionAirports"":[""Istanbul""],""craftType"":""B767"",
            ""scheduledDate"":""2014-05-01T11:20:00"",""estimatedDate"":""2014-05-01T11:45:30.250Z"",""actualDate"":"""",
            ""status"":{""text"":""Boarding"",""value"":""Boarding""},""gate"":""D21"",""registrationDeskRangeFrom"":""10"",""registrationDeskRangeTo"":""14"",
            ""registrationStartDate"":"""",""boardingStartDate"":""2014-05-01T10:40:00.5""}";

        private static FlightDetailsDto Read(string json)
        {
            // The JSON string is turned into a UTF-8 stream, so FlightSerializer reads it the same
            // way it reads a response body.
            using (var reader = new StreamReader(new MemoryStream(Encoding.UTF8.GetBytes(json))))
            {
                return new FlightSerializer().Deserialize(reader);
            }
        }

        [Fact]
        public void ServerDates_DropTheFractionAndZone_AndEmptyOrMissingOptionalDatesAreNull()
        {
            var flight = (FlightDetailsDepartureDto)Read(Departure);
            Assert.Equal(new DateTime(2014, 5, 1, 11, 20, 0), flight.ScheduledDate);
            // The .250 and the Z are dropped without any time zone shift, so the hour stays 11.
            Assert.Equal(new DateTime(2014, 5, 1, 11, 45, 30), flight.EstimatedDate);
            Assert.Equal(new DateTime(2014, 5, 1, 10, 40, 0), flight.BoardingStartDate);
            Assert.Null(flight.ActualDate);
            Assert.Null(flight.RegistrationStartDate);
            Assert.Null(flight.RegistrationEndDate);
            Assert.Null(flight.BoardingEndDate);
            // A null string also reads as null instead of throwing.
            Assert.Null(((string)null).ServerTimeToDateTimeNull());
        }

        [Fact]
        public void Direction_PicksArrivalOrDepartureDetails_AndAnUnknownDirectionThrows()
        {
            var departure = Assert.IsType<FlightDetailsDepartureDto>(Read(Departure));
            // All fields sit in one array, so a mismatch shows every value at once. Category is
            // absent from the JSON yet reads as Regular.
            Assert.Equal(new object[] { "PS9301-20140501", "PS 9301", "D21", "10", "14", FlightStatusType.Boarding, FlightCategoryType.Regular, "Istanbul" },
                new object[] { departure.Id, departure.FlightNo, departure.Gate, departure.RegistrationDeskRangeFrom, departure.RegistrationDeskRangeTo, departure.Status.Value, departure.Category, departure.ConnectionAirports[0] });

            var json = JObject.Parse(Departure);
            // Only direction and category are changed through JObject; every other field stays as
            // in the sample.
            json["direction"] = "Arrival";
            json["category"] = "Charter";
            var arrival = Assert.IsType<FlightDetailsArrivalDto>(Read(json.ToString()));
            Assert.Equal(FlightDirectionType.Arrival, arrival.Direction);
            Assert.Equal(FlightCategoryType.Charter, arrival.Category);

            json["direction"] = "Transit";
            // A direction other than Arrival or Departure makes reading throw
            // NotImplementedException.
            Assert.Throws<NotImplementedException>(() => Read(json.ToString()));
        }

        [Fact]
        public void FlightPlanAndRegistrationDesks_AreJoinedWithoutEmptyParts()
        {
            // Null ConnectionAirports and an empty array both give just the two end airports.
            var flight = new FlightDetailsDepartureDto { DepartureAirport = "Kyiv", ArrivalAirport = "Dubai" };
            Assert.Equal("Kyiv - Dubai", flight.FormatFlightPlan());
            flight.ConnectionAirports = new string[0];
            Assert.Equal("Kyiv - Dubai", flight.FormatFlightPlan());
            flight.ConnectionAirports = new[] { "Istanbul" };
            Assert.Equal("Kyiv - Istanbul - Dubai", flight.FormatFlightPlan());
            flight.ConnectionAirports = new[] { "Istanbul", "Doha" };
            Assert.Equal("Kyiv - Istanbul - Doha - Dubai", flight.FormatFlightPlan());
            // Both formatters are extension methods, so a null flight gives an empty string
            // instead of an exception.
            Assert.Equal(string.Empty, ((FlightDetailsDto)null).FormatFlightPlan());

            Assert.Equal(string.Empty, flight.FormatRegistrationDesks());
            flight.RegistrationDeskRangeFrom = "1";
            flight.RegistrationDeskRangeTo = "5";
            Assert.Equal("1 - 5", flight.FormatRegistrationDesks());
            flight.RegistrationDeskSeparate1 = "7";
            flight.RegistrationDeskSeparate2 = "9";
            // The range is joined with " - ", and separate desks follow after ", ".
            Assert.Equal("1 - 5, 7, 9", flight.FormatRegistrationDesks());
            flight.RegistrationDeskRangeTo = null;
            flight.RegistrationDeskSeparate2 = null;
            // With RangeTo null, "1" stands alone, and the null separate desk is skipped without
            // leaving an empty part.
            Assert.Equal("1, 7", flight.FormatRegistrationDesks());
            Assert.Equal(string.Empty, ((FlightDetailsDepartureDto)null).FormatRegistrationDesks());
        }
    }
}
