/*
 * One hotel entry: code, name, phone, description and a file name, the same shape as TaxiDto.
 */
namespace SydaRa.Talratro.Client.Core.Business.Model
{
    public class HotelDto : IServicesModel
    {
        public string Code { get; set; }
        public string Description { get; set; }
        public string Name { get; set; }
        public string Phone { get; set; }
        public string FileName { get; set; }
    }
}
