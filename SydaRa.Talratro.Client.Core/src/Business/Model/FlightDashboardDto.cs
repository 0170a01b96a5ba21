/*
 * A flight board snapshot: two timestamps plus the flights it lists, each an arrival or a
 * departure entry.
 */
using System;

namespace SydaRa.Talratro.Client.Core.Business.Model
{
    public class FlightDashboardDto
    {
        public DateTime ActualDate { get; set; }
        public DateTime ClientUtcDate { get; set; }
        public FlightDetailsDto[] Flights { get; set; }
    }
}
