/*
 * One lock guards the date together with its receipt time, so a reader never pairs a date with the
 * receipt time of another SetServerDate call.
 */
using System;
using SydaRa.Talratro.Client.Core.ServiceAccess.Interfaces;

namespace SydaRa.Talratro.Client.Core.ServiceAccess
{
    /// <summary>
    /// Server time: the last date the server sent, moved on by the time passed since.
    /// </summary>
    internal class ServerDateProvider : IServerDateProvider
    {
        private readonly object syncObject = new object();
        private DateTime? serverDate;
        private DateTime receivedUtc;

        public DateTime? ServerDate
        {
            get
            {
                lock (this.syncObject)
                {
                    // Before any SetServerDate the date is null and the lifted addition gives
                    // null; a date set 90 seconds ago reads 90 seconds later than it was sent.
                    return this.serverDate + (DateTime.UtcNow - this.receivedUtc);
                }
            }
        }

        public void SetServerDate(DateTime date)
        {
            lock (this.syncObject)
            {
                this.serverDate = date;
                this.receivedUtc = DateTime.UtcNow;
            }
        }
    }
}
