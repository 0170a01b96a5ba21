/*
 * Requests the hotel list from the relative path "hotel" through BaseService.GetAsync, with the
 * configuration's current ISO language name as the language query value, and passes the callback
 * on unchanged.
 */
using System;
using SydaRa.Talratro.Client.Core.Business.Model;
using SydaRa.Talratro.Client.Core.Configuration.Interfaces;
using SydaRa.Talratro.Client.Core.ServiceAccess.Interfaces;

namespace SydaRa.Talratro.Client.Core.ServiceAccess
{
    public class HotelService : BaseService, IHotelService
    {
        public HotelService(ISerializationManager manager, IConfiguration configuration)
            : base(manager, configuration)
        {
        }

        public void GetHotelsAsync(Action<HotelDto[], Exception> callback)
        {
            GetAsync("hotel?language=" + Configuration.CurrentIsoLanguageName, callback);
        }
    }
}
