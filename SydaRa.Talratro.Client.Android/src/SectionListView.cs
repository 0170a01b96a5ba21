using Android.Content;
using Android.Util;
using Android.Widget;

namespace SydaRa.Talratro.Client.Android
{
    /// <summary>
    /// List view of the sectioned lists (services and favorites); the headers come from its
    /// SectionListAdapter.
    /// </summary>
    public class SectionListView : ListView
    {
        public SectionListView(Context context)
            : base(context)
        {
        }

        public SectionListView(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }
    }
}
