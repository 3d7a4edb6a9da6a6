// Stand-in for Android.Graphics of Mono.Android: bitmaps are decoded, scaled, drawn and compressed by
// SkiaSharp.
using System;
using System.IO;
using System.Threading.Tasks;
using Android.Content.Res;
using SkiaSharp;

namespace Android.Graphics
{
    public struct Color
    {
        public Color(int r, int g, int b, int a = 255)
        {
            R = (byte)r;
            G = (byte)g;
            B = (byte)b;
            A = (byte)a;
        }

        public byte R { get; }

        public byte G { get; }

        public byte B { get; }

        public byte A { get; }

        public static Color White => new Color(255, 255, 255);

        public static Color Black => new Color(0, 0, 0);

        public static Color Transparent => new Color(0, 0, 0, 0);

        public static Color DarkRed => new Color(139, 0, 0);

        public static Color Rgb(int red, int green, int blue) => new Color(red, green, blue);

        public int ToArgb() => A << 24 | R << 16 | G << 8 | B;

        public static implicit operator int(Color color) => color.ToArgb();

        internal SKColor ToSk() => new SKColor(R, G, B, A);
    }

    public sealed class Bitmap : Java.Lang.Object
    {
        internal SKBitmap Sk;

        internal Bitmap(SKBitmap sk) => Sk = sk;

        public static Bitmap CreateBitmap(int width, int height, Config config)
        {
            if (width <= 0 || height <= 0)
                throw new Java.Lang.IllegalArgumentException("width and height must be > 0");
            // The config argument is ignored here and SkiaSharp picks the pixel format; Android
            // builds the bitmap in the format the config names.
            return new Bitmap(new SKBitmap(width, height));
        }

        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            using (var data = Sk.Encode(format.Sk, quality))
                data.SaveTo(stream);
            // This stub returns true whenever encoding does not throw; Android returns false when
            // the bitmap cannot be compressed.
            return true;
        }

        public Task<bool> CompressAsync(CompressFormat format, int quality, Stream stream) => Task.Run(() => Compress(format, quality, stream));

        public void Recycle() => Sk.Dispose();

        protected override void Dispose(bool disposing) => Sk.Dispose();

        public sealed class Config : Java.Lang.Object
        {
            public static Config Argb8888 { get; } = new Config();
        }

        public sealed class CompressFormat : Java.Lang.Object
        {
            internal SKEncodedImageFormat Sk;

            public static CompressFormat Jpeg { get; } = new CompressFormat { Sk = SKEncodedImageFormat.Jpeg };

            public static CompressFormat Png { get; } = new CompressFormat { Sk = SKEncodedImageFormat.Png };
        }
    }

    public class BitmapFactory : Java.Lang.Object
    {
        public class Options : Java.Lang.Object
        {
            public bool InJustDecodeBounds { get; set; }

            public int InSampleSize { get; set; }

            public int OutWidth { get; set; }

            public int OutHeight { get; set; }
        }

        public static Task<Bitmap> DecodeStreamAsync(Stream stream, Rect outPadding, Options opts)
        {
            var bytes = new MemoryStream();
            stream.CopyTo(bytes);
            // The outPadding argument is ignored here; Android fills it with a nine-patch image's
            // padding.
            return Task.Run(() => Decode(bytes.ToArray(), opts));
        }

        public static Task<Bitmap> DecodeByteArrayAsync(byte[] data, int offset, int length, Options opts) => Task.Run(() => Decode(data.AsSpan(offset, length).ToArray(), opts));

        /// <summary>As Android: bounds only leave the image's own size; a sample size (rounded down to a
        /// power of two) divides both sides; an undecodable image gives null and -1 sizes.</summary>
        static Bitmap Decode(byte[] data, Options opts)
        {
            using (var codec = SKCodec.Create(SKData.CreateCopy(data)))
            {
                if (opts != null)
                    opts.OutWidth = opts.OutHeight = -1;
                if (codec == null)
                    return null;
                var info = codec.Info;
                if (opts?.InJustDecodeBounds == true)
                {
                    opts.OutWidth = info.Width;
                    opts.OutHeight = info.Height;
                    return null;
                }
                var sample = 1;
                while (sample * 2 <= (opts?.InSampleSize ?? 1))
                    sample *= 2;
                var bitmap = SKBitmap.Decode(codec);
                if (sample > 1)
                {
                    var scaled = bitmap.Resize(new SKImageInfo(Math.Max(1, info.Width / sample), Math.Max(1, info.Height / sample)), SKFilterQuality.Medium);
                    bitmap.Dispose();
                    bitmap = scaled;
                }
                if (opts != null)
                {
                    opts.OutWidth = bitmap.Width;
                    opts.OutHeight = bitmap.Height;
                }
                return new Bitmap(bitmap);
            }
        }
    }

    public class Canvas : Java.Lang.Object
    {
        internal readonly SKCanvas Sk;

        public Canvas(Bitmap bitmap) => Sk = new SKCanvas(bitmap.Sk);

        /// <summary>
        /// Clear replaces every pixel with the color; Android's drawColor blends it over the
        /// existing pixels, so a translucent color gives a different result here.
        /// </summary>
        public void DrawColor(Color color) => Sk.Clear(color.ToSk());

        public void DrawPath(Path path, Paint paint) => Sk.DrawPath(path.Sk, paint.Sk);

        protected override void Dispose(bool disposing) => Sk.Dispose();
    }

    public class Path : Java.Lang.Object
    {
        internal readonly SKPath Sk = new SKPath();

        public bool IsEmpty => Sk.IsEmpty;

        public void MoveTo(float x, float y) => Sk.MoveTo(x, y);

        public void LineTo(float x, float y) => Sk.LineTo(x, y);
    }

    public class Paint : Java.Lang.Object
    {
        /// <summary>
        /// Anti-aliasing is on from the start in this stub; a new Android Paint has it off.
        /// </summary>
        internal readonly SKPaint Sk = new SKPaint { IsAntialias = true };

        public enum Style
        {
            Stroke
        }

        public Color Color
        {
            get => new Color(Sk.Color.Red, Sk.Color.Green, Sk.Color.Blue, Sk.Color.Alpha);
            set => Sk.Color = value.ToSk();
        }

        public float StrokeWidth
        {
            get => Sk.StrokeWidth;
            set => Sk.StrokeWidth = value;
        }

        public void SetStyle(Style style) => Sk.Style = style == Style.Stroke ? SKPaintStyle.Stroke : SKPaintStyle.Fill;
    }

    public class Rect : Java.Lang.Object
    {
    }

    public class RectF : Java.Lang.Object
    {
        /// <summary>
        /// The coordinates are dropped here; Android's RectF stores the four edges.
        /// </summary>
        public RectF(float left, float top, float right, float bottom)
        {
        }
    }

    public enum TypefaceStyle
    {
        Normal = 0
    }

    public class Typeface : Java.Lang.Object
    {
        /// <summary>
        /// The asset and path are ignored and a typeface always comes back; Android loads the font
        /// file and throws when it is missing.
        /// </summary>
        public static Typeface CreateFromAsset(AssetManager mgr, string path) => new Typeface();
    }
}
