using System;
namespace SydaRa.Talratro.Client.Core.Crosscutting.Analytics.Interfaces
{
    /// <summary>
    /// Analytics sink for screens, events and exceptions; each Track call reports whether it was
    /// accepted.
    /// </summary>
    public interface IAnalyticsTracker
    {
        void StartSession();
        bool TrackEvent(string category, string action, string label, int value = 0);
        bool TrackException(bool isFatal, string message);
        bool TrackException(bool isFatal, Exception exception);
        bool TrackScreen(string name);
    }
}
