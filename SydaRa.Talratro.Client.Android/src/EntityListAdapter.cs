/*
 * Base adapter for Android list views backed by a List<T>. It serves items by position, both as T
 * and as wrapped Java objects, and returns null for positions past the end instead of throwing.
 * Subclasses build the row views in SetValuesToListRecord, which GetView calls only for positions
 * inside the list.
 */
using System.Collections.Generic;
using Android.Content;
using Android.Views;
using Android.Widget;

namespace SydaRa.Talratro.Client.Android
{
    public abstract class EntityListAdapter<T> : BaseAdapter<T> where T : class
	{
		private readonly List<T> items;

		protected EntityListAdapter (Context context, int resource, List<T> objects)
		{
            Context = context;
			// The caller's list is kept by reference, so Count and Items reflect later changes
			// made to it.
			items = objects;
			Inflater = (LayoutInflater)context.GetSystemService(Context.LayoutInflaterService);
			ListItemResource = resource;
		}

		#region Implementation


		public override long GetItemId (int position)
		{
		    // A position at or past the end gives an id of -1. Otherwise the id is the hash code
		    // of the Java wrapper.
		    if (Items.Count > position)
		    {
		        // The wrapper exists only to produce the hash, so it is disposed as soon as the id
		        // has been read.
		        using (Java.Lang.Object item = GetItem(position))
		        {
		            return item.GetHashCode();
		        }
		    }
		    return -1;
		}

		public override int Count {
			get {
				return Items.Count;
			}
		}

        public Context Context { get; set; }

        public List<T> Items
        {
            get { return items; }
        }

	    public LayoutInflater Inflater { get; set; }
        public int ListItemResource { get; set; }

        public override T this[int position]
        {
            get
            {
                if (Items.Count <= position)
                    return null;
                return Items[position];
            }
        }

        public override Java.Lang.Object GetItem(int position)
	    {
            if (Items.Count <= position)
                return null;
            return Items[position].ToJavaObject();
		}
	    public override View GetView (int position, View convertView, ViewGroup parent)
		{
			// For an out-of-range position, convertView is returned unchanged, and it may be null.
			return this[position] == null ? convertView : SetValuesToListRecord (position, convertView, parent);
		}

        protected abstract View SetValuesToListRecord(int position, View convertView, ViewGroup parent);

        #endregion
	}
}
