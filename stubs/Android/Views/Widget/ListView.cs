// Stand-in for Android.Widget.AdapterView, AbsListView and ListView of Mono.Android. The device's screen has room
// for every row: the list asks its adapter for the view of each position (its children, child i = position i),
// binds again on the UI thread after the adapter reports a change, and raises ItemClick.
using System;
using System.Collections.Generic;
using System.Text;
using Android.Content;
using Android.Database;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    public abstract class AdapterView : ViewGroup
    {
        public const int InvalidPosition = -1;

        private IOnItemClickListener onItemClickListener;

        protected AdapterView(Context context) : base(context)
        {
        }

        protected AdapterView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        protected AdapterView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
        }

        public event EventHandler<ItemClickEventArgs> ItemClick;

        public interface IOnItemClickListener
        {
            void OnItemClick(AdapterView parent, View view, int position, long id);
        }

        public IOnItemClickListener OnItemClickListener
        {
            get { return this.onItemClickListener; }
            set { this.onItemClickListener = value; }
        }

        public virtual int FirstVisiblePosition { get { return 0; } }

        public virtual int LastVisiblePosition { get { return this.ChildCount - 1; } }

        public int Count { get { return this.RawAdapter?.Count ?? 0; } }

        public virtual int SelectedItemPosition { get; protected set; } = InvalidPosition;

        public View EmptyView { get; set; }

        internal abstract IAdapter RawAdapter { get; }

        public void SetOnItemClickListener(IOnItemClickListener listener)
        {
            this.onItemClickListener = listener;
        }

        public Java.Lang.Object GetItemAtPosition(int position)
        {
            var adapter = this.RawAdapter;
            return adapter == null || position < 0 ? null : adapter.GetItem(position);
        }

        public long GetItemIdAtPosition(int position)
        {
            var adapter = this.RawAdapter;
            return adapter == null || position < 0 ? long.MinValue : adapter.GetItemId(position);
        }

        public int GetPositionForView(View view)
        {
            for (var v = view; v != null; v = v.Parent as View)
            {
                if (v.Parent == this)
                {
                    return this.IndexOfChild(v) + this.FirstVisiblePosition;
                }
            }

            return InvalidPosition;
        }

        public virtual bool PerformItemClick(View view, int position, long id)
        {
            var handled = false;
            if (this.onItemClickListener != null)
            {
                this.onItemClickListener.OnItemClick(this, view, position, id);
                handled = true;
            }

            var handler = this.ItemClick;
            if (handler != null)
            {
                handler(this, new ItemClickEventArgs(this, view, position, id));
                handled = true;
            }

            return handled;
        }

        /// <summary>The device's tap on row <paramref name="position"/>: like a finger, it does nothing on a disabled row.</summary>
        public bool PerformItemClick(int position)
        {
            var adapter = this.RawAdapter as IListAdapter;
            var view = this.GetChildAt(position - this.FirstVisiblePosition);
            if (view == null || (adapter != null && !adapter.IsEnabled(position)))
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
        protected AdapterView(Context context) : base(context)
        {
        }

        protected AdapterView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        protected AdapterView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
        }

        public abstract T Adapter { get; set; }

        internal override IAdapter RawAdapter { get { return this.Adapter; } }
    }

    public enum ScrollState
    {
        Idle = 0,
        TouchScroll = 1,
        Fling = 2,
    }

    public abstract class AbsListView : AdapterView<IListAdapter>
    {
        private readonly Observer observer;
        private readonly List<int> rowTypes = new List<int>();
        private IListAdapter adapter;
        private IOnScrollListener scrollListener;
        private bool bindPosted;

        protected AbsListView(Context context) : base(context)
        {
            this.observer = new Observer(this);
        }

        protected AbsListView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            this.observer = new Observer(this);
        }

        protected AbsListView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            this.observer = new Observer(this);
        }

        public event EventHandler<ScrollEventArgs> Scroll;

        public event EventHandler<ScrollStateChangedEventArgs> ScrollStateChanged;

        public interface IOnScrollListener
        {
            void OnScroll(AbsListView view, int firstVisibleItem, int visibleItemCount, int totalItemCount);

            void OnScrollStateChanged(AbsListView view, ScrollState scrollState);
        }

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

        public bool ScrollingCacheEnabled { get; set; }

        public bool FastScrollEnabled { get; set; }

        public bool SmoothScrollbarEnabled { get; set; }

        public Color CacheColorHint { get; set; }

        public ChoiceMode ChoiceMode { get; set; }

        public void SetSelector(int resId)
        {
        }

        public void SetSelector(Drawable selector)
        {
        }

        public void SetOnScrollListener(IOnScrollListener listener)
        {
            this.scrollListener = listener;
        }

        public virtual void SetSelection(int position)
        {
            this.SelectedItemPosition = position;
        }

        public void SetSelectionFromTop(int position, int y)
        {
            this.SetSelection(position);
        }

        public void SmoothScrollToPosition(int position)
        {
            this.SetSelection(position);
        }

        public void SmoothScrollBy(int distance, int duration)
        {
        }

        public void SmoothScrollToPositionFromTop(int position, int offset)
        {
            this.SetSelection(position);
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
            for (var i = 0; i < base.ChildCount; i++)
            {
                old.Add(base.GetChildAt(i));
            }

            var types = new List<int>();
            var count = this.adapter?.Count ?? 0;
            this.DetachRows();
            for (var position = 0; position < count; position++)
            {
                var type = this.adapter.GetItemViewType(position);
                var convert = position < old.Count && position < this.rowTypes.Count && this.rowTypes[position] == type && old[position].Parent == null ? old[position] : null;
                var row = this.adapter.GetView(position, convert, this);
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
            if (this.EmptyView != null)
            {
                this.EmptyView.Visibility = count == 0 ? ViewStates.Visible : ViewStates.Gone;
            }

            this.RequestLayout();
            this.scrollListener?.OnScroll(this, 0, count, count);
            this.Scroll?.Invoke(this, new ScrollEventArgs(this, 0, count, count));
        }

        public void PerformScrollStateChanged(ScrollState state)
        {
            this.scrollListener?.OnScrollStateChanged(this, state);
            this.ScrollStateChanged?.Invoke(this, new ScrollStateChangedEventArgs(this, state));
        }

        public new class LayoutParams : ViewGroup.LayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height)
            {
            }
        }

        internal override void AppendDump(StringBuilder sb)
        {
            sb.Append(" rows=").Append(this.ChildCount);
            if (this.SelectedItemPosition != InvalidPosition)
            {
                sb.Append(" selection=").Append(this.SelectedItemPosition);
            }
        }

        public class ScrollEventArgs : EventArgs
        {
            public ScrollEventArgs(AbsListView view, int firstVisibleItem, int visibleItemCount, int totalItemCount)
            {
                this.View = view;
                this.FirstVisibleItem = firstVisibleItem;
                this.VisibleItemCount = visibleItemCount;
                this.TotalItemCount = totalItemCount;
            }

            public AbsListView View { get; }

            public int FirstVisibleItem { get; }

            public int VisibleItemCount { get; }

            public int TotalItemCount { get; }
        }

        public class ScrollStateChangedEventArgs : EventArgs
        {
            public ScrollStateChangedEventArgs(AbsListView view, ScrollState scrollState)
            {
                this.View = view;
                this.ScrollState = scrollState;
            }

            public AbsListView View { get; }

            public ScrollState ScrollState { get; }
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

            public override void OnInvalidated()
            {
                this.list.PostBind();
            }
        }
    }

    public enum ChoiceMode
    {
        None = 0,
        Single = 1,
        Multiple = 2,
    }

    public class ListView : AbsListView
    {
        public ListView(Context context) : base(context)
        {
        }

        public ListView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public ListView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
        }

        public Drawable Divider { get; set; }

        public int DividerHeight { get; set; }

        public bool ItemsCanFocus { get; set; }

        protected override ViewGroup.LayoutParams GenerateDefaultLayoutParams()
        {
            return new LayoutParams(LayoutParams.MatchParent, LayoutParams.WrapContent);
        }
    }
}
