/*
 * Declares callback-based fetches of one flight's details by id and of the flight dashboard, each
 * callback receiving a result and an exception.
 */
using System;
using SydaRa.Talratro.Client.Core.Business.Model;
namespace SydaRa.Talratro.Client.Core.ServiceAccess.Interfaces
{
    public interface IFlightsService
    {
        void GetFlightAsync(string id, Action<FlightDetailsDto, Exception> callback);
        void GetFlightDashboardAsync(Action<FlightDashboardDto, Exception> callback);
    }
}
