/*
 * Gives read-only views over the FlightDashboardDto that CommonRepository keeps as its current
 * model, stored under the name "flightrepository". Both dates are null until the base reports
 * IsInitialized, and lookups go through the model's flight array.
 */
using System;
using System.Linq;
using SydaRa.Talratro.Client.Core.Business.Model;
using SydaRa.Talratro.Client.Core.Configuration.Interfaces;
using SydaRa.Talratro.Client.Core.DataAccess.Interfaces;
using System.Xml.Serialization;

namespace SydaRa.Talratro.Client.Core.DataAccess
{
	internal class FlightsRepository : CommonRepository<FlightDashboardDto>, IFlightsRepository
	{
		#region Constructors

		public FlightsRepository(IConfiguration configuration) : base(configuration, "flightrepository")
		{
		}

		#endregion

		#region IFlightsRepository

		public bool IsDataFromCache
		{
			get { return IsInitializedFromCache; }
		}

		public bool IsUpdating
		{
			get { return this.Refreshing; }
		}

		/// <summary>
		/// Получает дату модели
		/// </summary>
		public DateTime? LastModifiedDate
		{
			get { return IsInitialized ? (DateTime?)GetCurrent().ActualDate : null; }
		}

		/// <summary>
		/// Получает клиентскую дату модели
		/// </summary>
		public DateTime? LastModifiedDateClientUtc
		{
			get { return IsInitialized ? (DateTime?)GetCurrent().ClientUtcDate : null; }
		}

		public override XmlSerializer CreateSerializer()
		{
			// The derived detail types are passed as extra types, so XmlSerializer can read and
			// write arrival and departure items inside the Flights array.
			var types = new[] { typeof(FlightDetailsDto), typeof(FlightDetailsArrivalDto), typeof(FlightDetailsDepartureDto) };
			return new XmlSerializer(typeof(FlightDashboardDto), types);
		}

		public FlightDetailsDto GetFlight(string id)
		{
			// SingleOrDefault throws if two flights share the id and returns null if none matches.
			return GetFlights().SingleOrDefault(x => x.Id == id);
		}

		public FlightDetailsDto[] GetFlights()
		{
			// A model without a Flights array yields an empty array, so callers can enumerate
			// without null checks.
			return GetCurrent().Flights ?? new FlightDetailsDto[0];
		}

		/// <summary>
		/// Получает информацию о всех рейсах определенного типа
		/// </summary>
		/// <typeparam name="T">Тип рейса</typeparam>
		/// <returns>Информация о рейсах</returns>
		public T[] GetFlightsByType<T>() where T : FlightDetailsDto
		{
			// This filters by runtime type, so asking for the base type returns every non-null
			// item.
			return GetFlights().Where(x => x is T).Cast<T>().ToArray();
		}

		#endregion

		#region Protected

		protected override FlightDashboardDto CreateStubModel()
		{
			return new FlightDashboardDto();
		}

		#endregion
	}
}
