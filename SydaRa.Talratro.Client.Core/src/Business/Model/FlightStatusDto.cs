/*
 * Pairs a flight status's display text with its FlightStatusType value.
 */
using SydaRa.Talratro.Client.Core.Business.Model.Dictionary;

namespace SydaRa.Talratro.Client.Core.Business.Model
{
    public class FlightStatusDto
    {
        public string Text { get; set; }
        public FlightStatusType Value { get; set; }
    }
}
