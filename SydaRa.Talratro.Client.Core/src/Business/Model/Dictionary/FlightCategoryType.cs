namespace SydaRa.Talratro.Client.Core.Business.Model.Dictionary
{
    /// <summary>
    /// Kind of flight, parsed by name from the JSON "category"; Regular when absent.
    /// </summary>
    public enum FlightCategoryType
    {
        Regular,
        Charter
    }
}
