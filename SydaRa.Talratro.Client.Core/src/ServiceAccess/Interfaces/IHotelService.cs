/*
 * Declares a callback-based fetch of all hotels, passing an array and an exception.
 */
using System;
using SydaRa.Talratro.Client.Core.Business.Model;
namespace SydaRa.Talratro.Client.Core.ServiceAccess.Interfaces
{
    public interface IHotelService
    {
        void GetHotelsAsync(Action<HotelDto[], Exception> callback);
    }
}
