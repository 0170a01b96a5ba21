/*
 * Builds relative flight request paths tagged with the configured ISO language name, and passes
 * each path with the caller's callback to the inherited GetAsync, which returns the typed result
 * or an exception.
 */
using System;
using SydaRa.Talratro.Client.Core.Business.Model;
using SydaRa.Talratro.Client.Core.Configuration.Interfaces;
using SydaRa.Talratro.Client.Core.ServiceAccess.Interfaces;

namespace SydaRa.Talratro.Client.Core.ServiceAccess
{
    public class FlightsService : BaseService, IFlightsService
	{
        public FlightsService(ISerializationManager manager, IConfiguration configuration)
			: base(manager, configuration)
        {
        }

        public void GetFlightAsync(string id, Action<FlightDetailsDto, Exception> callback)
        {
            // For id "42" and language "en", the path is "flight/42?language=en".
            GetAsync(string.Format("flight/{0}?language={1}", id, Configuration.CurrentIsoLanguageName), callback);
        }

        public void GetFlightDashboardAsync(Action<FlightDashboardDto, Exception> callback)
        {
            // The dashboard path is the same collection path without an id segment, such as
            // "flight?language=en".
            GetAsync("flight?language=" + Configuration.CurrentIsoLanguageName, callback);
        }
    }
}
