namespace SydaRa.Talratro.Client.Core.Business.Model.Dictionary
{
    /// <summary>
    /// Flight status, parsed by name from the JSON "status.value".
    /// </summary>
    public enum FlightStatusType
    {
        Unknown,
        Scheduled,
        OnTime,
        Delayed,
        Canceled,
        RegistrationOpen,
        RegistrationClosed,
        Boarding,
        BoardingClosed,
        Departed,
        Expected,
        Landed,
        Arrived
    }
}
