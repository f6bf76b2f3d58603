// Stand-in for the Android.Graphics bindings of Mono.Android, drawn with SkiaSharp: bitmaps are
// decoded, cropped, rotated, scaled, painted on and encoded for real.
using System;
using System.IO;
using SkiaSharp;

namespace Android.Graphics
{
    public struct Color
    {
        public Color(int r, int g, int b, int a)
        {
            R = (byte)r; G = (byte)g; B = (byte)b; A = (byte)a;
        }

        public byte R { get; }
        public byte G { get; }
        public byte B { get; }
        public byte A { get; }

        public static Color Black => new Color(0, 0, 0, 255);

        internal SKColor ToSKColor() => new SKColor(R, G, B, A);
    }

    public enum TypefaceStyle { Normal = 0, Bold = 1, Italic = 2, BoldItalic = 3 }

    public class Typeface : Java.Lang.Object
    {
        internal SKTypeface SKTypeface { get; private set; }

        public static Typeface Create(string familyName, TypefaceStyle style)
        {
            var fontStyle = style switch
            {
                TypefaceStyle.Bold => SKFontStyle.Bold,
                TypefaceStyle.Italic => SKFontStyle.Italic,
                TypefaceStyle.BoldItalic => SKFontStyle.BoldItalic,
                _ => SKFontStyle.Normal
            };
            return new Typeface { SKTypeface = SKTypeface.FromFamilyName(familyName, fontStyle) };
        }
    }

    public class Rect : Java.Lang.Object
    {
        public int Left { get; set; }
        public int Top { get; set; }
        public int Right { get; set; }
        public int Bottom { get; set; }

        public int Width() => Right - Left;

        public int Height() => Bottom - Top;
    }

    public class Matrix : Java.Lang.Object
    {
        internal float Degrees { get; private set; }

        public void SetRotate(float degrees) => Degrees = degrees;
    }

    public class Paint : Java.Lang.Object
    {
        public sealed class Style : Java.Lang.Object
        {
            public static readonly Style Fill = new Style(SKPaintStyle.Fill);

            private Style(SKPaintStyle value) { Value = value; }

            internal SKPaintStyle Value { get; }
        }

        internal SKPaint SKPaint { get; } = new SKPaint { IsAntialias = true };

        internal SKFont SKFont { get; } = new SKFont();

        public float TextSize
        {
            get => SKFont.Size;
            set => SKFont.Size = value;
        }

        public Color Color
        {
            get { var c = SKPaint.Color; return new Color(c.Red, c.Green, c.Blue, c.Alpha); }
            set => SKPaint.Color = value.ToSKColor();
        }

        public void SetStyle(Style style) => SKPaint.Style = style.Value;

        public Typeface SetTypeface(Typeface typeface)
        {
            SKFont.Typeface = typeface?.SKTypeface;
            return typeface;
        }

        public void GetTextBounds(string text, int start, int end, Rect bounds)
        {
            SKFont.MeasureText(text.Substring(start, end - start), out SKRect measured, SKPaint);
            bounds.Left = (int)Math.Floor(measured.Left);
            bounds.Top = (int)Math.Floor(measured.Top);
            bounds.Right = (int)Math.Ceiling(measured.Right);
            bounds.Bottom = (int)Math.Ceiling(measured.Bottom);
        }
    }

    public class Bitmap : Java.Lang.Object
    {
        public sealed class CompressFormat : Java.Lang.Object
        {
            public static readonly CompressFormat Jpeg = new CompressFormat(SKEncodedImageFormat.Jpeg);
            public static readonly CompressFormat Png = new CompressFormat(SKEncodedImageFormat.Png);

            private CompressFormat(SKEncodedImageFormat value) { Value = value; }

            internal SKEncodedImageFormat Value { get; }
        }

        internal Bitmap(SKBitmap bitmap)
        {
            SKBitmap = bitmap;
        }

        internal SKBitmap SKBitmap { get; private set; }

        public int Width => SKBitmap.Width;

        public int Height => SKBitmap.Height;

        public bool IsRecycled => SKBitmap == null;

        public void Recycle()
        {
            SKBitmap?.Dispose();
            SKBitmap = null;
        }

        public override void Dispose()
        {
            Recycle();
            base.Dispose();
        }

        public bool Compress(CompressFormat format, int quality, System.IO.Stream stream)
        {
            using var image = SKImage.FromBitmap(SKBitmap);
            using var data = image.Encode(format.Value, quality);
            data.SaveTo(stream);
            return true;
        }

        public static Bitmap CreateBitmap(Bitmap source, int x, int y, int width, int height)
        {
            return CreateBitmap(source, x, y, width, height, null, false);
        }

        public static Bitmap CreateBitmap(Bitmap source, int x, int y, int width, int height, Matrix m, bool filter)
        {
            if (x < 0 || y < 0 || width <= 0 || height <= 0 || x + width > source.Width || y + height > source.Height)
                throw new ArgumentException("The rectangle must lie inside the bitmap");

            bool quarterTurn = m != null && ((int)m.Degrees % 180) != 0;
            var result = new SKBitmap(quarterTurn ? height : width, quarterTurn ? width : height);
            using (var canvas = new SKCanvas(result))
            {
                canvas.Translate(result.Width / 2f, result.Height / 2f);
                if (m != null)
                    canvas.RotateDegrees(m.Degrees);
                canvas.Translate(-width / 2f, -height / 2f);
                canvas.DrawBitmap(source.SKBitmap, SKRect.Create(x, y, width, height), SKRect.Create(0, 0, width, height));
            }
            return new Bitmap(result);
        }

        public static Bitmap CreateScaledBitmap(Bitmap source, int dstWidth, int dstHeight, bool filter)
        {
            var sampling = filter ? new SKSamplingOptions(SKFilterMode.Linear) : new SKSamplingOptions(SKFilterMode.Nearest);
            return new Bitmap(source.SKBitmap.Resize(new SKImageInfo(dstWidth, dstHeight), sampling));
        }
    }

    public static class BitmapFactory
    {
        public class Options : Java.Lang.Object
        {
            public bool InJustDecodeBounds { get; set; }
            public bool InMutable { get; set; }
            public int InSampleSize { get; set; } = 1;
            public int OutWidth { get; set; }
            public int OutHeight { get; set; }
        }

        public static Bitmap DecodeFile(string pathName) => DecodeFile(pathName, null);

        /// <summary>Answers null for a file that is no image, as Android does.</summary>
        public static Bitmap DecodeFile(string pathName, Options opts)
        {
            if (!File.Exists(pathName))
                return null;

            using var codec = SKCodec.Create(pathName);
            if (codec == null)
            {
                if (opts != null) { opts.OutWidth = -1; opts.OutHeight = -1; }
                return null;
            }

            int sample = Math.Max(1, opts?.InSampleSize ?? 1);
            if (opts != null)
            {
                opts.OutWidth = codec.Info.Width / sample;
                opts.OutHeight = codec.Info.Height / sample;
                if (opts.InJustDecodeBounds)
                    return null;
            }

            var decoded = SKBitmap.Decode(codec);
            if (sample > 1)
            {
                var smaller = decoded.Resize(new SKImageInfo(decoded.Width / sample, decoded.Height / sample), new SKSamplingOptions(SKFilterMode.Linear));
                decoded.Dispose();
                decoded = smaller;
            }
            return new Bitmap(decoded);
        }
    }

    public class Canvas : Java.Lang.Object
    {
        private readonly Bitmap bitmap;

        public Canvas(Bitmap bitmap)
        {
            this.bitmap = bitmap;
        }

        public void DrawText(string text, float x, float y, Paint paint)
        {
            using var canvas = new SKCanvas(bitmap.SKBitmap);
            canvas.DrawText(text, x, y, SKTextAlign.Left, paint.SKFont, paint.SKPaint);
        }

        public void DrawBitmap(Bitmap source, float left, float top, Paint paint)
        {
            using var copy = source.SKBitmap.Copy();
            using var canvas = new SKCanvas(bitmap.SKBitmap);
            canvas.DrawBitmap(copy, left, top, paint?.SKPaint);
        }
    }
}
