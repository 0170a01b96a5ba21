// Stand-in for Android.Graphics and Android.Graphics.Drawables of Mono.Android: colours, paints, and bitmaps that know
// their file and pixel size (read from the PNG/JPEG/GIF/BMP header; pixels are not decoded).
using System;
using System.IO;
using Android.Runtime;

namespace Android.Graphics
{
    public struct Color
    {
        private readonly int argb;

        public Color(int argb)
        {
            this.argb = argb;
        }

        public Color(int r, int g, int b) : this(r, g, b, 255)
        {
        }

        public Color(int r, int g, int b, int a)
        {
            this.argb = (a & 255) << 24 | (r & 255) << 16 | (g & 255) << 8 | (b & 255);
        }

        public static Color Black { get { return new Color(0, 0, 0); } }

        public static Color White { get { return new Color(255, 255, 255); } }

        public static Color Red { get { return new Color(255, 0, 0); } }

        public static Color Green { get { return new Color(0, 255, 0); } }

        public static Color Blue { get { return new Color(0, 0, 255); } }

        public static Color Gray { get { return new Color(136, 136, 136); } }

        public static Color Yellow { get { return new Color(255, 255, 0); } }

        public static Color Transparent { get { return new Color(0); } }

        public byte A { get { return (byte)(this.argb >> 24); } }

        public byte R { get { return (byte)(this.argb >> 16); } }

        public byte G { get { return (byte)(this.argb >> 8); } }

        public byte B { get { return (byte)this.argb; } }

        public static Color Rgb(int r, int g, int b)
        {
            return new Color(r, g, b);
        }

        public static Color Argb(int a, int r, int g, int b)
        {
            return new Color(r, g, b, a);
        }

        public static Color ParseColor(string text)
        {
            var hex = text.TrimStart('#');
            if (hex.Length == 3 || hex.Length == 4)
            {
                hex = string.Concat(Array.ConvertAll(hex.ToCharArray(), c => new string(c, 2)));
            }

            var value = Convert.ToUInt32(hex, 16);
            return new Color(hex.Length == 6 ? (int)(value | 0xff000000) : (int)value);
        }

        public int ToArgb()
        {
            return this.argb;
        }

        public static implicit operator int(Color color)
        {
            return color.argb;
        }

        public override string ToString()
        {
            return "#" + this.argb.ToString("x8");
        }
    }

    public class Paint : Java.Lang.Object
    {
        public Paint()
        {
        }

        public Paint(PaintFlags flags)
        {
            this.Flags = flags;
        }

        public Color Color { get; set; }

        public PaintFlags Flags { get; set; }

        public bool AntiAlias { get; set; }

        public float StrokeWidth { get; set; }

        public float TextSize { get; set; }

        public void SetStyle(Style style)
        {
            this.style = style;
        }

        private Style style;

        public enum Style
        {
            Fill,
            Stroke,
            FillAndStroke,
        }
    }

    [Flags]
    public enum PaintFlags
    {
        AntiAlias = 1,
    }

    public class RectF : Java.Lang.Object
    {
        public RectF()
        {
        }

        public RectF(float left, float top, float right, float bottom)
        {
            this.Left = left;
            this.Top = top;
            this.Right = right;
            this.Bottom = bottom;
        }

        public float Left { get; set; }

        public float Top { get; set; }

        public float Right { get; set; }

        public float Bottom { get; set; }

        public float Width() { return this.Right - this.Left; }

        public float Height() { return this.Bottom - this.Top; }
    }

    public class Rect : Java.Lang.Object
    {
        public Rect()
        {
        }

        public Rect(int left, int top, int right, int bottom)
        {
            this.Left = left;
            this.Top = top;
            this.Right = right;
            this.Bottom = bottom;
        }

        public int Left { get; set; }

        public int Top { get; set; }

        public int Right { get; set; }

        public int Bottom { get; set; }

        public int Width() { return this.Right - this.Left; }

        public int Height() { return this.Bottom - this.Top; }
    }

    /// <summary>The device draws nothing on screen; a canvas only counts what was drawn on it.</summary>
    public class Canvas : Java.Lang.Object
    {
        public Canvas()
        {
        }

        public Canvas(Bitmap bitmap)
        {
        }

        public int DrawCount { get; private set; }

        public void DrawOval(RectF oval, Paint paint) { this.DrawCount++; }

        public void DrawRect(RectF rect, Paint paint) { this.DrawCount++; }

        public void DrawCircle(float cx, float cy, float radius, Paint paint) { this.DrawCount++; }

        public void DrawLine(float startX, float startY, float stopX, float stopY, Paint paint) { this.DrawCount++; }

        public void DrawText(string text, float x, float y, Paint paint) { this.DrawCount++; }

        public void DrawBitmap(Bitmap bitmap, float left, float top, Paint paint) { this.DrawCount++; }

        public void DrawColor(Color color) { this.DrawCount++; }
    }

    public sealed class Bitmap : Java.Lang.Object
    {
        internal Bitmap(int width, int height, string name)
        {
            this.Width = width;
            this.Height = height;
            this.Name = name;
        }

        public int Width { get; private set; }

        public int Height { get; private set; }

        public bool IsRecycled { get; private set; }

        /// <summary>File name the bitmap was read from (for the device's dump).</summary>
        public string Name { get; }

        public void Recycle()
        {
            this.IsRecycled = true;
        }

        public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter)
        {
            return new Bitmap(dstWidth, dstHeight, src.Name);
        }

        public static Bitmap CreateBitmap(int width, int height, Config config)
        {
            return new Bitmap(width, height, null);
        }

        public sealed class Config
        {
            public static readonly Config Argb8888 = new Config();
            public static readonly Config Rgb565 = new Config();
        }
    }

    public static class BitmapFactory
    {
        public static Bitmap DecodeFile(string pathName)
        {
            return DecodeFile(pathName, null);
        }

        public static Bitmap DecodeFile(string pathName, Options opts)
        {
            if (!File.Exists(pathName))
            {
                return null;
            }

            using (var stream = File.OpenRead(pathName))
            {
                return Decode(stream, Path.GetFileName(pathName), opts);
            }
        }

        public static Bitmap DecodeStream(Stream stream)
        {
            return Decode(stream, null, null);
        }

        public static Bitmap DecodeStream(Stream stream, Rect outPadding, Options opts)
        {
            return Decode(stream, null, opts);
        }

        public static Bitmap DecodeResource(Android.Content.Res.Resources res, int id)
        {
            return DecodeResource(res, id, null);
        }

        public static Bitmap DecodeResource(Android.Content.Res.Resources res, int id, Options opts)
        {
            var path = ResourceTable.DrawablePath(ResourceTable.NameOf("Drawable", id));
            return path == null ? null : DecodeFile(path, opts);
        }

        private static Bitmap Decode(Stream stream, string name, Options opts)
        {
            var header = new byte[64 * 1024];
            var length = 0;
            int read;
            while (length < header.Length && (read = stream.Read(header, length, header.Length - length)) > 0)
            {
                length += read;
            }

            if (!ImageSize.TryRead(header, length, out var width, out var height))
            {
                return null;
            }

            var sample = opts != null && opts.InSampleSize > 1 ? opts.InSampleSize : 1;
            if (opts != null)
            {
                opts.OutWidth = width / sample;
                opts.OutHeight = height / sample;
                if (opts.InJustDecodeBounds)
                {
                    return null;
                }
            }

            return new Bitmap(width / sample, height / sample, name);
        }

        public class Options : Java.Lang.Object
        {
            public int InSampleSize { get; set; }

            public bool InJustDecodeBounds { get; set; }

            public bool InPurgeable { get; set; }

            public int OutWidth { get; set; }

            public int OutHeight { get; set; }
        }
    }

    /// <summary>Reads the pixel size from the header of a PNG, GIF, BMP or JPEG image.</summary>
    internal static class ImageSize
    {
        public static bool TryRead(byte[] b, int n, out int width, out int height)
        {
            width = height = 0;
            if (n >= 24 && b[0] == 0x89 && b[1] == 'P' && b[2] == 'N' && b[3] == 'G')
            {
                width = b[16] << 24 | b[17] << 16 | b[18] << 8 | b[19];
                height = b[20] << 24 | b[21] << 16 | b[22] << 8 | b[23];
            }
            else if (n >= 10 && b[0] == 'G' && b[1] == 'I' && b[2] == 'F')
            {
                width = b[6] | b[7] << 8;
                height = b[8] | b[9] << 8;
            }
            else if (n >= 26 && b[0] == 'B' && b[1] == 'M')
            {
                width = BitConverter.ToInt32(b, 18);
                height = Math.Abs(BitConverter.ToInt32(b, 22));
            }
            else if (n >= 4 && b[0] == 0xFF && b[1] == 0xD8)
            {
                var i = 2;
                while (i + 9 < n && b[i] == 0xFF)
                {
                    var marker = b[i + 1];
                    var size = b[i + 2] << 8 | b[i + 3];
                    if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                    {
                        height = b[i + 5] << 8 | b[i + 6];
                        width = b[i + 7] << 8 | b[i + 8];
                        break;
                    }

                    i += 2 + size;
                }
            }

            return width > 0 && height > 0;
        }
    }
}

namespace Android.Graphics.Drawables
{
    using Android.Graphics;

    public abstract class Drawable : Java.Lang.Object
    {
        /// <summary>Resource or file name shown by the device's dump.</summary>
        public string Name { get; protected set; }

        public virtual int IntrinsicWidth { get { return -1; } }

        public virtual int IntrinsicHeight { get { return -1; } }

        public Rect Bounds { get; private set; } = new Rect();

        public void SetBounds(int left, int top, int right, int bottom)
        {
            this.Bounds = new Rect(left, top, right, bottom);
        }

        public static Drawable CreateFromPath(string pathName)
        {
            var bitmap = BitmapFactory.DecodeFile(pathName);
            return bitmap == null ? null : new BitmapDrawable(bitmap);
        }

        /// <summary>A drawable resource: a bitmap when its file is an image, otherwise an XML drawable without a size.</summary>
        internal static Drawable FromResource(string name)
        {
            var path = ResourceTable.DrawablePath(name);
            var bitmap = path == null ? null : BitmapFactory.DecodeFile(path);
            if (bitmap != null)
            {
                // A resource picture is scaled from its folder's density to the screen's (drawable/ counts as mdpi).
                var folder = System.IO.Path.GetFileName(System.IO.Path.GetDirectoryName(path));
                var dpi = folder.Contains("xxhdpi") ? 480f : folder.Contains("xhdpi") ? 320f : folder.Contains("hdpi") ? 240f : folder.Contains("ldpi") ? 120f : 160f;
                return new BitmapDrawable(bitmap) { Name = name, Scale = Android.Content.Res.Resources.System.DisplayMetrics.Density * 160f / dpi };
            }

            return new XmlDrawable(name);
        }

        private sealed class XmlDrawable : Drawable
        {
            public XmlDrawable(string name)
            {
                this.Name = name;
            }
        }
    }

    public class BitmapDrawable : Drawable
    {
        public BitmapDrawable(Bitmap bitmap)
        {
            this.Bitmap = bitmap;
            this.Name = bitmap?.Name;
        }

        public BitmapDrawable(Android.Content.Res.Resources res, Bitmap bitmap) : this(bitmap)
        {
        }

        public Bitmap Bitmap { get; }

        internal float Scale { get; set; } = 1f;

        public override int IntrinsicWidth { get { return this.Bitmap == null ? -1 : (int)(this.Bitmap.Width * this.Scale); } }

        public override int IntrinsicHeight { get { return this.Bitmap == null ? -1 : (int)(this.Bitmap.Height * this.Scale); } }
    }

    public class ColorDrawable : Drawable
    {
        public ColorDrawable()
        {
        }

        public ColorDrawable(Color color)
        {
            this.Color = color;
            this.Name = color.ToString();
        }

        public Color Color { get; set; }
    }
}
