// Stand-in for Android.Content.Res.Resources and the Android.Util types of the views (DisplayMetrics, TypedValue,
// IAttributeSet) of Mono.Android: strings, drawables and the metrics of the device's screen.
using System;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
        /// <summary>
        /// All Resources objects share this one set of fixed metrics; on Android each Resources
        /// reports those of its own display and configuration.
        /// </summary>
        private static readonly DisplayMetrics Metrics = new DisplayMetrics();

        public Resources(Context context)
        {
        }

        public static Resources System { get; } = new Resources(null);

        public DisplayMetrics DisplayMetrics { get { return Metrics; } }

        public string GetString(int id)
        {
            return ResourceTable.GetString(id);
        }

        public Drawable GetDrawable(int id)
        {
            var name = ResourceTable.NameOf("Drawable", id);
            if (name == null)
            {
                throw new NotFoundException("No drawable resource has the id 0x" + id.ToString("x"));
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
}

namespace Android.Util
{
    public interface IAttributeSet
    {
    }

    /// <summary>The phone's screen: 720 x 1280 pixels at density 2 (xhdpi).</summary>
    public class DisplayMetrics : Java.Lang.Object
    {
        public int WidthPixels { get; set; } = 720;

        public int HeightPixels { get; set; } = 1280;

        public float Density { get; set; } = 2f;

        public float ScaledDensity { get; set; } = 2f;

        internal void SetTo(DisplayMetrics o)
        {
            this.WidthPixels = o.WidthPixels;
            this.HeightPixels = o.HeightPixels;
            this.Density = o.Density;
            this.ScaledDensity = o.ScaledDensity;
        }
    }

    public enum ComplexUnitType
    {
        Px = 0,
        Dip = 1,
        Sp = 2,
    }

    public class TypedValue : Java.Lang.Object
    {
        public static float ApplyDimension(ComplexUnitType unit, float value, DisplayMetrics metrics)
        {
            // Only dip and sp are scaled; any other unit comes back unchanged, while Android also
            // converts pt, in and mm and returns 0 for an unknown unit.
            return unit == ComplexUnitType.Dip ? value * metrics.Density : unit == ComplexUnitType.Sp ? value * metrics.ScaledDensity : value;
        }

        /// <summary>Pixels of a layout dimension such as "12dp", "14sp" or "3px" (0 when it is not one).</summary>
        internal static int ParseDimension(string value, DisplayMetrics metrics)
        {
            var m = global::System.Text.RegularExpressions.Regex.Match(value ?? string.Empty, "^(-?[0-9.]+)\\s*(dp|dip|sp|px)?$");
            if (!m.Success)
            {
                return 0;
            }

            var number = float.Parse(m.Groups[1].Value, global::System.Globalization.CultureInfo.InvariantCulture);
            var unit = m.Groups[2].Value;
            var type = unit == "dp" || unit == "dip" ? ComplexUnitType.Dip : unit == "sp" ? ComplexUnitType.Sp : ComplexUnitType.Px;
            return (int)Math.Round(ApplyDimension(type, number, metrics));
        }
    }
}
