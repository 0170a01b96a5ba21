using System.Collections.Generic;
using Android.Content;
using Android.Views;
using Android.Widget;

namespace SydaRa.Talratro.Client.Android
{
    /// <summary>
    /// Wraps a list adapter whose items are SectionListItems and adds a header row before each run
    /// of items with the same section title. Positions of this adapter are list positions; the
    /// linked adapter's positions are found with GetLinkedPosition.
    /// </summary>
    public class SectionListAdapter : BaseAdapter, AdapterView.IOnItemClickListener
    {
        private readonly Context context;
        private readonly IListAdapter linkedAdapter;

        /// <summary>
        /// Linked position of every row, -1 for a header row.
        /// </summary>
        private readonly List<int> linkedPositions = new List<int>();

        /// <summary>
        /// The first item of each section, keyed by the position of the section's header row.
        /// </summary>
        private readonly Dictionary<int, SectionListItem> headers = new Dictionary<int, SectionListItem>();

        private bool hideFirstSection;
        private AdapterView.IOnItemClickListener linkedListener;

        public SectionListAdapter(Context context, IListAdapter linkedAdapter)
        {
            this.context = context;
            this.linkedAdapter = linkedAdapter;
            UpdateSections();
        }

        public IListAdapter LinkedAdapter
        {
            get { return linkedAdapter; }
        }

        public override int Count
        {
            get { return linkedPositions.Count; }
        }

        public override int ViewTypeCount
        {
            get { return linkedAdapter.ViewTypeCount + 1; }
        }

        public override bool AreAllItemsEnabled()
        {
            return false;
        }

        public override bool IsEnabled(int position)
        {
            return !IsSection(position) && linkedAdapter.IsEnabled(GetLinkedPosition(position));
        }

        public bool IsSection(int position)
        {
            return position >= 0 && position < linkedPositions.Count && linkedPositions[position] == -1;
        }

        /// <summary>
        /// Position in the linked adapter of the row at position, or -1 for a header or a position
        /// outside the list.
        /// </summary>
        public int GetLinkedPosition(int position)
        {
            return position >= 0 && position < linkedPositions.Count ? linkedPositions[position] : -1;
        }

        /// <summary>
        /// The linked adapter's item for an item row; null for a header row.
        /// </summary>
        public override Java.Lang.Object GetItem(int position)
        {
            return IsSection(position) ? null : linkedAdapter.GetItem(GetLinkedPosition(position));
        }

        public override long GetItemId(int position)
        {
            return IsSection(position) ? -1 : linkedAdapter.GetItemId(GetLinkedPosition(position));
        }

        public override int GetItemViewType(int position)
        {
            return IsSection(position) ? linkedAdapter.ViewTypeCount : linkedAdapter.GetItemViewType(GetLinkedPosition(position));
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var isHeaderView = convertView != null && convertView.Id == Resource.Id.section_header;
            if (!IsSection(position))
            {
                return linkedAdapter.GetView(GetLinkedPosition(position), isHeaderView ? null : convertView, parent);
            }

            var view = isHeaderView ? convertView : LayoutInflater.From(context).Inflate(Resource.Layout.SectionHeader, parent, false);
            var item = headers[position];
            view.FindViewById<TextView>(Resource.Id.section_title).Text = item == null ? string.Empty : item.Section;
            var icon = view.FindViewById<ImageView>(Resource.Id.section_icon);
            if (item != null && item.Icon != 0)
            {
                icon.SetImageResource(item.Icon);
                icon.Visibility = ViewStates.Visible;
            }
            else
            {
                icon.Visibility = ViewStates.Gone;
            }

            return view;
        }

        /// <summary>
        /// Hides the first section (its header and its rows), or shows it again.
        /// </summary>
        public void HideFirstSection(bool hide)
        {
            if (hideFirstSection != hide)
            {
                hideFirstSection = hide;
                NotifyDataSetChanged();
            }
        }

        /// <summary>
        /// Rebuilds the header rows from the linked adapter's items, then notifies the list.
        /// </summary>
        public override void NotifyDataSetChanged()
        {
            UpdateSections();
            base.NotifyDataSetChanged();
        }

        public void SetOnItemClickListener(AdapterView.IOnItemClickListener listener)
        {
            linkedListener = listener;
        }

        /// <summary>
        /// Hands a click on an item row to the listener with the linked position; header clicks are
        /// ignored.
        /// </summary>
        public void OnItemClick(AdapterView parent, View view, int position, long id)
        {
            if (linkedListener != null && !IsSection(position))
            {
                linkedListener.OnItemClick(parent, view, GetLinkedPosition(position), id);
            }
        }

        private void UpdateSections()
        {
            linkedPositions.Clear();
            headers.Clear();

            string section = null;
            var hidden = false;
            for (var i = 0; i < linkedAdapter.Count; i++)
            {
                SectionListItem item;
                using (var javaItem = linkedAdapter.GetItem(i))
                {
                    item = javaItem.FromJavaObjectSafe<SectionListItem>();
                }

                var itemSection = item == null ? null : item.Section;
                if (i == 0 || itemSection != section)
                {
                    section = itemSection;
                    hidden = i == 0 && hideFirstSection;
                    if (!hidden)
                    {
                        headers[linkedPositions.Count] = item;
                        linkedPositions.Add(-1);
                    }
                }

                if (!hidden)
                {
                    linkedPositions.Add(i);
                }
            }
        }
    }
}
