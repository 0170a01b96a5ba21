/*
 * Serves the hotel array that CommonRepository keeps as its current model under the name
 * "hotelrepository", with an empty array as the stub model.
 */
using SydaRa.Talratro.Client.Core.Business.Model;
using SydaRa.Talratro.Client.Core.Configuration.Interfaces;
using SydaRa.Talratro.Client.Core.DataAccess.Interfaces;
using System.Linq;

namespace SydaRa.Talratro.Client.Core.DataAccess
{
	internal class HotelRepository : CommonRepository<HotelDto[]>, IHotelRepository
	{
		#region Constructors

		public HotelRepository(IConfiguration configuration) : base(configuration, "hotelrepository")
		{
		}

		#endregion

		#region IHotelRepository

		public HotelDto GetHotelByCode(string code)
		{
			// This returns the first hotel with that code, or null when none matches.
			return GetHotels().FirstOrDefault(x => x.Code == code);
		}

		public HotelDto[] GetHotels()
		{
			return GetCurrent();
		}

		#endregion

		#region Protected

		protected override HotelDto[] CreateStubModel()
		{
			return new HotelDto[0];
		}

		#endregion
	}
}
