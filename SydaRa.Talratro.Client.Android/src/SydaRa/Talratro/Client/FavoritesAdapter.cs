/*
 * Shows a flights adapter and a services adapter as one list. Positions below the flights count go
 * to the flights adapter, and the rest go to the services adapter after that count is subtracted.
 * Items, ids, views and clicks all follow this split, and a click in one part clears the selection
 * in the other. NotifyDataSetChanged is forwarded to both parts. The constructor sets the flights
 * adapter's CurrentTimeIndex to -1, so no row matches it and no flight row shows the current-time
 * marker.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Graphics;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using SydaRa.Talratro.Client.Android;
using SydaRa.Talratro.Client.Core.Business.Model;
using Android.Content;

namespace SydaRa.Talratro.Client
{
    public class FavoritesAdapter : BaseAdapter, AdapterView.IOnItemClickListener
    {
        private readonly FlightInfoAdapter flightsAdapter;
        private readonly ServicesInfoAdapter servicesAdapter;
        private System.EventHandler<ServicesInfoAdapter.ServiceArgs> servicesFavoriteClick;

        /// <summary>
        /// Flights come first and services after them, so the total is the sum of both counts.
        /// </summary>
        public override int Count { get { return flightsAdapter.Count + servicesAdapter.Count; } }

        public FlightInfoAdapter FlightsAdapter { get { return flightsAdapter; } }

        /// <summary>
        /// The flights selection takes precedence; a services selection is shifted past the
        /// flights, so with 3 flights and services row 1 selected the result is 4. The setter
        /// ignores the value and clears both selections.
        /// </summary>
        public int SelectedIndex
        {
            get
            {
                if (flightsAdapter.SelectedIndex != -1) return flightsAdapter.SelectedIndex;
                if (servicesAdapter.SelectedIndex != -1) return flightsAdapter.Count + servicesAdapter.SelectedIndex;
                return -1;
            }
            set
            {
                if (flightsAdapter.SelectedIndex != -1)
                    flightsAdapter.SelectedIndex = -1;
                if (servicesAdapter.SelectedIndex != -1)
                    servicesAdapter.SelectedIndex = -1;
            }
        }

        public ServicesInfoAdapter ServicesAdapter { get { return servicesAdapter; } }

        /// <summary>
        /// Lock-free add and remove: each pass combines or removes the handler, then stores it only
        /// if the field still holds the delegate read before; if another thread changed it in
        /// between, the loop retries with the new value.
        /// </summary>
        public event System.EventHandler<ServicesInfoAdapter.ServiceArgs> ServicesFavoriteClick
        {
            add
            {
                System.EventHandler<ServicesInfoAdapter.ServiceArgs> comparand;
                System.EventHandler<ServicesInfoAdapter.ServiceArgs> original = this.servicesFavoriteClick;
                do
                {
                    comparand = original;
                    System.EventHandler<ServicesInfoAdapter.ServiceArgs> newHandler = (System.EventHandler<ServicesInfoAdapter.ServiceArgs>)System.Delegate.Combine(comparand, value);
                    original = System.Threading.Interlocked.CompareExchange<System.EventHandler<ServicesInfoAdapter.ServiceArgs>>(ref this.servicesFavoriteClick, newHandler, comparand);
                }
                while ((object)original != (object)comparand);
            }
            remove
            {
                EventHandler<ServicesInfoAdapter.ServiceArgs> comparand;
                EventHandler<ServicesInfoAdapter.ServiceArgs> original = this.servicesFavoriteClick;
                do
                {
                    comparand = original;
                    System.EventHandler<ServicesInfoAdapter.ServiceArgs> newHandler = (System.EventHandler<ServicesInfoAdapter.ServiceArgs>)System.Delegate.Remove(comparand, value);
                    original = System.Threading.Interlocked.CompareExchange<System.EventHandler<ServicesInfoAdapter.ServiceArgs>>(ref this.servicesFavoriteClick, newHandler, comparand);
                }
                while ((object)original != (object)comparand);
            }
        }

        /// <summary>
        /// View types are 0 for flight rows and 1 for other rows, as returned by GetItemViewType.
        /// </summary>
        public override int ViewTypeCount { get { return 2; } }

        public FavoritesAdapter(FlightInfoAdapter flightsAdapter, ServicesInfoAdapter servicesAdapter)
        {
            this.flightsAdapter = flightsAdapter;
            flightsAdapter.CurrentTimeIndex = -1;
            this.servicesAdapter = servicesAdapter;
        }

        public override Java.Lang.Object GetItem(int position)
        {
            return flightsAdapter.Count > position ? flightsAdapter.GetItem(position) : servicesAdapter.GetItem(position - flightsAdapter.Count);
        }

        public override long GetItemId(int position)
        {
            return flightsAdapter.Count > position ? flightsAdapter.GetItemId(position) : servicesAdapter.GetItemId(position - flightsAdapter.Count);
        }

        /// <summary>
        /// The Java wrapper is turned back into a SectionListItem and disposed; a null result
        /// counts as a flight row, type 0.
        /// </summary>
        public override int GetItemViewType(int position)
        {
            SectionListItem item1;
            using (var item = this.GetItem(position))
            {
                item1 = item.FromJavaObject<SectionListItem>();
            }
            if (item1 == null)
                return 0;
            return !(item1.Item is FlightDetailsDto) ? 1 : 0;
        }

        /// <summary>
        /// A position past the end returns convertView unchanged. A convertView made by the other
        /// part can arrive here; the flights adapter inflates a new row when the tag is not its own
        /// holder.
        /// </summary>
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            if (position < Count)
            {
                return flightsAdapter.Count > position ? flightsAdapter.GetView(position, convertView, parent) : servicesAdapter.GetView(position - flightsAdapter.Count, convertView, parent);
            }

            return convertView;
        }

        public override void NotifyDataSetChanged()
        {
            flightsAdapter.NotifyDataSetChanged();
            servicesAdapter.NotifyDataSetChanged();
            base.NotifyDataSetChanged();
        }

        /// <summary>
        /// The flights adapter receives the combined position unchanged; the services adapter
        /// receives it shifted by the flights count. The other part's selection is then cleared.
        /// </summary>
        public void OnItemClick(AdapterView parent, View view, int position, long id)
        {
            if (flightsAdapter.Count > position)
            {
                flightsAdapter.OnItemClick(parent, view, position, id);
                servicesAdapter.SelectedIndex = -1;
            }
            else
            {
                servicesAdapter.OnItemClick(parent, view, position - flightsAdapter.Count, id);
                flightsAdapter.SelectedIndex = -1;
            }
        }

        /// <summary>
        /// Raised with this adapter as the sender; the null-conditional call does nothing when no
        /// handler is attached.
        /// </summary>
        protected virtual void OnServicesFavoriteClick(ServicesInfoAdapter.ServiceArgs e)
        {
            servicesFavoriteClick?.Invoke(this, e);
        }

    }
}
