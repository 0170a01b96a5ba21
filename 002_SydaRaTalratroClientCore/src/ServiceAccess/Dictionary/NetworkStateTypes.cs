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
        BackendAvailible = 0x00000004
    }
}
