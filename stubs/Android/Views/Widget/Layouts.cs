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

        internal override bool StacksHorizontally { get { return this.Orientation == Orientation.Horizontal; } }

        internal override void ApplyAttributes(XmlAttributes a)
        {
            base.ApplyAttributes(a);
            this.Orientation = a.Get("orientation") == "vertical" ? Orientation.Vertical : Orientation.Horizontal;
        }

        internal override ViewGroup.LayoutParams GenerateLayoutParams(XmlAttributes a)
        {
            var lp = new LayoutParams(a.Size("layout_width"), a.Size("layout_height"), a.Float("layout_weight", 0f)) { Gravity = a.Gravity("layout_gravity") };
            lp.ReadMargins(a);
            return lp;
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

            public float Weight { get; set; }

            public GravityFlags Gravity { get; set; }

            internal override bool HasWeight { get { return this.Weight > 0; } }
        }
    }

    public enum LayoutRules
    {
        AlignParentLeft = 9,
        AlignParentTop = 10,
        AlignParentRight = 11,
        AlignParentBottom = 12,
        CenterInParent = 13,
        CenterHorizontal = 14,
        CenterVertical = 15,
    }

    /// <summary>Children lie on top of each other, placed by their alignParent / center rules (other rules are not followed).</summary>
    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context) : base(context)
        {
        }

        public RelativeLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        internal override bool Overlays { get { return true; } }

        internal override ViewGroup.LayoutParams GenerateLayoutParams(XmlAttributes a)
        {
            var lp = new LayoutParams(a.Size("layout_width"), a.Size("layout_height"));
            lp.ReadMargins(a);
            foreach (LayoutRules rule in Enum.GetValues(typeof(LayoutRules)))
            {
                var name = rule.ToString();
                if (a.Get("layout_" + char.ToLowerInvariant(name[0]) + name.Substring(1)) == "true")
                {
                    lp.AddRule(rule);
                }
            }

            return lp;
        }

        internal override GravityFlags GravityOf(View child)
        {
            var rules = (child.LayoutParameters as LayoutParams)?.GetRules() ?? new int[16];
            var g = rules[(int)LayoutRules.AlignParentRight] != 0 ? GravityFlags.Right
                : rules[(int)LayoutRules.CenterInParent] != 0 || rules[(int)LayoutRules.CenterHorizontal] != 0 ? GravityFlags.CenterHorizontal : 0;
            return g | (rules[(int)LayoutRules.AlignParentBottom] != 0 ? GravityFlags.Bottom
                : rules[(int)LayoutRules.CenterInParent] != 0 || rules[(int)LayoutRules.CenterVertical] != 0 ? GravityFlags.CenterVertical : 0);
        }

        public new class LayoutParams : MarginLayoutParams
        {
            private readonly int[] rules = new int[16];

            public LayoutParams(int width, int height) : base(width, height)
            {
            }

            public void AddRule(LayoutRules verb)
            {
                this.rules[(int)verb] = -1;
            }

            public int[] GetRules()
            {
                return this.rules;
            }
        }
    }

    /// <summary>Children lie on top of each other at the top left, or where their layout_gravity puts them.</summary>
    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context)
        {
        }

        public FrameLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        internal override bool Overlays { get { return true; } }

        internal override GravityFlags GravityOf(View child)
        {
            return (child.LayoutParameters as LayoutParams)?.Gravity ?? GravityFlags.NoGravity;
        }

        internal override ViewGroup.LayoutParams GenerateLayoutParams(XmlAttributes a)
        {
            var lp = new LayoutParams(a.Size("layout_width"), a.Size("layout_height")) { Gravity = a.Gravity("layout_gravity") };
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

        internal override bool ScrollsVertically { get { return true; } }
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
            var max = Math.Max(0, (this.GetChildAt(0)?.Width ?? 0) - this.Width);
            this.ScrollTo(Math.Max(0, Math.Min(x, max)), y);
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
