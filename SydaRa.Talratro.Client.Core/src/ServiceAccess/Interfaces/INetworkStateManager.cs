/*
 * Declares the network state holder: setters for availability, communication and backend flags,
 * each with a publish argument, plus the combined NetworkStateTypes value and a change event.
 */
using System;
using SydaRa.Talratro.Client.Core.ServiceAccess.Dictionary;
namespace SydaRa.Talratro.Client.Core.ServiceAccess.Interfaces
{
    public interface INetworkStateManager
    {
        event EventHandler StateChanged;
        NetworkStateTypes NetworkState { get; }
        void SetAvailability(bool value, bool publish);
        void SetCommunicating(bool value, bool publish);
        void SetBackendAvailability(bool value, bool publish);
    }
}
