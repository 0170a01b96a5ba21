/*
 * Flight data common to both directions, with subclasses that fix Direction and, for departures,
 * add gate, boarding and check-in desk fields.
 */
using System;
using SydaRa.Talratro.Client.Core.Business.Model.Dictionary;

namespace SydaRa.Talratro.Client.Core.Business.Model
{
    /// <summary>
    /// Abstract, so Direction is always fixed by the concrete subclass and has no setter.
    /// </summary>
    public abstract class FlightDetailsDto
    {
        public abstract FlightDirectionType Direction { get; }
        public DateTime? ActualDate { get; set; }
        public string Airline { get; set; }
        public string ArrivalAirport { get; set; }
        public bool Canceled { get; set; }
        public FlightCategoryType Category { get; set; }
        public string[] ConnectionAirports { get; set; }
        public string CraftType { get; set; }
        public string DepartureAirport { get; set; }
        public DateTime? EstimatedDate { get; set; }
        public string FlightNo { get; set; }
        public string Id { get; set; }
        public DateTime ScheduledDate { get; set; }
        /// <summary>
        /// Hours and minutes on a 24-hour clock, e.g. 14:05 for five past two in the afternoon; the
        /// date and any estimated or actual time are left out.
        /// </summary>
        public string ScheduledDateTitle => ScheduledDate.ToString("HH:mm");
        public FlightStatusDto Status { get; set; }
        public string Terminal { get; set; }
    }

    public class FlightDetailsArrivalDto : FlightDetailsDto
    {
        public override FlightDirectionType Direction => FlightDirectionType.Arrival;
    }

    /// <summary>
    /// Its four desk fields are what FormatRegistrationDesks joins into one line.
    /// </summary>
    public class FlightDetailsDepartureDto : FlightDetailsDto
    {
        public DateTime? BoardingEndDate { get; set; }
        public DateTime? BoardingStartDate { get; set; }
        public override FlightDirectionType Direction => FlightDirectionType.Departure;
        public string Gate { get; set; }
        public string RegistrationDeskRangeFrom { get; set; }
        public string RegistrationDeskRangeTo { get; set; }
        public string RegistrationDeskSeparate1 { get; set; }
        public string RegistrationDeskSeparate2 { get; set; }
        public DateTime? RegistrationEndDate { get; set; }
        public DateTime? RegistrationStartDate { get; set; }
    }
}
