// Stands in for Android.Graphics and Android.Graphics.Drawables of Xamarin.Android: colours, typefaces and
// bitmaps that keep their size and the image file they came from (nothing is drawn or re-encoded).
using System;
using System.IO;
using Android.Content.Res;

namespace Android.Graphics
{
    /// <summary>
    /// Colours are plain ARGB ints, and a Bitmap keeps only a size read from a PNG or JPEG header
    /// plus its encoded bytes.
    /// </summary>
    public struct Color
    {
        readonly int mArgb;
        public Color(int argb) { mArgb = argb; }
        public Color(int r, int g, int b) { mArgb = 0xff << 24 | (r & 0xff) << 16 | (g & 0xff) << 8 | (b & 0xff); }
        public static implicit operator int(Color c) { return c.mArgb; }
        public static Color Red { get { return new Color(unchecked((int)0xffff0000)); } }
        public static Color White { get { return new Color(-1); } }
        public static Color OrangeRed { get { return new Color(unchecked((int)0xffff4500)); } }
        public static Color Transparent { get { return new Color(0); } }

        /// <summary>#RRGGBB or #AARRGGBB, as Android parses it; anything else throws.</summary>
        public static Color ParseColor(string colorString)
        {
            if (colorString == null || colorString.Length is not (7 or 9) || colorString[0] != '#')
                throw new ArgumentException("Unknown color");
            uint v = Convert.ToUInt32(colorString.Substring(1), 16);
            return new Color(unchecked((int)(colorString.Length == 7 ? v | 0xff000000 : v)));
        }

        public override string ToString() { return "#" + ((uint)mArgb).ToString("X8"); }
    }

    public enum TypefaceStyle { Normal = 0, Bold = 1 }

    public class Typeface : Java.Lang.Object
    {
        Typeface(TypefaceStyle style) { Style = style; }
        public TypefaceStyle Style { get; }
        public static Typeface DefaultFromStyle(TypefaceStyle style) { return new Typeface(style); }
        /// <summary>
        /// The asset path is ignored, and the result is always a normal typeface; Android loads the
        /// font file and fails if it cannot.
        /// </summary>
        public static Typeface CreateFromAsset(AssetManager mgr, string path) { return new Typeface(TypefaceStyle.Normal); }
    }

    public class Paint : Java.Lang.Object
    {
        public Color Color { get; set; }
        public bool UnderlineText { get; set; }
    }

    public sealed class Bitmap : Java.Lang.Object
    {
        /// <summary>The encoded image this bitmap was decoded from (null for one made from pixels).</summary>
        internal byte[] mSource;
        internal Bitmap(int width, int height, byte[] source) { Width = width; Height = height; mSource = source; }
        public int Width { get; }
        public int Height { get; }

        public sealed class Config : Java.Lang.Object { public static readonly Config Rgb565 = new Config(); }
        public sealed class CompressFormat : Java.Lang.Object { public static readonly CompressFormat Jpeg = new CompressFormat(); }

        public static Bitmap CreateBitmap(int width, int height, Config config) { return new Bitmap(width, height, null); }
        /// <summary>
        /// The scaled bitmap keeps the source bytes, so Compress writes the image at its original
        /// size; Android re-encodes the scaled pixels.
        /// </summary>
        public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter) { return new Bitmap(dstWidth, dstHeight, src.mSource); }
        public void SetPixels(int[] pixels, int offset, int stride, int x, int y, int width, int height) { }

        /// <summary>Writes the image the bitmap came from (a bitmap made from pixels writes nothing).</summary>
        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            if (mSource != null) stream.Write(mSource, 0, mSource.Length);
            return true;
        }
    }

    public static class BitmapFactory
    {
        public class Options : Java.Lang.Object
        {
            public bool InJustDecodeBounds { get; set; }
            public int OutWidth { get; set; }
            public int OutHeight { get; set; }
            public Bitmap.Config InPreferredConfig { get; set; }
            public bool InDither { get; set; }
            public int InSampleSize { get; set; }
        }

        public static Bitmap DecodeFile(string pathName, Options opts)
        {
            return File.Exists(pathName) ? DecodeByteArray(File.ReadAllBytes(pathName), 0, (int)new FileInfo(pathName).Length, opts) : Decode(null, opts);
        }

        public static Bitmap DecodeByteArray(byte[] data, int offset, int length, Options opts)
        {
            return Decode(data == null ? null : new ArraySegment<byte>(data, offset, length).ToArray(), opts);
        }

        /// <summary>Reads the size from a PNG or JPEG header; anything else is not an image (null, size -1).</summary>
        static Bitmap Decode(byte[] d, Options opts)
        {
            int w = -1, h = -1;
            if (d != null && d.Length > 24 && d[0] == 0x89 && d[1] == 'P' && d[2] == 'N' && d[3] == 'G')
            {
                w = d[16] << 24 | d[17] << 16 | d[18] << 8 | d[19];
                h = d[20] << 24 | d[21] << 16 | d[22] << 8 | d[23];
            }
            else if (d != null && d.Length > 4 && d[0] == 0xff && d[1] == 0xd8)
            {
                for (int i = 2; i + 9 < d.Length && d[i] == 0xff; i += 2 + (d[i + 2] << 8 | d[i + 3]))
                {
                    byte m = d[i + 1];
                    if (m >= 0xc0 && m <= 0xcf && m != 0xc4 && m != 0xc8 && m != 0xcc)
                    {
                        h = d[i + 5] << 8 | d[i + 6];
                        w = d[i + 7] << 8 | d[i + 8];
                        break;
                    }
                }
            }
            // Any sample size divides the size as given (3 turns 300 into 100); Android rounds it
            // down to a power of two (3 acts as 2, giving 150).
            int sample = Math.Max(1, opts?.InSampleSize ?? 1);
            if (opts != null)
            {
                opts.OutWidth = w < 0 ? -1 : w / sample;
                opts.OutHeight = h < 0 ? -1 : h / sample;
                if (opts.InJustDecodeBounds) return null;
            }
            return w < 0 ? null : new Bitmap(w / sample, h / sample, d);
        }
    }
}

namespace Android.Graphics.Drawables
{
    /// <summary>The namespace the app imports; none of its types is called.</summary>
    static class Namespace { }
}
