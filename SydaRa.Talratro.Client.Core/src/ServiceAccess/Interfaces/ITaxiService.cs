/*
 * Declares a callback-based fetch of all taxis, passing an array and an exception.
 */
using System;
using SydaRa.Talratro.Client.Core.Business.Model;
namespace SydaRa.Talratro.Client.Core.ServiceAccess.Interfaces
{
    public interface ITaxiService
    {
        void GetTaxiesAsync(Action<TaxiDto[], Exception> callback);
    }
}
