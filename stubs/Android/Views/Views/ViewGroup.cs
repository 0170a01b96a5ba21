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

        protected ViewGroup(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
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

        public bool DisallowIntercept { get; private set; }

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

        public void AddView(View child, int index)
        {
            this.AddView(child, index, child.LayoutParameters);
        }

        public void AddView(View child, LayoutParams @params)
        {
            this.AddView(child, -1, @params);
        }

        public void AddView(View child, int width, int height)
        {
            this.AddView(child, -1, new LayoutParams(width, height));
        }

        public virtual void AddView(View child, int index, LayoutParams @params)
        {
            if (child.Parent != null)
            {
                throw new InvalidOperationException("The specified child already has a parent. You must call RemoveView() on the child's parent first.");
            }

            if (@params == null)
            {
                @params = this.GenerateDefaultLayoutParams();
            }

            child.Parent = this;
            this.children.Insert(index < 0 || index > this.children.Count ? this.children.Count : index, child);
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

        public void RemoveViewAt(int index)
        {
            this.RemoveView(this.children[index]);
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

        public void RequestDisallowInterceptTouchEvent(bool disallowIntercept)
        {
            this.DisallowIntercept = disallowIntercept;
            (this.Parent as ViewGroup)?.RequestDisallowInterceptTouchEvent(disallowIntercept);
        }

        public virtual bool OnInterceptTouchEvent(MotionEvent ev)
        {
            return false;
        }

        protected virtual LayoutParams GenerateDefaultLayoutParams()
        {
            return new LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);
        }

        /// <summary>Layout params a child element of this group gets from its layout_* attributes.</summary>
        internal virtual LayoutParams GenerateLayoutParams(XmlAttributes a)
        {
            var lp = new MarginLayoutParams(a.Size("layout_width"), a.Size("layout_height"));
            lp.ReadMargins(a);
            return lp;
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

        internal override View FindViewWithTagTraversal(Java.Lang.Object tag)
        {
            var self = base.FindViewWithTagTraversal(tag);
            if (self != null)
            {
                return self;
            }

            foreach (var child in this.children)
            {
                var found = child.FindViewWithTagTraversal(tag);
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

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            var available = this.ScrollsHorizontally || MeasureSpec.GetMode(widthMeasureSpec) == MeasureSpecMode.Unspecified
                ? -1
                : MeasureSpec.GetSize(widthMeasureSpec) - this.PaddingLeft - this.PaddingRight;
            int sumW = 0, sumH = 0, maxW = 0, maxH = 0;
            foreach (var child in this.children)
            {
                if (child.Visibility == ViewStates.Gone)
                {
                    continue;
                }

                var lp = child.LayoutParameters ?? this.GenerateDefaultLayoutParams();
                var margins = lp as MarginLayoutParams;
                var mw = margins == null ? 0 : margins.LeftMargin + margins.RightMargin;
                var mh = margins == null ? 0 : margins.TopMargin + margins.BottomMargin;
                var room = available < 0 ? -1 : Math.Max(0, available - mw - (this.StacksHorizontally ? sumW : 0));
                int childW;
                if (lp.Width >= 0 && !(lp.Width == 0 && lp.HasWeight))
                {
                    childW = MeasureSpec.MakeMeasureSpec(lp.Width, MeasureSpecMode.Exactly);
                }
                else if (room < 0 || (this.StacksHorizontally && lp.Width == LayoutParams.WrapContent))
                {
                    childW = room < 0 ? MeasureSpec.MakeMeasureSpec(0, MeasureSpecMode.Unspecified) : MeasureSpec.MakeMeasureSpec(room, MeasureSpecMode.AtMost);
                }
                else
                {
                    childW = MeasureSpec.MakeMeasureSpec(room, lp.Width == LayoutParams.WrapContent ? MeasureSpecMode.AtMost : MeasureSpecMode.Exactly);
                }

                var childH = lp.Height >= 0 && !(lp.Height == 0 && lp.HasWeight)
                    ? MeasureSpec.MakeMeasureSpec(lp.Height, MeasureSpecMode.Exactly)
                    : MeasureSpec.MakeMeasureSpec(0, MeasureSpecMode.Unspecified);
                child.Measure(childW, childH);
                sumW += child.MeasuredWidth + mw;
                sumH += child.MeasuredHeight + mh;
                maxW = Math.Max(maxW, child.MeasuredWidth + mw);
                maxH = Math.Max(maxH, child.MeasuredHeight + mh);
            }

            var contentW = this.StacksHorizontally ? sumW : maxW;
            var contentH = this.StacksHorizontally || this.Overlays ? maxH : sumH;
            var w = Resolve(Math.Max(this.MinimumWidth, contentW + this.PaddingLeft + this.PaddingRight), widthMeasureSpec);
            var h = Resolve(Math.Max(this.MinimumHeight, contentH + this.PaddingTop + this.PaddingBottom), heightMeasureSpec);
            this.SetMeasuredDimension(w, h);
        }

        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            int x = this.PaddingLeft, y = this.PaddingTop;
            foreach (var child in this.children)
            {
                if (child.Visibility == ViewStates.Gone)
                {
                    continue;
                }

                var margins = child.LayoutParameters as MarginLayoutParams;
                var left = x + (margins?.LeftMargin ?? 0);
                var top = y + (margins?.TopMargin ?? 0);
                child.Layout(left, top, left + child.MeasuredWidth, top + child.MeasuredHeight);
                if (this.StacksHorizontally)
                {
                    x = left + child.MeasuredWidth + (margins?.RightMargin ?? 0);
                }
                else if (!this.Overlays)
                {
                    y = top + child.MeasuredHeight + (margins?.BottomMargin ?? 0);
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

            public LayoutParams(LayoutParams source) : this(source.Width, source.Height)
            {
            }

            public int Width { get; set; }

            public int Height { get; set; }

            internal virtual bool HasWeight { get { return false; } }
        }

        public class MarginLayoutParams : LayoutParams
        {
            public MarginLayoutParams(int width, int height) : base(width, height)
            {
            }

            public MarginLayoutParams(LayoutParams source) : base(source)
            {
                if (source is MarginLayoutParams m)
                {
                    this.SetMargins(m.LeftMargin, m.TopMargin, m.RightMargin, m.BottomMargin);
                }
            }

            public int LeftMargin { get; set; }

            public int TopMargin { get; set; }

            public int RightMargin { get; set; }

            public int BottomMargin { get; set; }

            public void SetMargins(int left, int top, int right, int bottom)
            {
                this.LeftMargin = left;
                this.TopMargin = top;
                this.RightMargin = right;
                this.BottomMargin = bottom;
            }

            internal void ReadMargins(XmlAttributes a)
            {
                var all = a.Dimension("layout_margin", 0);
                this.SetMargins(
                    a.Dimension("layout_marginLeft", a.Dimension("layout_marginStart", all)),
                    a.Dimension("layout_marginTop", all),
                    a.Dimension("layout_marginRight", a.Dimension("layout_marginEnd", all)),
                    a.Dimension("layout_marginBottom", all));
            }
        }
    }
}
