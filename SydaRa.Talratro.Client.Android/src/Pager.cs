/*
 * Turns a horizontal scroll view into a paged view. Pages are appended to one horizontal
 * LinearLayout. When a swipe is released, the view snaps to the nearest page, or moves one page
 * once the drag passes a tenth of the width. During a touch the parent may not intercept until
 * YScrollDetector sees a mostly vertical scroll and hands the gesture back. Listeners hear about
 * every scroll step and every page added or removed. UpdateSize must run once the pager has a
 * width, because GoToPage and getCurrentPage assume that each page is exactly one pager wide.
 */
namespace SydaRa.Talratro.Client.Android
{
	using System;
	using System.Collections.Generic;
	using global::Android.Content;
	using global::Android.Util;
	using global::Android.Views;
	using global::Android.Views.Animations;
	using global::Android.Widget;

    public class Pager : HorizontalScrollView
    {
        protected LinearLayout contents;
        private List<OnPageChangeListener> listeners;
        private GestureDetector gestureDetector;
        /// <summary>
        /// Set once a gesture shows horizontal movement; until then a mostly vertical scroll may
        /// still release the parent.
        /// </summary>
        private bool isParentDisabled;
        /// <summary>
        /// -1 means no gesture is under way; otherwise these hold the ScrollX and page recorded
        /// when the gesture began.
        /// </summary>
        int startX = -1;
        int currentPage = -1;

        public Pager(Context ctx, IAttributeSet attrs) : base(ctx, attrs)
        {
            contents = new LinearLayout(ctx);
            contents.LayoutParameters = new FrameLayout.LayoutParams(LayoutParams.WrapContent, LayoutParams.MatchParent);
             gestureDetector = new GestureDetector(new YScrollDetector(this));

            this.AddView(contents);
            this.VerticalScrollBarEnabled = false;
            this.HorizontalScrollBarEnabled = false;
        }

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            MeasureSpec.GetSize(widthMeasureSpec);
            base.OnMeasure(widthMeasureSpec, heightMeasureSpec);
        }

        protected override float LeftFadingEdgeStrength
        {
            get
            {
                return 0;
            }
        }
        protected override float RightFadingEdgeStrength
        {
            get
            {
                return 0;
            }
        }

        public void addPage(View child)
        {
            // A tap on any page raises the pager's own Click event.
            child.Click += (sender, args) => this.PerformClick();
            contents.AddView(child);
            contents.RequestLayout();
            firePageCountChanged();
        }

        public void UpdateSize()
        {
            for (int i = 0; i < contents.ChildCount; i++)
            {
                View item = contents.GetChildAt(i);
                // Each page gets the pager's current width, so page n starts at n * Width; before
                // layout Width is 0.
                item.LayoutParameters = new LinearLayout.LayoutParams(Width, LinearLayout.LayoutParams.WrapContent);
            }

            contents.RequestLayout();
        }

        public override bool OnTouchEvent(MotionEvent @event)
        {
            bool isHandled = base.OnTouchEvent(@event);
          
             if (@event.Action == MotionEventActions.Down || @event.Action == MotionEventActions.Move)
             {
                 // Only the first Down or Move of a gesture records the start, since startX is
                 // reset to -1 when the gesture ends.
                 if (startX == -1)
                 {
                     isParentDisabled = false;
                     Parent.RequestDisallowInterceptTouchEvent(true);
                     startX = ScrollX;
                     currentPage = getCurrentPage();
                 }
             }

            gestureDetector.OnTouchEvent(@event);

            if (@event.Action == MotionEventActions.Up || @event.Action == MotionEventActions.Cancel)
            {
                int width = Width;
                // The snap threshold is a tenth of the width. With Width 1080 it is 108, so a drag
                // of -150 goes back one page, while a drag of 100 returns to the start page.
                int diff = width / 10;

                int xDiff = ScrollX - startX;

                if (Math.Abs(xDiff) >= diff)
                {
                    currentPage = xDiff < 0 ? currentPage - 1 : currentPage + 1;
                }
                GoToPage(currentPage);
                Parent.RequestDisallowInterceptTouchEvent(false);
                startX = -1;
                currentPage = -1;
            }
            return isHandled;
        }

        public virtual void GoToPage(int page)
        {
           SmoothScrollTo(page*Width, 0);

        }

        /// <summary>
        /// Fires on every scroll step, including the steps of a smooth scroll, not only when the
        /// page changes.
        /// </summary>
        protected override void OnScrollChanged(int l, int t, int oldl, int oldt)
        {
            if (listeners != null)
            {
                foreach (OnPageChangeListener onPageChangeListener in listeners)
                {
                    onPageChangeListener.onPageChange(this);
                }
            }
        }

        public bool hasPage(View v)
        {
            return contents.IndexOfChild(v) != -1;
        }


        public void removePage(View v)
        {
            contents.RemoveView(v);
            firePageCountChanged();

        }

        public int getCurrentPage()
        {
            int width = Width;

            if (width > 0)
            {
                // Rounds to the nearest page: with Width 1000, ScrollX 1499 gives (1499 + 500) /
                // 1000 = 1 and 1500 gives 2. A zero width before layout gives page 0.
                return (ScrollX + width / 2) / width;
            }
            return 0;
        }

        public int getPageCount()
        {
            return contents.ChildCount;
        }

        public virtual void removeAllPages()
        {
            contents.RemoveAllViews();
            firePageCountChanged();
        }

        private void firePageCountChanged()
        {
            if (listeners != null)
            {
                foreach (OnPageChangeListener onPageChangeListener in listeners)
                {
                    onPageChangeListener.onPageCountChange(this);
                }
            }
        }

        public void addOnPageChangeListener(OnPageChangeListener onPageChangeListener)
        {
            // The list is created on the first add; the same listener may be added more than once
            // and is then called once per entry.
            if(listeners == null)
            {
                listeners = new List<OnPageChangeListener>();
            }
            listeners.Add(onPageChangeListener);
        }

        public bool removeOnPageChangeListener(OnPageChangeListener l)
        {
            // Returns false when nothing was ever added; otherwise removes a single matching
            // entry.
            return listeners != null && listeners.Remove(l);
        }


        /// <summary>
        /// Decides, per gesture, whether a scroll is vertical enough to give the touch back to the
        /// parent.
        /// </summary>
        private class YScrollDetector : GestureDetector.SimpleOnGestureListener
        {
            private Pager parent;

            public YScrollDetector(Pager parent)
            {
                this.parent = parent;
            }

            public override bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY)
            {
                try
                {
                    if (!parent.isParentDisabled)
                    {

                        // Only while no horizontal scroll has been seen does a mostly vertical
                        // step let the parent intercept again.
                        if (Math.Abs(distanceY) > Math.Abs(distanceX))
                        {
                            parent.Parent.RequestDisallowInterceptTouchEvent(false);
                            return false;
                        }
                    }
                    // Any scroll that is not handed back locks the parent out for the rest of the
                    // gesture, because OnTouchEvent clears this flag only when a new gesture
                    // starts.
                    parent.isParentDisabled = true;
                }
                catch (Exception)
                {
                    //ignore
                }
               

                return true;

            }
        }
    }
}
