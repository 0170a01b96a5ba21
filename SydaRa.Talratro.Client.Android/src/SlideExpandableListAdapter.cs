namespace SydaRa.Talratro.Client.Android
{
    using System.Collections.Generic;
    using global::Android.Views;
    using global::Android.Widget;

    /// <summary>
    /// Lets each row expand in place: a click on the row's toggle button (btnShowMore for flights,
    /// button for services) shows its container (flight_info_container or service_info_container)
    /// and hides the one opened before. Rows without them are left as they are.
    /// </summary>
    public class SlideExpandableListAdapter : WrapperListAdapterImpl
    {
        private readonly HashSet<View> enabledButtons = new HashSet<View>();
        private View lastOpen;

        public SlideExpandableListAdapter(IListAdapter wrapped)
            : base(wrapped)
        {
        }

        public override View GetView(int position, View view, ViewGroup viewGroup)
        {
            view = base.GetView(position, view, viewGroup);
            if (view != null)
            {
                EnableFor(view);
            }

            return view;
        }

        /// <summary>
        /// Forgets the row opened last; returns false when none was open. Callers clear the wrapped
        /// adapter's selection and notify, and that bind closes the row together with its chevron.
        /// </summary>
        public bool collapseLastOpen()
        {
            var wasOpen = lastOpen != null && lastOpen.Visibility == ViewStates.Visible;
            lastOpen = null;
            return wasOpen;
        }

        private void EnableFor(View parent)
        {
            var button = parent.FindViewById(Resource.Id.btnShowMore) ?? parent.FindViewById(Resource.Id.button);
            var target = parent.FindViewById(Resource.Id.flight_info_container) ?? parent.FindViewById(Resource.Id.service_info_container);
            // A row view keeps its button and container when it is reused, so the handler is
            // attached once per view.
            if (button != null && target != null && enabledButtons.Add(button))
            {
                button.Click += (sender, e) => Toggle(target);
            }

            // A row bound as the wrapped adapter's selection is the open one.
            if (target != null && target.Visibility == ViewStates.Visible)
            {
                lastOpen = target;
            }
        }

        private void Toggle(View target)
        {
            // The wrapped adapter binds the container's visibility from its selection, so the
            // current visibility tells whether this click opens or closes the row.
            if (target.Visibility == ViewStates.Visible)
            {
                target.Visibility = ViewStates.Gone;
                if (lastOpen == target)
                {
                    lastOpen = null;
                }
            }
            else
            {
                if (lastOpen != null && lastOpen != target)
                {
                    lastOpen.Visibility = ViewStates.Gone;
                }

                target.Visibility = ViewStates.Visible;
                lastOpen = target;
            }
        }
    }
}
