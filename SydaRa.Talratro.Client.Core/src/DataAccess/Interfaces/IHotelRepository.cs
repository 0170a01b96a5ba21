/*
 * Declares the hotel store, updated with a whole array and read in full or by code.
 */
using SydaRa.Talratro.Client.Core.Business.Model;
namespace SydaRa.Talratro.Client.Core.DataAccess.Interfaces
{
    public interface IHotelRepository : IWritableRepository<HotelDto[]>
    {
        HotelDto GetHotelByCode(string code);
        HotelDto[] GetHotels();
    }
}
