/*
 * Extension methods that turn flight details into one-line display text, returning an empty string
 * when the flight is null.
 */
using SydaRa.Talratro.Client.Core.Business.Model.Dictionary;

namespace SydaRa.Talratro.Client.Core.Business.Model.Extensions
{
    public static class FlightExtensions
    {
        public static string FormatFlightPlan(this FlightDetailsDto flightDetails)
        {
            if (flightDetails == null)
            {
                return string.Empty;
            }
            // Connection codes are joined with " - ", e.g. ["A","B"] gives "A - B".
            var connectionAirports = flightDetails.ConnectionAirports != null
                ? string.Join(" - ", flightDetails.ConnectionAirports)
                : string.Empty;
            var airports = $"{flightDetails.DepartureAirport} - {connectionAirports} - {flightDetails.ArrivalAirport}";
            // With no connections the text is "A -  - B", and this replace collapses the empty
            // middle to "A - B"; with ["C"] the text stays "A - C - B".
            return airports.Replace("-  -", "-");
        }

        public static string FormatRegistrationDesks(this FlightDetailsDepartureDto flightDetails)
        {
            if (flightDetails == null)
            {
                return string.Empty;
            }
            // Empty parts are dropped by the replace and the trim: From "1", To "5" and no
            // separate desks give "1 - 5, , ", which trims to "1 - 5"; an empty To turns "1 - , 7,
            // " into "1, 7".
            return
                $"{flightDetails.RegistrationDeskRangeFrom} - {flightDetails.RegistrationDeskRangeTo}, {flightDetails.RegistrationDeskSeparate1}, {flightDetails.RegistrationDeskSeparate2}"
                    .Replace(" - ,", ",").Trim(' ', ',', '-');
        }
    }
}
