/*
 * Serves the taxi array that CommonRepository keeps as its current model under the name
 * "taxirepository", with an empty array as the stub model.
 */
using SydaRa.Talratro.Client.Core.Business.Model;
using SydaRa.Talratro.Client.Core.Configuration.Interfaces;
using SydaRa.Talratro.Client.Core.DataAccess.Interfaces;
using System.Linq;

namespace SydaRa.Talratro.Client.Core.DataAccess
{
	internal class TaxiRepository : CommonRepository<TaxiDto[]>, ITaxiRepository
	{
		#region Constructors
		public TaxiRepository(IConfiguration configuration) : base(configuration, "taxirepository")
		{
		}

		#endregion

		#region ITaxiRepository

		public TaxiDto GetTaxiByCode(string code)
		{
			// This returns the first taxi with a matching code, or null if none matches.
			return GetCurrent().FirstOrDefault(x => x.Code == code);
		}

		public TaxiDto[] GetTaxies()
		{
			return GetCurrent();
		}

		#endregion

		#region Protected

		protected override TaxiDto[] CreateStubModel()
		{
			return new TaxiDto[0];
		}

		#endregion
	}
}
