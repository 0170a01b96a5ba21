/*
 * Binds flight rows for a list and lets one row at a time be expanded to show its details.
 * SetValuesToListRecord inflates a row or reuses one, keeps the row's child views in a
 * ListItemViewHolder stored in the view's Tag, and fills it from the FlightDetailsDto at that
 * position. SelectedIndex marks the expanded row: OnItemClick toggles it and swaps the chevron
 * icons, and InitFlightInfo fills the details block. Each favorite star carries a FavoriteHolder
 * tag, so OnFavoriteClick can flip its icon and raise FavoriteClick with the new state.
 * UpdateItems replaces the items and favorites under a static lock, and CurrentTimeIndex with
 * SectionBefore decides which rows show the current-time marker.
 */
using Android.Views;
using SydaRa.Talratro.Client.Android;
using SydaRa.Talratro.Client.Core.Business.Model;
using SydaRa.Talratro.Client.Core.Business.Model.Dictionary;
using System.Collections.Generic;
using Android.Widget;
using Android.Content;
using System;
using AdapterView = Android.Widget.AdapterView;
using View = Android.Views.View;
using Button = Android.Widget.Button;
using Android.Graphics;

namespace SydaRa.Talratro.Client.Android
{
    public class FlightInfoAdapter : EntityListAdapter<SectionListItem>, AdapterView.IOnItemClickListener
    {
        /// <summary>
        /// Static, so one lock is shared by every adapter instance; in this class only UpdateItems
        /// takes it.
        /// </summary>
        private static readonly object Lock = new object();
        /// <summary>
        /// Chevron of the row last expanded through OnItemClick, kept so the next expansion can
        /// reset it to the down arrow; null once the expanded row is collapsed.
        /// </summary>
        private ImageView lastExpand;
        /// <summary>
        /// Icon lookup filled by the constructor: 0 is the empty star and 1 the filled star (not
        /// favorite, favorite); 2 is the up arrow for an expanded row and 3 the down arrow for a
        /// collapsed one.
        /// </summary>
        private readonly Dictionary<int, int> drawables = new Dictionary<int, int>();
        /// <summary>
        /// -1 means no row is expanded; any other value is the position whose details block is
        /// shown.
        /// </summary>
        private int selectedIndex = -1;

        public int SelectedIndex
        {
            get { return this.selectedIndex; }
            set { this.selectedIndex = value; }
        }

        /// <summary>
        /// favorites holds flight ids that are matched against flight.Id with Contains when each
        /// row is bound; the list reference is stored, not copied.
        /// </summary>
        public FlightInfoAdapter(Context context, int resource, List<SectionListItem> objects, List<string> favorites) : base(context, resource, objects)
        {
            Favorites = favorites;
            this.drawables.Add(0, Resource.Drawable.star_empty);
            this.drawables.Add(1, Resource.Drawable.star_filled);
            this.drawables.Add(2, Resource.Drawable.ic_sort_up);
            this.drawables.Add(3, Resource.Drawable.ic_sort_down);
        }

        /// <summary>
        /// Fills the details block of one row; times are shown as HH:mm, and an estimated or actual
        /// time that has no value leaves its text empty.
        /// </summary>
        public void InitFlightInfo(FlightInfoAdapter.ListInfoViewHolder infoViewHolder, FlightDetailsDto flight)
        {
            infoViewHolder.ScheduledDate.Text = $"{flight.ScheduledDate:HH:mm}";
            infoViewHolder.EstimatedDate.Text = !flight.EstimatedDate.HasValue ? string.Empty : flight.EstimatedDate.Value.ToString("HH:mm");
            infoViewHolder.ActualDate.Text = !flight.ActualDate.HasValue ? string.Empty : flight.ActualDate.Value.ToString("HH:mm");

            if (flight is FlightDetailsDepartureDto)
            {
                var departureFlight = flight as FlightDetailsDepartureDto;
                // Joins the desk range and the two separate desks, then drops empty parts; for
                // example, From "10", To "14" and both separates empty give "10 - 14, , ", which
                // trims to "10 - 14", while only Separate1 "20" gives " - , 20, ", which becomes
                // ", 20, " and then "20".
                var registrationDesk = string.Format("{0} - {1}, {2}, {3}", departureFlight.RegistrationDeskRangeFrom, departureFlight.RegistrationDeskRangeTo, departureFlight.RegistrationDeskSeparate1, departureFlight.RegistrationDeskSeparate2).Replace(" - ,", ",").Trim(new char[4] { ' ', ',', '-', ' ' });
                infoViewHolder.Gate.Text = departureFlight.Gate;
                // A reused row may have been bound to an arrival, which hid both blocks.
                infoViewHolder.ExitContainer.Visibility = ViewStates.Visible;
                infoViewHolder.RegistrationContainer.Visibility = ViewStates.Visible;
                // An empty desk string clears the text instead of showing the localized label with
                // nothing after it.
                infoViewHolder.Desk.Text = string.IsNullOrEmpty(registrationDesk) ? string.Empty : $"{Context.Resources.GetString(Resource.String.registration_desk)} {registrationDesk}";
            }
            else
            {
                // Arrivals have no gate or registration desk, so both blocks are hidden.
                infoViewHolder.ExitContainer.Visibility = ViewStates.Gone;
                infoViewHolder.RegistrationContainer.Visibility = ViewStates.Gone;
            }
            // A null connection list counts as no stops, the same as an empty one.
            var connections = flight.ConnectionAirports != null ? string.Join(" - ", flight.ConnectionAirports) : string.Empty;
            // With stops, "A", ["B","C"], "D" gives "A - B - C - D"; with none the middle part is
            // empty, so "A -  - D" has its double dash merged into "A - D".
            var flightPlan = string.Format("{0} - {1} - {2}", flight.DepartureAirport, connections, flight.ArrivalAirport).Replace("-  -", "-");
            infoViewHolder.CraftType.Text = flight.CraftType;
            infoViewHolder.Airline.Text = flight.Airline;
            infoViewHolder.Plan.Text = flightPlan;
        }

        protected List<string> Favorites { get; private set; }

        /// <summary>
        /// Tapping a different row fills its details from the tapped view, marks it selected and
        /// turns its chevron up, and turns the previous chevron down; tapping the expanded row
        /// again clears the selection. The details container is shown or hidden only in
        /// SetValuesToListRecord, based on SelectedIndex. The row's btnShowMore button is clicked
        /// in both cases, so its handler runs after the selection has changed.
        /// </summary>
        public void OnItemClick(AdapterView parent, View view, int position, long id)
        {
            if (SelectedIndex != position)
            {
                InitFlightInfo(((ListItemViewHolder)view.Tag).ListInfoViewHolder, (FlightDetailsDto)this[position].Item);
                SelectedIndex = position;
                if (lastExpand != null)
                    lastExpand.SetImageResource(this.drawables[3]);
                ((ListItemViewHolder)view.Tag).ChevronImage.SetImageResource(this.drawables[2]);
                lastExpand = ((ListItemViewHolder)view.Tag).ChevronImage;
            }
            else
            {
                SelectedIndex = -1;
                ((ListItemViewHolder)view.Tag).ChevronImage.SetImageResource(this.drawables[3]);
                lastExpand = null;
            }
            ((ListItemViewHolder)view.Tag).Button.PerformClick();
        }

        /// <summary>
        /// Refills the same Items list instead of replacing it, so the base adapter keeps its
        /// reference. It does not call NotifyDataSetChanged; the caller has to.
        /// </summary>
        public void UpdateItems(List<SectionListItem> objects, List<string> favorites)
        {
            lock (Lock)
            {
                Items.Clear();
                Items.AddRange(objects);

                Favorites = favorites;
            }
        }

        /// <summary>
        /// Views of the expandable details block. CreateInfoHolder builds one for each inflated
        /// row, and InitFlightInfo fills it.
        /// </summary>
        public class ListInfoViewHolder : Java.Lang.Object
        {
            public TextView ActualDate { get; set; }
            public TextView Airline { get; set; }
            public TextView CraftType { get; set; }
            public TextView Desk { get; set; }
            public TextView EstimatedDate { get; set; }
            public View ExitContainer { get; set; }
            public TextView Gate { get; set; }
            public TextView Plan { get; set; }
            public View RegistrationContainer { get; set; }
            public TextView ScheduledDate { get; set; }
        }

        /// <summary>
        /// Cached child views of one row, stored in the row view's Tag so that a reused row skips
        /// FindViewById. Position is set only when the row is inflated, and reuse leaves it
        /// unchanged.
        /// </summary>
        internal class ListItemViewHolder : Java.Lang.Object
        {
            public Button Button { get; set; }

            public ImageView ChevronImage { get; set; }

            public View CurrentTimeLine { get; set; }

            public ImageView FavoriteImage { get; set; }

            public TextView FlightCity { get; set; }

            public TextView FlightGate { get; set; }
            public View FlightInfoContainer { get; set; }

            public TextView FlightNumber { get; set; }

            public TextView FlightStatus { get; set; }

            public TextView FlightTime { get; set; }

            public FlightInfoAdapter.ListInfoViewHolder ListInfoViewHolder { get; set; }

            public int Position { get; set; }

            public TextView TerminalName { get; set; }

            public ImageView TimeBottomImage { get; set; }

            public ImageView TimeTopImage { get; set; }
        }

        /// <summary>
        /// Payload of FavoriteClick: the flight, and whether it is a favorite after the toggle.
        /// </summary>
        public class FlightArgs : EventArgs
        {
            public FlightArgs(FlightDetailsDto flight, bool isSelected)
            {
                Flight = flight;
                IsSelected = isSelected;
            }

            public FlightDetailsDto Flight { get; set; }

            public bool IsSelected { get; set; }
        }

        /// <summary>
        /// Set as the star image's Tag on every bind, so the click handler knows which flight the
        /// star belongs to and its current state without looking up a position.
        /// </summary>
        internal class FavoriteHolder : Java.Lang.Object
        {
            public FavoriteHolder(FlightDetailsDto flight, bool isSelected)
            {
                Flight = flight;
                IsSelected = isSelected;
            }

            public FlightDetailsDto Flight { get; set; }

            public bool IsSelected { get; set; }
        }

        /// <summary>
        /// Flips the star icon and the tag's state, then reports the new state. The Favorites list
        /// is left unchanged; keeping it in step is up to FavoriteClick subscribers.
        /// </summary>
        protected virtual void OnFavoriteClick(object sender, EventArgs arg)
        {
            var image = (ImageView)sender;
            var tag = (FlightInfoAdapter.FavoriteHolder)image.Tag;
            if (tag.IsSelected)
                image.SetImageResource(Resource.Drawable.star_empty);
            else
                image.SetImageResource(Resource.Drawable.star_filled);
            tag.IsSelected = !tag.IsSelected;
            if (FavoriteClick != null)
                FavoriteClick(sender, new FlightArgs(tag.Flight, tag.IsSelected));
        }

        public event EventHandler<FlightArgs> FavoriteClick;

        /// <summary>
        /// Current time position in list
        /// </summary>
        public virtual int CurrentTimeIndex { get; set; }

        /// <summary>
        /// A convertView is reused only when its Tag is a ListItemViewHolder; a null view or one
        /// with any other tag is replaced by a newly inflated row.
        /// </summary>
        protected override View SetValuesToListRecord(int position, View convertView, ViewGroup parent)
        {
            var flight = (FlightDetailsDto)this[position].Item;
            var view = convertView;
            if (view == null || !(view.Tag is ListItemViewHolder))
            {
                view = Inflater.Inflate(ListItemResource, parent, false);
                view.Focusable = false;

                var holder = new ListItemViewHolder
                {
                    Position = position,
                    CurrentTimeLine = view.FindViewById(Resource.Id.top_current_time),
                    FlightNumber = (TextView)view.FindViewById(Resource.Id.flight_no),
                    FlightTime = (TextView)view.FindViewById(Resource.Id.flight_time),
                    FlightStatus = (TextView)view.FindViewById(Resource.Id.flight_status),
                    TerminalName = (TextView)view.FindViewById(Resource.Id.terminal_name),
                    FlightCity = (TextView)view.FindViewById(Resource.Id.city_name),
                    FlightGate = (TextView)view.FindViewById(Resource.Id.flight_gate),
                    ChevronImage = (ImageView)view.FindViewById(Resource.Id.chevron),
                    FavoriteImage = (ImageView)view.FindViewById(Resource.Id.imgFavorite),
                    TimeBottomImage = (ImageView)view.FindViewById(Resource.Id.bot_lin_cur_time),
                    TimeTopImage = (ImageView)view.FindViewById(Resource.Id.top_lin_cur_time),
                    FlightInfoContainer = view.FindViewById(Resource.Id.flight_info_container)
                };
                // The details views are looked up inside flight_info_container, so the lookups
                // search only that block.
                holder.ListInfoViewHolder = CreateInfoHolder((ViewGroup)holder.FlightInfoContainer);
                holder.Button = (Button)view.FindViewById(Resource.Id.btnShowMore);
                view.Tag = holder;
            }
            var holder1 = (ListItemViewHolder)view.Tag;
            // Removing the handler before adding it leaves a reused row with exactly one
            // subscription, so one tap raises FavoriteClick once rather than once per bind.
            holder1.FavoriteImage.Click -= new System.EventHandler(OnFavoriteClick);
            holder1.FavoriteImage.Click += new System.EventHandler(OnFavoriteClick);
            holder1.FavoriteImage.SetImageResource(!Favorites.Contains(flight.Id) ? drawables[0] : drawables[1]);
            // The tag is replaced on every bind, so a reused star refers to this flight and not to
            // the row's earlier one.
            holder1.FavoriteImage.Tag = new FavoriteHolder(flight, Favorites.Contains(flight.Id));
            // Only the row at CurrentTimeIndex shows the time line and its bottom image; each
            // visibility is assigned only when it differs from the current value.
            var currentTimeLineVisibility = position == CurrentTimeIndex ? ViewStates.Visible : ViewStates.Gone;
            if (!holder1.CurrentTimeLine.Visibility.Equals(currentTimeLineVisibility))
                holder1.CurrentTimeLine.Visibility = currentTimeLineVisibility;
            if (!holder1.TimeBottomImage.Visibility.Equals(currentTimeLineVisibility))
                holder1.TimeBottomImage.Visibility = currentTimeLineVisibility;
            // The row right after the current-time row shows the top image unless SectionBefore is
            // true. The -1 check matters: with CurrentTimeIndex -1, -1 + 1 would otherwise match
            // row 0. With CurrentTimeIndex 4, row 4 shows the line and row 5 the top image.
            if (CurrentTimeIndex != -1 && CurrentTimeIndex + 1 == position)
            {
                if (!SectionBefore)
                {
                    if (!holder1.TimeTopImage.Visibility.Equals(ViewStates.Visible))
                        holder1.TimeTopImage.Visibility = ViewStates.Visible;
                }
                else if (!holder1.TimeTopImage.Visibility.Equals(ViewStates.Gone))
                    holder1.TimeTopImage.Visibility = ViewStates.Gone;
            }
            else if (!holder1.TimeTopImage.Visibility.Equals(ViewStates.Gone))
                holder1.TimeTopImage.Visibility = ViewStates.Gone;
            holder1.FlightTime.Text = flight.ScheduledDateTitle;
            holder1.FlightNumber.Text = flight.FlightNo;

            holder1.FlightStatus.Text = flight.Status.Text;
            holder1.TerminalName.Text = flight.Terminal;
            // Departures show the destination and the gate; arrivals show the origin and clear the
            // gate, which a reused row may still hold.
            if (flight is FlightDetailsDepartureDto)
            {
                FlightDetailsDepartureDto flightDetailsDepartureDto = flight as FlightDetailsDepartureDto;
                holder1.FlightCity.Text = flight.ArrivalAirport;
                holder1.FlightGate.Text = flightDetailsDepartureDto.Gate;
            }
            else
            {
                holder1.FlightGate.Text = string.Empty;
                holder1.FlightCity.Text = flight.DepartureAirport;
            }
            FlightStatusType flightStatus = flight.Status.Value;
            // Departed is red; Boarding, RegistrationOpen, OnTime and Arrived use RGB 234,112,13;
            // every other status uses RGB 1,234,12.
            switch (flightStatus)
            {
                case FlightStatusType.Departed:
                    holder1.FlightStatus.SetTextColor(Color.Red);
                    break;
                case FlightStatusType.Boarding:
                    holder1.FlightStatus.SetTextColor(Color.Rgb(234, 112, 13));
                    break;
                case FlightStatusType.RegistrationOpen:
                    holder1.FlightStatus.SetTextColor(Color.Rgb(234, 112, 13));
                    break;
                case FlightStatusType.OnTime:
                    holder1.FlightStatus.SetTextColor(Color.Rgb(234, 112, 13));
                    break;
                case FlightStatusType.Arrived:
                    holder1.FlightStatus.SetTextColor(Color.Rgb(234, 112, 13));
                    break;
                default:
                    holder1.FlightStatus.SetTextColor(Color.Rgb(1, 234, 12));
                    break;
            }
            // The expanded row has its details refilled on every bind because row views are
            // reused. The container and the chevron change only when the visibility is not yet the
            // target value.
            if (SelectedIndex == position)
            {
                InitFlightInfo(holder1.ListInfoViewHolder, flight);
                if (!holder1.FlightInfoContainer.Visibility.Equals(ViewStates.Visible))
                {
                    holder1.ChevronImage.SetImageResource(drawables[2]);
                    holder1.FlightInfoContainer.Visibility = ViewStates.Visible;
                }
            }
            else if (!holder1.FlightInfoContainer.Visibility.Equals(ViewStates.Gone))
            {
                holder1.ChevronImage.SetImageResource(drawables[3]);
                holder1.FlightInfoContainer.Visibility = ViewStates.Gone;
            }
            return view;
        }

        /// <summary>
        /// Is time section before info block
        /// </summary>
        public bool SectionBefore { get; set; }

        /// <summary>
        /// Runs once per inflated row; later binds reuse the holder through the row's Tag.
        /// </summary>
        private ListInfoViewHolder CreateInfoHolder(ViewGroup container)
        {
            var holder = new ListInfoViewHolder
            {
                ScheduledDate = (TextView)container.FindViewById(Resource.Id.scheduled_date),
                EstimatedDate = (TextView)container.FindViewById(Resource.Id.estimated_date),
                ActualDate = (TextView)container.FindViewById(Resource.Id.actual_date),
                Gate = (TextView)container.FindViewById(Resource.Id.gate),
                Desk = (TextView)container.FindViewById(Resource.Id.registration_desk),
                ExitContainer = container.FindViewById(Resource.Id.exit_layout),
                RegistrationContainer = container.FindViewById(Resource.Id.registration_layout),
                CraftType = (TextView)container.FindViewById(Resource.Id.craft_type),
                Airline = (TextView)container.FindViewById(Resource.Id.airlines),
                Plan = (TextView)container.FindViewById(Resource.Id.flight_plan)

            };
            return holder;
        }
    }
}
