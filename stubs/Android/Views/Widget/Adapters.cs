// Stand-in for the adapter types of Android.Widget (IAdapter, IListAdapter, IWrapperListAdapter, BaseAdapter,
// BaseAdapter<T>, ArrayAdapter<T>) of Mono.Android: adapters tell their DataSetObservers about changes.
using System;
using System.Collections.Generic;
using Android.Content;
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
                    throw new InvalidOperationException("Observer " + observer + " is already registered.");
                }

                this.observers.Add(observer);
            }
        }

        public virtual void UnregisterDataSetObserver(DataSetObserver observer)
        {
            lock (this.observers)
            {
                this.observers.Remove(observer);
            }
        }

        public virtual void NotifyDataSetChanged()
        {
            foreach (var observer in this.Observers())
            {
                observer.OnChanged();
            }
        }

        public virtual void NotifyDataSetInvalidated()
        {
            foreach (var observer in this.Observers())
            {
                observer.OnInvalidated();
            }
        }

        private DataSetObserver[] Observers()
        {
            lock (this.observers)
            {
                var copy = this.observers.ToArray();
                Array.Reverse(copy);
                return copy;
            }
        }
    }

    public abstract class BaseAdapter<T> : BaseAdapter
    {
        public abstract T this[int position] { get; }
    }

    public class ArrayAdapter<T> : BaseAdapter<T>
    {
        private readonly Context context;
        private readonly int resource;
        private readonly int textViewResourceId;
        private readonly List<T> objects;

        public ArrayAdapter(Context context, int textViewResourceId) : this(context, textViewResourceId, new List<T>())
        {
        }

        public ArrayAdapter(Context context, int textViewResourceId, IList<T> objects) : this(context, textViewResourceId, 0, objects)
        {
        }

        public ArrayAdapter(Context context, int resource, int textViewResourceId, IList<T> objects)
        {
            this.context = context;
            this.resource = resource;
            this.textViewResourceId = textViewResourceId;
            this.objects = new List<T>(objects);
        }

        public Context Context { get { return this.context; } }

        public override int Count { get { return this.objects.Count; } }

        public override T this[int position] { get { return this.objects[position]; } }

        public void Add(T item)
        {
            this.objects.Add(item);
            this.NotifyDataSetChanged();
        }

        public void Clear()
        {
            this.objects.Clear();
            this.NotifyDataSetChanged();
        }

        public override Java.Lang.Object GetItem(int position)
        {
            return this.objects[position]?.ToString();
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var view = convertView ?? LayoutInflater.From(this.context).Inflate(this.resource, parent, false);
            var text = (TextView)(this.textViewResourceId == 0 ? view : view.FindViewById(this.textViewResourceId));
            text.Text = this.objects[position]?.ToString();
            return view;
        }
    }
}
