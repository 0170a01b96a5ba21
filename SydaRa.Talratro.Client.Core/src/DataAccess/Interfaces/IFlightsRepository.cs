/*
 * Declares the flight store, written through the generic update cycle with a dashboard model and
 * read back as flight details, one by id, all, or by subtype.
 */
using System;
using SydaRa.Talratro.Client.Core.Business.Model;
namespace SydaRa.Talratro.Client.Core.DataAccess.Interfaces
{
    public interface IFlightsRepository : IWritableRepository<FlightDashboardDto>
    {
        bool IsDataFromCache { get; }
        DateTime? LastModifiedDate { get; }
        DateTime? LastModifiedDateClientUtc { get; }
        bool IsUpdating { get; }
        FlightDetailsDto GetFlight(string id);
        FlightDetailsDto[] GetFlights();
        /// <summary>
        /// The constraint limits T to FlightDetailsDto or its subtypes, so the result array comes
        /// back typed without casts.
        /// </summary>
        T[] GetFlightsByType<T>()
            where T : FlightDetailsDto;
    }
}
