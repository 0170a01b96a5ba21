// Stand-in for Android.Widget.AdapterView, AbsListView and ListView of Mono.Android. The device's screen has room
// for every row: the list asks its adapter for the view of each position (its children, child i = position i),
// binds again on the UI thread after the adapter reports a change, and raises ItemClick.
using System;
using System.Collections.Generic;
using System.Text;
using Android.Content;
using Android.Database;
using Android.OS;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    public abstract class AdapterView : ViewGroup
    {
        public const int InvalidPosition = -1;

        protected AdapterView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public event EventHandler<ItemClickEventArgs> ItemClick;

        public interface IOnItemClickListener
        {
            void OnItemClick(AdapterView parent, View view, int position, long id);
        }

        public IOnItemClickListener OnItemClickListener { get; set; }

        /// <summary>
        /// This is always 0 in this stub, since no row is ever scrolled off. Android gives the
        /// position of the first row on screen.
        /// </summary>
        public int FirstVisiblePosition { get { return 0; } }

        public int SelectedItemPosition { get; protected set; } = InvalidPosition;

        internal abstract IAdapter RawAdapter { get; }

        public long GetItemIdAtPosition(int position)
        {
            var adapter = this.RawAdapter;
            return adapter == null || position < 0 ? long.MinValue : adapter.GetItemId(position);
        }

        public bool PerformItemClick(View view, int position, long id)
        {
            this.OnItemClickListener?.OnItemClick(this, view, position, id);
            this.ItemClick?.Invoke(this, new ItemClickEventArgs(this, view, position, id));
            return this.OnItemClickListener != null || this.ItemClick != null;
        }

        /// <summary>The device's tap on row <paramref name="position"/>: like a finger, it does nothing on a disabled row.</summary>
        public bool PerformItemClick(int position)
        {
            var view = this.GetChildAt(position - this.FirstVisiblePosition);
            if (view == null || (this.RawAdapter is IListAdapter adapter && !adapter.IsEnabled(position)))
            {
                return false;
            }

            return this.PerformItemClick(view, position, this.GetItemIdAtPosition(position));
        }

        public class ItemClickEventArgs : EventArgs
        {
            public ItemClickEventArgs(AdapterView parent, View view, int position, long id)
            {
                this.Parent = parent;
                this.View = view;
                this.Position = position;
                this.Id = id;
            }

            public AdapterView Parent { get; }

            public View View { get; }

            public int Position { get; }

            public long Id { get; }
        }
    }

    public abstract class AdapterView<T> : AdapterView where T : class, IAdapter
    {
        protected AdapterView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public abstract T Adapter { get; set; }

        internal override IAdapter RawAdapter { get { return this.Adapter; } }
    }

    public abstract class AbsListView : AdapterView<IListAdapter>
    {
        private readonly List<int> rowTypes = new List<int>();
        private readonly Observer observer;
        private IListAdapter adapter;
        private bool bindPosted;

        protected AbsListView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            this.observer = new Observer(this);
        }

        internal override bool ScrollsVertically { get { return true; } }

        public override IListAdapter Adapter
        {
            get
            {
                return this.adapter;
            }

            set
            {
                this.adapter?.UnregisterDataSetObserver(this.observer);
                this.adapter = value;
                this.adapter?.RegisterDataSetObserver(this.observer);
                this.SelectedItemPosition = InvalidPosition;
                this.PostBind();
            }
        }

        /// <summary>Scrolling only records the position (every row is on the device's screen).</summary>
        public void SetSelection(int position)
        {
            this.SelectedItemPosition = position;
        }

        public void SetSelectionFromTop(int position, int y)
        {
            // The y offset is ignored here. Android places the row that many pixels below the
            // list's top edge.
            this.SetSelection(position);
        }

        public void SmoothScrollToPosition(int position)
        {
            this.SetSelection(position);
        }

        /// <summary>
        /// This does nothing here. Android scrolls the list by distance pixels over duration
        /// milliseconds.
        /// </summary>
        public void SmoothScrollBy(int distance, int duration)
        {
        }

        private void PostBind()
        {
            if (!this.bindPosted)
            {
                this.bindPosted = true;
                DeviceHost.Post(this.Bind);
            }
        }

        /// <summary>Asks the adapter for every row; a row's old view is offered again when its view type did not change.</summary>
        private void Bind()
        {
            this.bindPosted = false;
            var old = new List<View>();
            for (var i = 0; i < this.ChildCount; i++)
            {
                old.Add(this.GetChildAt(i));
            }

            var types = new List<int>();
            var count = this.adapter?.Count ?? 0;
            this.DetachRows();
            for (var position = 0; position < count; position++)
            {
                var type = this.adapter.GetItemViewType(position);
                var reuse = position < old.Count && position < this.rowTypes.Count && this.rowTypes[position] == type && old[position].Parent == null;
                var row = this.adapter.GetView(position, reuse ? old[position] : null, this);
                if (row == null || row.Parent == this)
                {
                    row = new View(this.Context) { Visibility = ViewStates.Gone };
                }

                (row.Parent as ViewGroup)?.RemoveView(row);
                types.Add(type);
                this.AttachRow(row);
            }

            this.rowTypes.Clear();
            this.rowTypes.AddRange(types);
            this.RequestLayout();
        }

        internal override void AppendDump(StringBuilder sb)
        {
            sb.Append(" rows=").Append(this.ChildCount);
            if (this.SelectedItemPosition != InvalidPosition)
            {
                sb.Append(" selection=").Append(this.SelectedItemPosition);
            }
        }

        private sealed class Observer : DataSetObserver
        {
            private readonly AbsListView list;

            public Observer(AbsListView list)
            {
                this.list = list;
            }

            public override void OnChanged()
            {
                this.list.PostBind();
            }
        }
    }

    public class ListView : AbsListView
    {
        public ListView(Context context) : base(context, null)
        {
        }

        public ListView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }
}
