// Stand-in for the layout widgets of Android.Widget (LinearLayout, RelativeLayout, FrameLayout, ScrollView,
// HorizontalScrollView) of Mono.Android, with their LayoutParams.
using System;
using Android.Content;
using Android.Util;
using Android.Views;

namespace Android.Views
{
    [Flags]
    public enum GravityFlags
    {
        NoGravity = 0,
        CenterHorizontal = 1,
        Left = 3,
        Right = 5,
        CenterVertical = 16,
        Center = 17,
        Top = 48,
        Bottom = 80,
    }
}

namespace Android.Widget
{
    public enum Orientation
    {
        Horizontal = 0,
        Vertical = 1,
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context)
        {
        }

        public LinearLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public Orientation Orientation { get; set; }

        public GravityFlags Gravity { get; set; }

        public float WeightSum { get; set; }

        internal override bool StacksHorizontally { get { return this.Orientation == Orientation.Horizontal; } }

        internal override void ApplyAttributes(XmlAttributes a)
        {
            base.ApplyAttributes(a);
            this.Orientation = a.Get("orientation") == "vertical" ? Orientation.Vertical : Orientation.Horizontal;
            this.Gravity = a.Gravity("gravity");
        }

        internal override ViewGroup.LayoutParams GenerateLayoutParams(XmlAttributes a)
        {
            var lp = new LayoutParams(a.Size("layout_width"), a.Size("layout_height"), a.Float("layout_weight", 0f)) { Gravity = a.Gravity("layout_gravity") };
            lp.ReadMargins(a);
            return lp;
        }

        protected override ViewGroup.LayoutParams GenerateDefaultLayoutParams()
        {
            return this.Orientation == Orientation.Horizontal
                ? new LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent)
                : new LayoutParams(LayoutParams.MatchParent, LayoutParams.WrapContent);
        }

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height)
            {
            }

            public LayoutParams(int width, int height, float weight) : base(width, height)
            {
                this.Weight = weight;
            }

            public LayoutParams(ViewGroup.LayoutParams source) : base(source)
            {
            }

            public float Weight { get; set; }

            public GravityFlags Gravity { get; set; }

            internal override bool HasWeight { get { return this.Weight > 0; } }
        }
    }

    public enum LayoutRules
    {
        LeftOf = 0,
        RightOf = 1,
        Above = 2,
        Below = 3,
        AlignBaseline = 4,
        AlignLeft = 5,
        AlignTop = 6,
        AlignRight = 7,
        AlignBottom = 8,
        AlignParentLeft = 9,
        AlignParentTop = 10,
        AlignParentRight = 11,
        AlignParentBottom = 12,
        CenterInParent = 13,
        CenterHorizontal = 14,
        CenterVertical = 15,
    }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context) : base(context)
        {
        }

        public RelativeLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        internal override ViewGroup.LayoutParams GenerateLayoutParams(XmlAttributes a)
        {
            var lp = new LayoutParams(a.Size("layout_width"), a.Size("layout_height"));
            lp.ReadMargins(a);
            return lp;
        }

        public new class LayoutParams : MarginLayoutParams
        {
            private readonly int[] rules = new int[16];

            public LayoutParams(int width, int height) : base(width, height)
            {
            }

            public LayoutParams(ViewGroup.LayoutParams source) : base(source)
            {
            }

            public void AddRule(LayoutRules verb)
            {
                this.rules[(int)verb] = -1;
            }

            public void AddRule(LayoutRules verb, int anchor)
            {
                this.rules[(int)verb] = anchor;
            }

            public void RemoveRule(LayoutRules verb)
            {
                this.rules[(int)verb] = 0;
            }

            public int[] GetRules()
            {
                return this.rules;
            }
        }
    }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context)
        {
        }

        public FrameLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        internal override bool Overlays { get { return true; } }

        internal override ViewGroup.LayoutParams GenerateLayoutParams(XmlAttributes a)
        {
            var lp = new LayoutParams(a.Size("layout_width"), a.Size("layout_height"), a.Gravity("layout_gravity"));
            lp.ReadMargins(a);
            return lp;
        }

        protected override ViewGroup.LayoutParams GenerateDefaultLayoutParams()
        {
            return new LayoutParams(LayoutParams.MatchParent, LayoutParams.MatchParent);
        }

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height)
            {
            }

            public LayoutParams(int width, int height, GravityFlags gravity) : base(width, height)
            {
                this.Gravity = gravity;
            }

            public LayoutParams(ViewGroup.LayoutParams source) : base(source)
            {
            }

            public GravityFlags Gravity { get; set; }
        }
    }

    public class ScrollView : FrameLayout
    {
        public ScrollView(Context context) : base(context)
        {
        }

        public ScrollView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public void SmoothScrollTo(int x, int y)
        {
            this.ScrollTo(x, y);
        }

        public void SmoothScrollBy(int dx, int dy)
        {
            this.ScrollBy(dx, dy);
        }

        public bool FullScroll(FocusSearchDirection direction)
        {
            this.ScrollTo(0, direction == FocusSearchDirection.Up ? 0 : Math.Max(0, (this.GetChildAt(0)?.Height ?? 0) - this.Height));
            return true;
        }
    }

    public class HorizontalScrollView : FrameLayout
    {
        public HorizontalScrollView(Context context) : base(context)
        {
        }

        public HorizontalScrollView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        internal override bool ScrollsHorizontally { get { return true; } }

        /// <summary>Scrolls at once (no frames to animate), kept within the content's width.</summary>
        public void SmoothScrollTo(int x, int y)
        {
            var content = this.GetChildAt(0);
            var max = Math.Max(0, (content?.Width ?? 0) - this.Width);
            this.ScrollTo(Math.Max(0, Math.Min(x, max)), y);
        }

        public void SmoothScrollBy(int dx, int dy)
        {
            this.SmoothScrollTo(this.ScrollX + dx, this.ScrollY + dy);
        }

        internal override void AppendDump(System.Text.StringBuilder sb)
        {
            if (this.ScrollX != 0)
            {
                sb.Append(" scrollX=").Append(this.ScrollX);
            }
        }
    }
}

namespace Android.Views
{
    public enum FocusSearchDirection
    {
        Up = 33,
        Down = 130,
        Left = 17,
        Right = 66,
    }
}
