// Stand-in for the adapter types of Android.Widget (IAdapter, IListAdapter, IWrapperListAdapter, BaseAdapter,
// BaseAdapter<T>) of Mono.Android: adapters tell their DataSetObservers about changes.
using System;
using System.Collections.Generic;
using Android.Database;
using Android.Views;

namespace Android.Widget
{
    public interface IAdapter : IDisposable
    {
        int Count { get; }

        bool HasStableIds { get; }

        bool IsEmpty { get; }

        int ViewTypeCount { get; }

        Java.Lang.Object GetItem(int position);

        long GetItemId(int position);

        int GetItemViewType(int position);

        View GetView(int position, View convertView, ViewGroup parent);

        void RegisterDataSetObserver(DataSetObserver observer);

        void UnregisterDataSetObserver(DataSetObserver observer);
    }

    public interface IListAdapter : IAdapter
    {
        bool AreAllItemsEnabled();

        bool IsEnabled(int position);
    }

    public interface IWrapperListAdapter : IListAdapter
    {
        IListAdapter WrappedAdapter { get; }
    }

    public abstract class BaseAdapter : Java.Lang.Object, IListAdapter
    {
        private readonly List<DataSetObserver> observers = new List<DataSetObserver>();

        public abstract int Count { get; }

        public virtual bool HasStableIds { get { return false; } }

        public virtual bool IsEmpty { get { return this.Count == 0; } }

        public virtual int ViewTypeCount { get { return 1; } }

        public abstract Java.Lang.Object GetItem(int position);

        public abstract long GetItemId(int position);

        public virtual int GetItemViewType(int position)
        {
            return 0;
        }

        public abstract View GetView(int position, View convertView, ViewGroup parent);

        public virtual bool AreAllItemsEnabled()
        {
            return true;
        }

        public virtual bool IsEnabled(int position)
        {
            return true;
        }

        public virtual void RegisterDataSetObserver(DataSetObserver observer)
        {
            lock (this.observers)
            {
                if (this.observers.Contains(observer))
                {
                    // Android throws Java.Lang.IllegalStateException for an observer registered
                    // twice, while this stub throws InvalidOperationException.
                    throw new InvalidOperationException("This observer is registered with the adapter already: " + observer);
                }

                this.observers.Add(observer);
            }
        }

        public virtual void UnregisterDataSetObserver(DataSetObserver observer)
        {
            lock (this.observers)
            {
                // An observer that was never registered is ignored here, while Android throws
                // IllegalArgumentException.
                this.observers.Remove(observer);
            }
        }

        /// <summary>
        /// Android's BaseAdapter also has NotifyDataSetInvalidated, which this stub lacks.
        /// </summary>
        public virtual void NotifyDataSetChanged()
        {
            DataSetObserver[] copy;
            lock (this.observers)
            {
                copy = this.observers.ToArray();
            }

            foreach (var observer in copy)
            {
                observer.OnChanged();
            }
        }
    }

    public abstract class BaseAdapter<T> : BaseAdapter
    {
        public abstract T this[int position] { get; }
    }
}
