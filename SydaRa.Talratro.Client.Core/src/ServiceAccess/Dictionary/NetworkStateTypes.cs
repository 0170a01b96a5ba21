namespace SydaRa.Talratro.Client.Core.ServiceAccess.Dictionary
{
    using System;
    /// <summary>
    /// Flags, so states combine, for example Available | Communicating is 3.
    /// </summary>
    [Flags]
    public enum NetworkStateTypes
    {
        None = 0,
        Available = 0x00000001,
        Communicating = 0x00000002,
        BackendAvailible = 0x00000004,
        /// <summary>
        /// Computed by NetworkStateManager: nothing reported yet, no network, a failure of either
        /// kind, and a network without the backend.
        /// </summary>
        Unknown = 0x00000008,
        NoNetwork = 0x00000010,
        Error = 0x00000020,
        Localization = 0x00000040
    }
}
