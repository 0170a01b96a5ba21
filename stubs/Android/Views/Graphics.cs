// Stand-in for Android.Graphics and Android.Graphics.Drawables of Mono.Android: colours, paints, and bitmaps that know
// their file and pixel size (read from the PNG/JPEG header; pixels are not decoded).
using System.IO;
using Android.Runtime;

namespace Android.Graphics
{
    public struct Color
    {
        private readonly int argb;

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

        public static Color Blue { get { return new Color(0, 0, 255); } }

        public static Color Rgb(int r, int g, int b)
        {
            return new Color(r, g, b);
        }

        public static implicit operator int(Color color)
        {
            return color.argb;
        }
    }

    public class Paint : Java.Lang.Object
    {
        public Color Color { get; set; }
    }

    public class RectF : Java.Lang.Object
    {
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
    }

    /// <summary>The device draws nothing on screen.</summary>
    public class Canvas : Java.Lang.Object
    {
        public void DrawOval(RectF oval, Paint paint)
        {
        }
    }

    public sealed class Bitmap : Java.Lang.Object
    {
        internal Bitmap(int width, int height, string name)
        {
            this.Width = width;
            this.Height = height;
            this.Name = name;
        }

        public int Width { get; }

        public int Height { get; }

        public bool IsRecycled { get; private set; }

        /// <summary>File name the bitmap was read from (for the device's dump).</summary>
        public string Name { get; }

        public void Recycle()
        {
            // Only sets the flag; there are no pixels to free.
            this.IsRecycled = true;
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

        private static Bitmap Decode(Stream stream, string name, Options opts)
        {
            var header = new byte[64 * 1024];
            int length = 0, read;
            while (length < header.Length && (read = stream.Read(header, length, header.Length - length)) > 0)
            {
                length += read;
            }

            // Only PNG and JPEG headers are recognized, so a GIF, BMP or WebP file gives null
            // here, where Android would decode it.
            if (!TryReadSize(header, length, out var width, out var height))
            {
                return null;
            }

            // A sample size above 1 divides the size directly, e.g. 3 turns 300×300 into 100×100,
            // where Android's decoder rounds it down to a power of two (2, giving 150×150).
            var sample = opts != null && opts.InSampleSize > 1 ? opts.InSampleSize : 1;
            return new Bitmap(width / sample, height / sample, name);
        }

        /// <summary>Reads the pixel size from the header of a PNG or JPEG image.</summary>
        private static bool TryReadSize(byte[] b, int n, out int width, out int height)
        {
            width = height = 0;
            if (n >= 24 && b[0] == 0x89 && b[1] == 'P' && b[2] == 'N' && b[3] == 'G')
            {
                width = b[16] << 24 | b[17] << 16 | b[18] << 8 | b[19];
                height = b[20] << 24 | b[21] << 16 | b[22] << 8 | b[23];
            }
            else if (n >= 4 && b[0] == 0xFF && b[1] == 0xD8)
            {
                // JPEG: walk the segments up to the first start-of-frame marker, which holds the size.
                var i = 2;
                while (i + 9 < n && b[i] == 0xFF)
                {
                    var marker = b[i + 1];
                    if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                    {
                        height = b[i + 5] << 8 | b[i + 6];
                        width = b[i + 7] << 8 | b[i + 8];
                        break;
                    }

                    i += 2 + (b[i + 2] << 8 | b[i + 3]);
                }
            }

            return width > 0 && height > 0;
        }

        public class Options : Java.Lang.Object
        {
            public int InSampleSize { get; set; }
        }
    }
}

namespace Android.Graphics.Drawables
{
    public abstract class Drawable : Java.Lang.Object
    {
        /// <summary>Resource or file name shown by the device's dump.</summary>
        public string Name { get; protected set; }

        public virtual int IntrinsicWidth { get { return -1; } }

        public virtual int IntrinsicHeight { get { return -1; } }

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
            if (bitmap == null)
            {
                return new XmlDrawable { Name = name };
            }

            // A resource picture (drawable/ counts as mdpi) is scaled to the screen's density.
            return new BitmapDrawable(bitmap) { Name = name, Scale = Android.Content.Res.Resources.System.DisplayMetrics.Density };
        }

        private sealed class XmlDrawable : Drawable
        {
        }
    }

    public class BitmapDrawable : Drawable
    {
        public BitmapDrawable(Bitmap bitmap)
        {
            this.Bitmap = bitmap;
            this.Name = bitmap?.Name;
        }

        public Bitmap Bitmap { get; }

        internal float Scale { get; set; } = 1f;

        public override int IntrinsicWidth { get { return this.Bitmap == null ? -1 : (int)(this.Bitmap.Width * this.Scale); } }

        public override int IntrinsicHeight { get { return this.Bitmap == null ? -1 : (int)(this.Bitmap.Height * this.Scale); } }
    }
}
