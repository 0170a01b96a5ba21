/*
 * Requests the taxi list from the relative path "taxi" through BaseService.GetAsync, with the
 * configuration's current ISO language name as the language query value, and passes the callback
 * on unchanged.
 */
using System;
using SydaRa.Talratro.Client.Core.Business.Model;
using SydaRa.Talratro.Client.Core.Configuration.Interfaces;
using SydaRa.Talratro.Client.Core.ServiceAccess.Interfaces;

namespace SydaRa.Talratro.Client.Core.ServiceAccess
{
    public class TaxiService : BaseService, ITaxiService
    {
        public TaxiService(ISerializationManager manager, IConfiguration configuration)
            : base(manager, configuration)
        {
        }

        public void GetTaxiesAsync(Action<TaxiDto[], Exception> callback)
        {
            GetAsync("taxi?language=" + Configuration.CurrentIsoLanguageName, callback);
        }
    }
}
