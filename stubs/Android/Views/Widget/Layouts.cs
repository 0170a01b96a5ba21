// Stand-in for the layout widgets of Android.Widget (LinearLayout, RelativeLayout, FrameLayout,
// HorizontalScrollView) of Mono.Android, with their LayoutParams.
using System;
using Android.Content;
using Android.Util;
using Android.Views;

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
            return new LayoutParams(a.Size("layout_width"), a.Size("layout_height"), a.Float("layout_weight", 0f));
        }

        /// <summary>
        /// Android's LinearLayout.LayoutParams also carries Gravity, which this stub lacks.
        /// </summary>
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

            internal override bool HasWeight { get { return this.Weight > 0; } }
        }
    }

    /// <summary>Children lie on top of each other at the top left (no rule is followed).</summary>
    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        internal override bool Overlays { get { return true; } }

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height)
            {
            }
        }
    }

    /// <summary>Children lie on top of each other at the top left (layout_gravity is not followed).</summary>
    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        internal override bool Overlays { get { return true; } }

        protected override ViewGroup.LayoutParams GenerateDefaultLayoutParams()
        {
            return new LayoutParams(LayoutParams.MatchParent, LayoutParams.MatchParent);
        }

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height)
            {
            }
        }
    }

    public class HorizontalScrollView : FrameLayout
    {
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
