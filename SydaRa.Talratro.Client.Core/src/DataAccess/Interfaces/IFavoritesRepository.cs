/*
 * Declares a store of favorite flight and service ids, with change events, membership checks,
 * per-id toggles and a bulk flight update from an id array.
 */
using System;
using System.Collections.Generic;
namespace SydaRa.Talratro.Client.Core.DataAccess.Interfaces
{
    public interface IFavoritesRepository
    {
        event EventHandler FlightsFavoritesUpdated;
        event EventHandler ServicesFavoritesUpdated;
        bool IsFlightInFavorites(string id);
        bool IsServiceInFavorites(string id);
        /// <summary>
        /// Unlike SwitchService, the flight toggle reports its outcome through success and error
        /// callbacks.
        /// </summary>
        void SwitchFlight(string id, Action onSuccess, Action onError);
        void UpdateFlightFavorites(string[] model);
        void SwitchService(string id);
        List<String> FlightFavorites { get; }
        List<String> ServicesFavorites { get; }
    }
}
