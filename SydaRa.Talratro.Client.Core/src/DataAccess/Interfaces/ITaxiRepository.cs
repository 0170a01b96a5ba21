/*
 * Declares the taxi store, updated with a whole array and read in full or by code.
 */
using SydaRa.Talratro.Client.Core.Business.Model;
namespace SydaRa.Talratro.Client.Core.DataAccess.Interfaces
{
    public interface ITaxiRepository : IWritableRepository<TaxiDto[]>
    {
        TaxiDto GetTaxiByCode(string code);
        TaxiDto[] GetTaxies();
    }
}
