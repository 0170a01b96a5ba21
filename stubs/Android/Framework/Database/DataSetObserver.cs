// Stand-in for Android.Database.DataSetObserver: adapters call it when their data changes.
namespace Android.Database
{
    public abstract class DataSetObserver : Java.Lang.Object
    {
        public virtual void OnChanged()
        {
        }
    }
}
