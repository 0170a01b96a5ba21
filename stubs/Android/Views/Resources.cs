// Stand-in for Android.Content.Res.Resources of Mono.Android: strings, drawables and display metrics of the device.
using System;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
        private static readonly DisplayMetrics Metrics = new DisplayMetrics();

        private readonly Context context;

        public Resources(Context context)
        {
            this.context = context;
        }

        public static Resources System { get; } = new Resources(null);

        public DisplayMetrics DisplayMetrics
        {
            get { return Metrics; }
        }

        public Configuration Configuration { get; } = new Configuration();

        public string GetString(int id)
        {
            return ResourceTable.GetString(id);
        }

        public string GetString(int id, params object[] formatArgs)
        {
            return string.Format(ResourceTable.GetString(id), formatArgs);
        }

        public Java.Lang.ICharSequence GetText(int id)
        {
            return new Java.Lang.String(ResourceTable.GetString(id));
        }

        public Drawable GetDrawable(int id)
        {
            var name = ResourceTable.NameOf("Drawable", id);
            if (name == null)
            {
                throw new NotFoundException("Drawable resource ID #0x" + id.ToString("x"));
            }

            return Drawable.FromResource(name);
        }

        public class NotFoundException : Java.Lang.RuntimeException
        {
            public NotFoundException(string message) : base(message)
            {
            }
        }
    }

    public class Configuration : Java.Lang.Object
    {
        public Orientation Orientation { get; set; } = Orientation.Portrait;
    }

    public enum Orientation
    {
        Undefined = 0,
        Portrait = 1,
        Landscape = 2,
    }
}

namespace Android.Util
{
    public interface IAttributeSet
    {
        int AttributeCount { get; }

        string GetAttributeName(int index);

        string GetAttributeValue(int index);

        string GetAttributeValue(string namespaceUri, string name);

        int GetAttributeResourceValue(string namespaceUri, string name, int defaultValue);

        bool GetAttributeBooleanValue(string namespaceUri, string name, bool defaultValue);

        int GetAttributeIntValue(string namespaceUri, string name, int defaultValue);
    }

    /// <summary>The phone's screen: 720 x 1280 pixels at density 2 (xhdpi).</summary>
    public class DisplayMetrics : Java.Lang.Object
    {
        public int WidthPixels { get; set; } = 720;

        public int HeightPixels { get; set; } = 1280;

        public float Density { get; set; } = 2f;

        public DisplayMetricsDensity DensityDpi { get; set; } = DisplayMetricsDensity.Xhigh;

        public float ScaledDensity { get; set; } = 2f;

        public float Xdpi { get; set; } = 320f;

        public float Ydpi { get; set; } = 320f;

        public void SetTo(DisplayMetrics o)
        {
            this.WidthPixels = o.WidthPixels;
            this.HeightPixels = o.HeightPixels;
            this.Density = o.Density;
            this.DensityDpi = o.DensityDpi;
            this.ScaledDensity = o.ScaledDensity;
            this.Xdpi = o.Xdpi;
            this.Ydpi = o.Ydpi;
        }
    }

    public enum DisplayMetricsDensity
    {
        Low = 120,
        Medium = 160,
        High = 240,
        Xhigh = 320,
        Xxhigh = 480,
    }

    public enum ComplexUnitType
    {
        Px = 0,
        Dip = 1,
        Sp = 2,
        Pt = 3,
        In = 4,
        Mm = 5,
    }

    public class TypedValue : Java.Lang.Object
    {
        public static float ApplyDimension(ComplexUnitType unit, float value, DisplayMetrics metrics)
        {
            switch (unit)
            {
                case ComplexUnitType.Dip:
                    return value * metrics.Density;
                case ComplexUnitType.Sp:
                    return value * metrics.ScaledDensity;
                case ComplexUnitType.Pt:
                    return value * metrics.Xdpi / 72f;
                case ComplexUnitType.In:
                    return value * metrics.Xdpi;
                case ComplexUnitType.Mm:
                    return value * metrics.Xdpi / 25.4f;
                default:
                    return value;
            }
        }

        /// <summary>Pixels of a layout dimension such as "12dp", "14sp" or "3px" (0 when it is not a dimension).</summary>
        internal static int ParseDimension(string value, DisplayMetrics metrics)
        {
            var m = global::System.Text.RegularExpressions.Regex.Match(value ?? string.Empty, "^(-?[0-9.]+)\\s*(dp|dip|sp|px|pt|in|mm)?$");
            if (!m.Success)
            {
                return 0;
            }

            var number = float.Parse(m.Groups[1].Value, global::System.Globalization.CultureInfo.InvariantCulture);
            var unit = m.Groups[2].Value;
            var type = unit == "dp" || unit == "dip" ? ComplexUnitType.Dip : unit == "sp" ? ComplexUnitType.Sp
                : unit == "pt" ? ComplexUnitType.Pt : unit == "in" ? ComplexUnitType.In : unit == "mm" ? ComplexUnitType.Mm : ComplexUnitType.Px;
            return (int)Math.Round(ApplyDimension(type, number, metrics));
        }
    }
}
