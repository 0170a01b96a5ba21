/*
 * An abstract base that forwards every overridden adapter member to the wrapped IListAdapter, so a
 * subclass overrides only what it changes and can reach the original through WrappedAdapter. Data
 * set observers are registered on the wrapped adapter, so its change notifications reach the list
 * directly.
 */
namespace SydaRa.Talratro.Client.Android
{
    using global::Android.Database;
    using global::Android.Views;
    using global::Android.Widget;

    public abstract class WrapperListAdapterImpl : BaseAdapter , IWrapperListAdapter
    {
        /// <summary>
        /// Stored as given with no null check; a null adapter fails on the first forwarded call.
        /// </summary>
        protected IListAdapter wrapped;

        protected WrapperListAdapterImpl(IListAdapter wrapped)
        {
            this.wrapped = wrapped;
        }

        public override int Count
        {
            get { return wrapped.Count; }
        }

        public override bool HasStableIds
        {
            get { return wrapped.HasStableIds; }
        }

        public override bool IsEmpty
        {
            get { return wrapped.IsEmpty; }
        }

        public override int ViewTypeCount
        {
            get { return wrapped.ViewTypeCount; }
        }

        public IListAdapter WrappedAdapter
        {
            get { return wrapped; }
        }

        public override bool AreAllItemsEnabled()
        {
            return wrapped.AreAllItemsEnabled();
        }

        public override Java.Lang.Object GetItem(int i)
        {
            return wrapped.GetItem(i);
        }

        public override long GetItemId(int i)
        {
            return wrapped.GetItemId(i);
        }

        public override int GetItemViewType(int i)
        {
            return wrapped.GetItemViewType(i);
        }

        public override View GetView(int position, View view, ViewGroup viewGroup)
        {
            return wrapped.GetView(position, view, viewGroup);
        }

        public override bool IsEnabled(int i)
        {
            return wrapped.IsEnabled(i);
        }

        /// <summary>
        /// Because registration goes to the wrapped adapter, the wrapper's own BaseAdapter observer
        /// list stays empty, and NotifyDataSetChanged on the wrapper reaches no observer.
        /// </summary>
        public override void RegisterDataSetObserver(DataSetObserver dataSetObserver)
        {
            wrapped.RegisterDataSetObserver(dataSetObserver);
        }

        public override void UnregisterDataSetObserver(DataSetObserver dataSetObserver)
        {
            wrapped.UnregisterDataSetObserver(dataSetObserver);
        }
    }
}
