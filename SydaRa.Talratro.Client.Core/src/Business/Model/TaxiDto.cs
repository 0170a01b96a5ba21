/*
 * One taxi entry: code, name, phone, description and a file name, the same shape as HotelDto.
 */
namespace SydaRa.Talratro.Client.Core.Business.Model
{
    public class TaxiDto : IServicesModel
    {
        public string Code { get; set; }
        public string Description { get; set; }
        public string Name { get; set; }
        public string Phone { get; set; }
        public string FileName { get; set; }
    }
}
