namespace SydaRa.Talratro.Client.Core.Business.Model.Dictionary
{
    /// <summary>
    /// Direction of a flight, as the JSON "direction" names it.
    /// </summary>
    public enum FlightDirectionType
    {
        Arrival,
        Departure
    }
}
