/*
 * Holds three reported facts (whether the connection is available, whether the backend is
 * available, and whether an exchange is in progress) and combines them into NetworkStateTypes
 * flags each time NetworkState is read. The two availability fields are nullable so that a fact
 * never reported stays apart from one reported false. Each setter writes under one lock and then
 * raises StateChanged only if asked. A caller can therefore make several changes and publish only
 * on the last.
 */
using System;
using System.Threading.Tasks;
using SydaRa.Talratro.Client.Core.ServiceAccess.Dictionary;
using SydaRa.Talratro.Client.Core.ServiceAccess.Interfaces;

namespace SydaRa.Talratro.Client.Core.ServiceAccess
{
    /// <summary>
    /// Network state as the operation manager reports it: a successful exchange shows the
    /// connection and the backend available, failures past its retries show neither. Until the
    /// first report the state is Unknown.
    /// </summary>
    internal class NetworkStateManager : INetworkStateManager
    {
        private readonly object syncObject = new object();
        private bool? available;
        private bool? backendAvailable;
        private bool communicating;

        public event EventHandler StateChanged;

        public NetworkStateTypes NetworkState
        {
            get
            {
                lock (this.syncObject)
                {
                    // Worked example: available=true, backendAvailable=false and
                    // communicating=true give Available | Communicating | Error | Localization.
                    // With nothing reported, the result is Unknown alone.
                    var result = NetworkStateTypes.None;
                    if (this.available == null)
                    {
                        result |= NetworkStateTypes.Unknown;
                    }
                    else
                    {
                        result |= this.available.Value ? NetworkStateTypes.Available : NetworkStateTypes.NoNetwork;
                    }

                    if (this.communicating)
                    {
                        result |= NetworkStateTypes.Communicating;
                    }

                    if (this.backendAvailable == true)
                    {
                        result |= NetworkStateTypes.BackendAvailible;
                    }

                    // A null field never counts as a failure, so Available with a backend not yet
                    // reported carries no Error and no BackendAvailible.
                    if (this.available == false || this.backendAvailable == false)
                    {
                        result |= NetworkStateTypes.Error;
                    }

                    if (this.available == true && this.backendAvailable == false)
                    {
                        result |= NetworkStateTypes.Localization;
                    }

                    return result;
                }
            }
        }

        public void SetAvailability(bool value, bool publish)
        {
            lock (this.syncObject)
            {
                this.available = value;
            }

            this.Publish(publish);
        }

        public void SetCommunicating(bool value, bool publish)
        {
            lock (this.syncObject)
            {
                this.communicating = value;
            }

            this.Publish(publish);
        }

        public void SetBackendAvailability(bool value, bool publish)
        {
            lock (this.syncObject)
            {
                this.backendAvailable = value;
            }

            this.Publish(publish);
        }

        /// <summary>
        /// Raised on a pool thread, so handlers never run inside the reporter's locks.
        /// </summary>
        private void Publish(bool publish)
        {
            var handler = this.StateChanged;
            if (publish && handler != null)
            {
                // Each publishing call starts its own task, so after two quick changes the
                // handlers may run in either order. Each handler sees whatever NetworkState holds
                // when it reads it, not the state at the moment of publishing.
                Task.Factory.StartNew(() => handler(this, EventArgs.Empty));
            }
        }
    }
}
