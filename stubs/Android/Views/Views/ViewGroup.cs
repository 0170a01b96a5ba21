// Stand-in for Android.Views.ViewGroup of Mono.Android: children, layout params and a simple stacking layout
// (vertical by default; LinearLayout horizontal and FrameLayout overlay their children).
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Util;

namespace Android.Views
{
    public abstract class ViewGroup : View, IViewParent
    {
        private readonly List<View> children = new List<View>();

        protected ViewGroup(Context context) : base(context)
        {
        }

        protected ViewGroup(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public virtual int ChildCount { get { return this.children.Count; } }

        public override bool Selected
        {
            get
            {
                return base.Selected;
            }

            set
            {
                base.Selected = value;
                foreach (var child in this.children)
                {
                    child.Selected = value;
                }
            }
        }

        public virtual View GetChildAt(int index)
        {
            return index >= 0 && index < this.children.Count ? this.children[index] : null;
        }

        public int IndexOfChild(View child)
        {
            return this.children.IndexOf(child);
        }

        public virtual void AddView(View child)
        {
            this.AddView(child, -1, child.LayoutParameters);
        }

        public virtual void AddView(View child, int index, LayoutParams @params)
        {
            // Android throws Java.Lang.IllegalStateException for a child that already has a
            // parent, while this stub throws InvalidOperationException.
            if (child.Parent != null)
            {
                throw new InvalidOperationException("This view sits in a group already; take it out of that group before adding it here.");
            }

            if (@params == null)
            {
                @params = this.GenerateDefaultLayoutParams();
            }

            // Android's AddView calls RequestLayout before adding the child. Nothing here does, so
            // adding a child does not by itself ask for a new measure.
            child.Parent = this;
            // An index above the child count puts the child last here, where Android throws
            // IndexOutOfBoundsException. A negative index means the end in both.
            this.children.Insert(index < 0 || index > this.children.Count ? this.children.Count : index, child);
            // Android first checks the params with CheckLayoutParams and converts params of the
            // wrong type through GenerateLayoutParams. This stub stores whatever it is given.
            child.LayoutParameters = @params;
        }

        public virtual void RemoveView(View view)
        {
            if (this.children.Remove(view))
            {
                view.ClearFocus();
                view.Parent = null;
                this.RequestLayout();
            }
        }

        public virtual void RemoveAllViews()
        {
            foreach (var child in this.children.ToArray())
            {
                this.RemoveView(child);
            }
        }

        /// <summary>Takes all children away without the usual notifications (a list about to bind its rows again).</summary>
        internal void DetachRows()
        {
            foreach (var child in this.children)
            {
                child.Parent = null;
            }

            this.children.Clear();
        }

        internal void AttachRow(View row)
        {
            row.Parent = this;
            this.children.Add(row);
            if (row.LayoutParameters == null)
            {
                row.SetLayoutParamsQuietly(this.GenerateDefaultLayoutParams());
            }
        }

        /// <summary>The device takes no touch input, so there is no touch for a parent to take over.</summary>
        public void RequestDisallowInterceptTouchEvent(bool disallowIntercept)
        {
        }

        protected virtual LayoutParams GenerateDefaultLayoutParams()
        {
            return new LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);
        }

        /// <summary>Layout params a child element of this group gets from its layout_* attributes.</summary>
        internal virtual LayoutParams GenerateLayoutParams(XmlAttributes a)
        {
            return new MarginLayoutParams(a.Size("layout_width"), a.Size("layout_height"));
        }

        internal override View FindViewTraversal(int id)
        {
            if (this.Id == id)
            {
                return this;
            }

            for (var i = 0; i < this.ChildCount; i++)
            {
                var found = this.GetChildAt(i)?.FindViewTraversal(id);
                if (found != null)
                {
                    return found;
                }
            }

            return null;
        }

        internal override void CollectObservers(List<ViewTreeObserver> list)
        {
            base.CollectObservers(list);
            foreach (var child in this.children.ToArray())
            {
                child.CollectObservers(list);
            }
        }

        /// <summary>True when children sit side by side (a horizontal LinearLayout).</summary>
        internal virtual bool StacksHorizontally { get { return false; } }

        /// <summary>True when children are measured without a width limit (HorizontalScrollView).</summary>
        internal virtual bool ScrollsHorizontally { get { return false; } }

        /// <summary>True when children lie on top of each other (FrameLayout).</summary>
        internal virtual bool Overlays { get { return false; } }

        /// <summary>True when children are measured without a height limit (lists).</summary>
        internal virtual bool ScrollsVertically { get { return false; } }

        /// <summary>
        /// Children are measured in order (horizontal rows share the width left; weighted children of a LinearLayout share
        /// what the others left), then this group wraps them unless its own size is fixed.
        /// </summary>
        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            // Android's ViewGroup does not override OnMeasure: it sizes itself from its minimum
            // size and leaves its children unmeasured. The stacking below stands in for what
            // LinearLayout, FrameLayout and the other subclasses each do for themselves.
            var horizontal = this.StacksHorizontally;
            var availW = this.ScrollsHorizontally || MeasureSpec.GetMode(widthMeasureSpec) == MeasureSpecMode.Unspecified
                ? -1
                : MeasureSpec.GetSize(widthMeasureSpec);
            var availH = this.ScrollsVertically || MeasureSpec.GetMode(heightMeasureSpec) != MeasureSpecMode.Exactly
                ? -1
                : MeasureSpec.GetSize(heightMeasureSpec);
            var kids = this.children.FindAll(c => c.Visibility != ViewStates.Gone);
            var totalWeight = 0f;
            int usedW = 0, usedH = 0, maxW = 0, maxH = 0;
            foreach (var child in kids)
            {
                var lp = LayoutOf(child);
                if (lp.HasWeight && (horizontal ? availW >= 0 : availH >= 0))
                {
                    totalWeight += ((Android.Widget.LinearLayout.LayoutParams)lp).Weight;
                    continue;
                }

                var roomW = availW < 0 ? -1 : Math.Max(0, availW - (horizontal ? usedW : 0));
                var roomH = availH < 0 ? -1 : Math.Max(0, availH - (horizontal || this.Overlays ? 0 : usedH));
                child.Measure(SpecFor(lp.Width, roomW, Margins(lp, true)), SpecFor(lp.Height, roomH, Margins(lp, false)));
                Add(child, lp, ref usedW, ref usedH, ref maxW, ref maxH);
            }

            if (totalWeight > 0)
            {
                var left = Math.Max(0, horizontal ? availW - usedW : availH - usedH);
                foreach (var child in kids)
                {
                    var lp = LayoutOf(child);
                    if (!lp.HasWeight)
                    {
                        continue;
                    }

                    var share = (int)(left * ((Android.Widget.LinearLayout.LayoutParams)lp).Weight / totalWeight);
                    var exact = MeasureSpec.MakeMeasureSpec(Math.Max(0, share - Margins(lp, horizontal)), MeasureSpecMode.Exactly);
                    child.Measure(
                        horizontal ? exact : SpecFor(lp.Width, availW, Margins(lp, true)),
                        horizontal ? SpecFor(lp.Height, availH, Margins(lp, false)) : exact);
                    Add(child, lp, ref usedW, ref usedH, ref maxW, ref maxH);
                }
            }

            var contentW = horizontal ? usedW : maxW;
            var contentH = horizontal || this.Overlays ? maxH : usedH;
            var w = Resolve(contentW, widthMeasureSpec);
            var h = Resolve(Math.Max(this.MinimumHeight, contentH), heightMeasureSpec);
            if (this.Overlays && !this.ScrollsVertically)
            {
                // Children of a frame that match its height get the frame's final height.
                foreach (var child in kids)
                {
                    var lp = LayoutOf(child);
                    var height = h - Margins(lp, false);
                    if (lp.Height == LayoutParams.MatchParent && child.MeasuredHeight != height)
                    {
                        child.Measure(SpecFor(lp.Width, availW, Margins(lp, true)), MeasureSpec.MakeMeasureSpec(Math.Max(0, height), MeasureSpecMode.Exactly));
                    }
                }
            }

            this.SetMeasuredDimension(w, h);
        }

        private LayoutParams LayoutOf(View child)
        {
            return child.LayoutParameters ?? this.GenerateDefaultLayoutParams();
        }

        private static int Margins(LayoutParams lp, bool horizontal)
        {
            var m = lp as MarginLayoutParams;
            return m == null ? 0 : horizontal ? m.LeftMargin : m.TopMargin;
        }

        private static void Add(View child, LayoutParams lp, ref int usedW, ref int usedH, ref int maxW, ref int maxH)
        {
            usedW += child.MeasuredWidth + Margins(lp, true);
            usedH += child.MeasuredHeight + Margins(lp, false);
            maxW = Math.Max(maxW, child.MeasuredWidth + Margins(lp, true));
            maxH = Math.Max(maxH, child.MeasuredHeight + Margins(lp, false));
        }

        /// <summary>Measure spec of a child dimension: a fixed size, all the room (match_parent), or at most the room (wrap_content).</summary>
        private static int SpecFor(int size, int room, int margins)
        {
            if (size >= 0)
            {
                return MeasureSpec.MakeMeasureSpec(size, MeasureSpecMode.Exactly);
            }

            if (room < 0)
            {
                return MeasureSpec.MakeMeasureSpec(0, MeasureSpecMode.Unspecified);
            }

            var space = Math.Max(0, room - margins);
            return MeasureSpec.MakeMeasureSpec(space, size == LayoutParams.MatchParent ? MeasureSpecMode.Exactly : MeasureSpecMode.AtMost);
        }

        /// <summary>
        /// In Android, ViewGroup.OnLayout is abstract and each subclass places its own children.
        /// Here every group places them one after another, or all at the top left when Overlays is
        /// set.
        /// </summary>
        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            int x = 0, y = 0;
            foreach (var child in this.children)
            {
                if (child.Visibility == ViewStates.Gone)
                {
                    continue;
                }

                var m = child.LayoutParameters as MarginLayoutParams;
                int w = child.MeasuredWidth, h = child.MeasuredHeight;
                var left = x + (m?.LeftMargin ?? 0);
                var top = y + (m?.TopMargin ?? 0);
                child.Layout(left, top, left + w, top + h);
                if (this.StacksHorizontally)
                {
                    x = left + w;
                }
                else if (!this.Overlays)
                {
                    y = top + h;
                }
            }
        }

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public const int FillParent = -1;
            public const int WrapContent = -2;

            public LayoutParams(int width, int height)
            {
                this.Width = width;
                this.Height = height;
            }

            public int Width { get; set; }

            public int Height { get; set; }

            internal virtual bool HasWeight { get { return false; } }
        }

        /// <summary>
        /// Android's MarginLayoutParams also has right, bottom, start and end margins and
        /// SetMargins. This stub keeps only the left and top margins, so no space is ever added
        /// after a child.
        /// </summary>
        public class MarginLayoutParams : LayoutParams
        {
            public MarginLayoutParams(int width, int height) : base(width, height)
            {
            }

            public int LeftMargin { get; set; }

            public int TopMargin { get; set; }
        }
    }
}
