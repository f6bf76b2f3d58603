// Stand-in for the Android.Graphics bindings of Mono.Android, drawn with SkiaSharp: bitmaps are
// decoded, cropped, rotated, scaled, painted on and encoded for real; a canvas draws on its bitmap
// with the paint's colour, style, stroke and typeface, under its matrix and clip.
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

        /// <summary>A colour from its 0xAARRGGBB value.</summary>
        public Color(int argb) : this((argb >> 16) & 0xFF, (argb >> 8) & 0xFF, argb & 0xFF, (argb >> 24) & 0xFF) { }

        public byte R { get; }
        public byte G { get; }
        public byte B { get; }
        public byte A { get; }

        public static Color Black => new Color(0, 0, 0, 255);
        public static Color White => new Color(255, 255, 255, 255);
        public static Color Gray => new Color(0x88, 0x88, 0x88, 255);
        public static Color Red => new Color(255, 0, 0, 255);
        public static Color Transparent => new Color(0, 0, 0, 0);

        public static Color Argb(int alpha, int red, int green, int blue) => new Color(red, green, blue, alpha);

        /// <summary>#RRGGBB or #AARRGGBB, as Android parses it; anything else is an error.</summary>
        public static Color ParseColor(string colorString)
        {
            // Android also accepts colour names such as "red" or "gray"; this stub accepts only
            // hex and throws on any name.
            if (colorString == null || colorString.Length is not (7 or 9) || colorString[0] != '#'
                || !uint.TryParse(colorString.Substring(1), System.Globalization.NumberStyles.HexNumber, null, out uint value))
                throw new ArgumentException("Unknown color");
            if (colorString.Length == 7)
                value |= 0xFF000000;
            return new Color(unchecked((int)value));
        }

        public int ToArgb() => (A << 24) | (R << 16) | (G << 8) | B;

        public static implicit operator int(Color color) => color.ToArgb();

        internal SKColor ToSKColor() => new SKColor(R, G, B, A);
    }

    public enum TypefaceStyle { Normal = 0, Bold = 1, Italic = 2, BoldItalic = 3 }

    public class Typeface : Java.Lang.Object
    {
        internal SKTypeface SKTypeface { get; private set; }

        public static Typeface Default { get; } = Create("sans-serif", TypefaceStyle.Normal);
        public static Typeface SansSerif { get; } = Create("sans-serif", TypefaceStyle.Normal);
        public static Typeface Serif { get; } = Create("serif", TypefaceStyle.Normal);
        public static Typeface Monospace { get; } = Create("monospace", TypefaceStyle.Normal);
        public static Typeface DefaultBold { get; } = Create("sans-serif", TypefaceStyle.Bold);

        private string familyName;

        private static SKFontStyle FontStyle(TypefaceStyle style) => style switch
        {
            TypefaceStyle.Bold => SKFontStyle.Bold,
            TypefaceStyle.Italic => SKFontStyle.Italic,
            TypefaceStyle.BoldItalic => SKFontStyle.BoldItalic,
            _ => SKFontStyle.Normal
        };

        public static Typeface Create(string familyName, TypefaceStyle style)
        {
            return new Typeface { familyName = familyName, SKTypeface = SKTypeface.FromFamilyName(familyName, FontStyle(style)) };
        }

        public static Typeface Create(Typeface family, TypefaceStyle style) => Create(family?.familyName ?? "sans-serif", style);
    }

    public class Rect : Java.Lang.Object
    {
        public Rect() { }

        public Rect(int left, int top, int right, int bottom)
        {
            Set(left, top, right, bottom);
        }

        public int Left { get; set; }
        public int Top { get; set; }
        public int Right { get; set; }
        public int Bottom { get; set; }

        public int Width() => Right - Left;

        public int Height() => Bottom - Top;

        public int CenterX() => (Left + Right) >> 1;

        public int CenterY() => (Top + Bottom) >> 1;

        public void Set(int left, int top, int right, int bottom)
        {
            Left = left; Top = top; Right = right; Bottom = bottom;
        }

        public bool Contains(int x, int y) => Left < Right && Top < Bottom && x >= Left && x < Right && y >= Top && y < Bottom;

        internal SKRect ToSKRect() => new SKRect(Left, Top, Right, Bottom);
    }

    public class RectF : Java.Lang.Object
    {
        public RectF() { }

        public RectF(float left, float top, float right, float bottom)
        {
            Set(left, top, right, bottom);
        }

        public RectF(RectF r) : this(r.Left, r.Top, r.Right, r.Bottom) { }

        public float Left { get; set; }
        public float Top { get; set; }
        public float Right { get; set; }
        public float Bottom { get; set; }

        public float Width() => Right - Left;

        public float Height() => Bottom - Top;

        public float CenterX() => (Left + Right) * 0.5f;

        public float CenterY() => (Top + Bottom) * 0.5f;

        public void Set(float left, float top, float right, float bottom)
        {
            Left = left; Top = top; Right = right; Bottom = bottom;
        }

        public void Set(RectF src) => Set(src.Left, src.Top, src.Right, src.Bottom);

        public bool Contains(float x, float y) => Left < Right && Top < Bottom && x >= Left && x < Right && y >= Top && y < Bottom;

        public void Offset(float dx, float dy) => Set(Left + dx, Top + dy, Right + dx, Bottom + dy);

        internal SKRect ToSKRect() => new SKRect(Left, Top, Right, Bottom);

        internal static RectF From(SKRect r) => new RectF(r.Left, r.Top, r.Right, r.Bottom);
    }

    public class Point : Java.Lang.Object
    {
        public Point() { }

        public Point(int x, int y)
        {
            X = x;
            Y = y;
        }

        public int X { get; set; }
        public int Y { get; set; }
    }

    public class PointF : Java.Lang.Object
    {
        public PointF() { }

        public PointF(float x, float y)
        {
            X = x;
            Y = y;
        }

        public float X { get; set; }
        public float Y { get; set; }

        public void Set(float x, float y)
        {
            X = x;
            Y = y;
        }
    }

    public enum Format { Unknown = 0, Translucent = -3, Transparent = -2, Opaque = -1, Rgba8888 = 1 }

    /// <summary>A 3×3 affine matrix with Android's value order (scale X, skew X, translate X, …).</summary>
    public class Matrix : Java.Lang.Object
    {
        public const int MscaleX = 0, MskewX = 1, MtransX = 2, MskewY = 3, MscaleY = 4, MtransY = 5, Mpersp0 = 6, Mpersp1 = 7, Mpersp2 = 8;

        internal SKMatrix SK { get; private set; } = SKMatrix.Identity;

        public Matrix() { }

        public Matrix(Matrix src)
        {
            Set(src);
        }

        /// <summary>The rotation the matrix applies, in degrees.</summary>
        internal float Degrees => (float)(Math.Atan2(SK.SkewY, SK.ScaleX) * 180 / Math.PI);

        public bool IsIdentity => SK.IsIdentity;

        public void Set(Matrix src) => SK = src?.SK ?? SKMatrix.Identity;

        public void Reset() => SK = SKMatrix.Identity;

        public void SetRotate(float degrees) => SK = SKMatrix.CreateRotationDegrees(degrees);

        public void SetRotate(float degrees, float px, float py) => SK = SKMatrix.CreateRotationDegrees(degrees, px, py);

        public void SetScale(float sx, float sy) => SK = SKMatrix.CreateScale(sx, sy);

        public void SetScale(float sx, float sy, float px, float py) => SK = SKMatrix.CreateScale(sx, sy, px, py);

        public void SetTranslate(float dx, float dy) => SK = SKMatrix.CreateTranslation(dx, dy);

        public bool PostTranslate(float dx, float dy) { SK = SK.PostConcat(SKMatrix.CreateTranslation(dx, dy)); return true; }

        public bool PostScale(float sx, float sy) { SK = SK.PostConcat(SKMatrix.CreateScale(sx, sy)); return true; }

        public bool PostScale(float sx, float sy, float px, float py) { SK = SK.PostConcat(SKMatrix.CreateScale(sx, sy, px, py)); return true; }

        public bool PostRotate(float degrees) { SK = SK.PostConcat(SKMatrix.CreateRotationDegrees(degrees)); return true; }

        public bool PostRotate(float degrees, float px, float py) { SK = SK.PostConcat(SKMatrix.CreateRotationDegrees(degrees, px, py)); return true; }

        public bool PostConcat(Matrix other) { SK = SK.PostConcat(other.SK); return true; }

        public bool PreTranslate(float dx, float dy) { SK = SK.PreConcat(SKMatrix.CreateTranslation(dx, dy)); return true; }

        public bool PreScale(float sx, float sy) { SK = SK.PreConcat(SKMatrix.CreateScale(sx, sy)); return true; }

        public bool PreConcat(Matrix other) { SK = SK.PreConcat(other.SK); return true; }

        public bool Invert(Matrix inverse)
        {
            if (!SK.TryInvert(out var inverted))
                return false;
            inverse.SK = inverted;
            return true;
        }

        public void GetValues(float[] values) => SK.GetValues(values);

        public void SetValues(float[] values) => SK = new SKMatrix(values);

        /// <summary>Maps x,y pairs in place.</summary>
        public void MapPoints(float[] pts)
        {
            for (int i = 0; i + 1 < pts.Length; i += 2)
            {
                var p = SK.MapPoint(pts[i], pts[i + 1]);
                pts[i] = p.X;
                pts[i + 1] = p.Y;
            }
        }

        public void MapPoints(float[] dst, float[] src)
        {
            Array.Copy(src, dst, src.Length);
            MapPoints(dst);
        }

        public bool MapRect(RectF rect)
        {
            rect.Set(RectF.From(SK.MapRect(rect.ToSKRect())));
            // Android answers true for any matrix that keeps rectangles rectangles, 90° rotations
            // included; this stub answers false once any skew term is non-zero.
            return SK.SkewX == 0 && SK.SkewY == 0;
        }
    }

    [Flags]
    public enum PaintFlags { AntiAlias = 1, FilterBitmap = 2, Dither = 4, UnderlineText = 8, StrikeThruText = 16, FakeBoldText = 32 }

    public class Paint : Java.Lang.Object
    {
        public sealed class Style : Java.Lang.Object
        {
            public static readonly Style Fill = new Style(SKPaintStyle.Fill);
            public static readonly Style Stroke = new Style(SKPaintStyle.Stroke);
            public static readonly Style FillAndStroke = new Style(SKPaintStyle.StrokeAndFill);

            private Style(SKPaintStyle value) { Value = value; }

            internal SKPaintStyle Value { get; }
        }

        public sealed class Cap : Java.Lang.Object
        {
            public static readonly Cap Butt = new Cap(SKStrokeCap.Butt);
            public static readonly Cap Round = new Cap(SKStrokeCap.Round);
            public static readonly Cap Square = new Cap(SKStrokeCap.Square);

            private Cap(SKStrokeCap value) { Value = value; }

            internal SKStrokeCap Value { get; }
        }

        public sealed class Join : Java.Lang.Object
        {
            public static readonly Join Miter = new Join(SKStrokeJoin.Miter);
            public static readonly Join Round = new Join(SKStrokeJoin.Round);
            public static readonly Join Bevel = new Join(SKStrokeJoin.Bevel);

            private Join(SKStrokeJoin value) { Value = value; }

            internal SKStrokeJoin Value { get; }
        }

        /// <summary>
        /// A new Android Paint starts without anti-aliasing; this stub's starts with it on.
        /// </summary>
        internal SKPaint SKPaint { get; } = new SKPaint { IsAntialias = true };

        internal SKFont SKFont { get; } = new SKFont();

        public Paint() { }

        public Paint(PaintFlags flags)
        {
            Flags = flags;
        }

        /// <summary>
        /// Android's copy keeps the typeface in Typeface; this stub's copy carries it in the font
        /// but leaves Typeface null.
        /// </summary>
        public Paint(Paint paint)
        {
            SKPaint = paint.SKPaint.Clone();
            SKFont = new SKFont(paint.SKFont.Typeface, paint.SKFont.Size);
            Flags = paint.Flags;
        }

        /// <summary>
        /// In this stub Flags is only stored. Setting AntiAlias or Dither through it changes no
        /// drawing, and the AntiAlias and Dither properties never change it, unlike Android, where
        /// both views share one set of flags.
        /// </summary>
        public PaintFlags Flags { get; set; }

        public bool AntiAlias
        {
            get => SKPaint.IsAntialias;
            set => SKPaint.IsAntialias = value;
        }

        public bool Dither
        {
            get => SKPaint.IsDither;
            set => SKPaint.IsDither = value;
        }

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

        public int Alpha
        {
            get => SKPaint.Color.Alpha;
            set => SKPaint.Color = SKPaint.Color.WithAlpha((byte)value);
        }

        public float StrokeWidth
        {
            get => SKPaint.StrokeWidth;
            set => SKPaint.StrokeWidth = value;
        }

        public Cap StrokeCap
        {
            get => SKPaint.StrokeCap == SKStrokeCap.Round ? Cap.Round : SKPaint.StrokeCap == SKStrokeCap.Square ? Cap.Square : Cap.Butt;
            set => SKPaint.StrokeCap = value.Value;
        }

        public Join StrokeJoin
        {
            get => SKPaint.StrokeJoin == SKStrokeJoin.Round ? Join.Round : SKPaint.StrokeJoin == SKStrokeJoin.Bevel ? Join.Bevel : Join.Miter;
            set => SKPaint.StrokeJoin = value.Value;
        }

        public void SetStyle(Style style) => SKPaint.Style = style.Value;

        public Typeface Typeface { get; private set; }

        public Typeface SetTypeface(Typeface typeface)
        {
            Typeface = typeface;
            SKFont.Typeface = typeface?.SKTypeface;
            return typeface;
        }

        /// <summary>The distance between baselines of two lines of text.</summary>
        public float FontSpacing => SKFont.Spacing;

        public float Ascent() => SKFont.Metrics.Ascent;

        public float Descent() => SKFont.Metrics.Descent;

        public float MeasureText(string text) => SKFont.MeasureText(text ?? "", SKPaint);

        public void GetTextBounds(string text, int start, int end, Rect bounds)
        {
            SKFont.MeasureText(text.Substring(start, end - start), out SKRect measured, SKPaint);
            bounds.Left = (int)Math.Floor(measured.Left);
            bounds.Top = (int)Math.Floor(measured.Top);
            bounds.Right = (int)Math.Ceiling(measured.Right);
            bounds.Bottom = (int)Math.Ceiling(measured.Bottom);
        }
    }

    public class Path : Java.Lang.Object
    {
        internal SKPath SKPath { get; } = new SKPath();

        public bool IsEmpty => SKPath.IsEmpty;

        public void MoveTo(float x, float y) => SKPath.MoveTo(x, y);

        public void LineTo(float x, float y) => SKPath.LineTo(x, y);

        public void QuadTo(float x1, float y1, float x2, float y2) => SKPath.QuadTo(x1, y1, x2, y2);

        public void CubicTo(float x1, float y1, float x2, float y2, float x3, float y3) => SKPath.CubicTo(x1, y1, x2, y2, x3, y3);

        public void Close() => SKPath.Close();

        public void Reset() => SKPath.Reset();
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

        public sealed class Config : Java.Lang.Object
        {
            public static readonly Config Argb8888 = new Config(SKColorType.Rgba8888);
            public static readonly Config Rgb565 = new Config(SKColorType.Rgb565);

            private Config(SKColorType value) { Value = value; }

            internal SKColorType Value { get; }
        }

        internal Bitmap(SKBitmap bitmap)
        {
            SKBitmap = bitmap;
        }

        internal SKBitmap SKBitmap { get; private set; }

        public int Width => SKBitmap.Width;

        public int Height => SKBitmap.Height;

        public bool IsRecycled => SKBitmap == null;

        public int ByteCount => SKBitmap.ByteCount;

        public void Recycle()
        {
            SKBitmap?.Dispose();
            SKBitmap = null;
        }

        protected override void Dispose(bool disposing)
        {
            Recycle();
            base.Dispose(disposing);
        }

        public bool Compress(CompressFormat format, int quality, System.IO.Stream stream)
        {
            using var image = SKImage.FromBitmap(SKBitmap);
            using var data = image.Encode(format.Value, quality);
            data.SaveTo(stream);
            return true;
        }

        public int GetPixel(int x, int y) => new Color(SKBitmap.GetPixel(x, y).Red, SKBitmap.GetPixel(x, y).Green, SKBitmap.GetPixel(x, y).Blue, SKBitmap.GetPixel(x, y).Alpha);

        public static Bitmap CreateBitmap(int width, int height, Config config)
        {
            var bitmap = new SKBitmap(new SKImageInfo(width, height, config.Value, SKAlphaType.Premul));
            bitmap.Erase(SKColors.Transparent);
            return new Bitmap(bitmap);
        }

        public static Bitmap CreateBitmap(Bitmap source, int x, int y, int width, int height)
        {
            return CreateBitmap(source, x, y, width, height, null, false);
        }

        /// <summary>The rectangle of the source under the matrix, on a bitmap the size of its mapped bounds.</summary>
        public static Bitmap CreateBitmap(Bitmap source, int x, int y, int width, int height, Matrix m, bool filter)
        {
            if (x < 0 || y < 0 || width <= 0 || height <= 0 || x + width > source.Width || y + height > source.Height)
                throw new ArgumentException("The rectangle must lie inside the bitmap");

            var matrix = m?.SK ?? SKMatrix.Identity;
            var bounds = matrix.MapRect(SKRect.Create(0, 0, width, height));
            var result = new SKBitmap((int)Math.Round(bounds.Width), (int)Math.Round(bounds.Height));
            // Android may hand back the source itself when the whole bitmap is asked for with no
            // transform, and treats filter as bitmap filtering. This stub always makes a new
            // bitmap and uses filter only as anti-aliasing.
            using (var canvas = new SKCanvas(result))
            using (var paint = new SKPaint { IsAntialias = filter })
            {
                canvas.Translate(-bounds.Left, -bounds.Top);
                canvas.Concat(matrix);
                canvas.DrawBitmap(source.SKBitmap, SKRect.Create(x, y, width, height), SKRect.Create(0, 0, width, height), paint);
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
            public bool InPurgeable { get; set; }
            public Bitmap.Config InPreferredConfig { get; set; }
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
            using var stream = File.OpenRead(pathName);
            return DecodeStream(stream, null, opts);
        }

        /// <summary>
        /// A drawable resource as a bitmap: a PNG drawable decoded; an XML drawable (shape, selector)
        /// is no bitmap: as on Android, the answer is null.
        /// </summary>
        public static Bitmap DecodeResource(Android.Content.Res.Resources res, int id) =>
            Android.Content.Res.ResourceTable.BitmapFile(id) is string png ? DecodeFile(png) : null;

        public static Bitmap DecodeByteArray(byte[] data, int offset, int length) => DecodeByteArray(data, offset, length, null);

        public static Bitmap DecodeByteArray(byte[] data, int offset, int length, Options opts)
        {
            using var stream = new MemoryStream(data, offset, length);
            return DecodeStream(stream, null, opts);
        }

        public static Bitmap DecodeStream(Stream stream) => DecodeStream(stream, null, null);

        public static Bitmap DecodeStream(Stream stream, Rect outPadding, Options opts)
        {
            using var data = SKData.Create(stream);
            using var codec = data == null ? null : SKCodec.Create(data);
            if (codec == null)
            {
                if (opts != null) { opts.OutWidth = -1; opts.OutHeight = -1; }
                return null;
            }

            // Android rounds InSampleSize down to a power of two; this stub divides by the value
            // as given, so 3 gives a third.
            int sample = Math.Max(1, opts?.InSampleSize ?? 1);
            if (opts != null)
            {
                opts.OutWidth = codec.Info.Width / sample;
                opts.OutHeight = codec.Info.Height / sample;
                if (opts.InJustDecodeBounds)
                    return null;
            }

            // InMutable and InPreferredConfig are ignored. Android's decoded bitmaps are immutable
            // unless asked, and a Canvas on one throws; here every bitmap can be drawn on.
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
        private Bitmap bitmap;
        private SKCanvas canvas;

        public Canvas() { }

        public Canvas(Bitmap bitmap)
        {
            SetBitmap(bitmap);
        }

        public void SetBitmap(Bitmap bitmap)
        {
            canvas?.Dispose();
            this.bitmap = bitmap;
            canvas = bitmap == null ? null : new SKCanvas(bitmap.SKBitmap);
        }

        public int Width => bitmap?.Width ?? 0;

        public int Height => bitmap?.Height ?? 0;

        public int Save() => canvas.Save();

        public void Restore() => canvas.Restore();

        public void Translate(float dx, float dy) => canvas.Translate(dx, dy);

        public void Scale(float sx, float sy) => canvas.Scale(sx, sy);

        public void Rotate(float degrees) => canvas.RotateDegrees(degrees);

        public void Concat(Matrix matrix) => canvas.Concat(matrix.SK);

        /// <summary>
        /// Android's ClipRect overloads answer false when the clip becomes empty; this stub's
        /// always answer true.
        /// </summary>
        public bool ClipRect(Rect rect)
        {
            canvas.ClipRect(rect.ToSKRect());
            return true;
        }

        public bool ClipRect(RectF rect)
        {
            canvas.ClipRect(rect.ToSKRect());
            return true;
        }

        public bool ClipRect(float left, float top, float right, float bottom)
        {
            canvas.ClipRect(new SKRect(left, top, right, bottom));
            return true;
        }

        public void DrawColor(Color color) => canvas.DrawColor(color.ToSKColor());

        public void DrawText(string text, float x, float y, Paint paint)
        {
            canvas.DrawText(text, x, y, SKTextAlign.Left, paint.SKFont, paint.SKPaint);
        }

        public void DrawLine(float startX, float startY, float stopX, float stopY, Paint paint) => canvas.DrawLine(startX, startY, stopX, stopY, paint.SKPaint);

        public void DrawRect(float left, float top, float right, float bottom, Paint paint) => canvas.DrawRect(new SKRect(left, top, right, bottom), paint.SKPaint);

        public void DrawRect(RectF rect, Paint paint) => canvas.DrawRect(rect.ToSKRect(), paint.SKPaint);

        public void DrawRect(Rect rect, Paint paint) => canvas.DrawRect(rect.ToSKRect(), paint.SKPaint);

        public void DrawOval(RectF oval, Paint paint) => canvas.DrawOval(oval.ToSKRect(), paint.SKPaint);

        public void DrawCircle(float cx, float cy, float radius, Paint paint) => canvas.DrawCircle(cx, cy, radius, paint.SKPaint);

        public void DrawPath(Path path, Paint paint) => canvas.DrawPath(path.SKPath, paint.SKPaint);

        /// <summary>A bitmap drawn on its own canvas is copied first, as Android reads it before writing.</summary>
        private SKBitmap Source(Bitmap source) => source == bitmap ? source.SKBitmap.Copy() : source.SKBitmap;

        public void DrawBitmap(Bitmap source, float left, float top, Paint paint)
        {
            var pixels = Source(source);
            canvas.DrawBitmap(pixels, left, top, paint?.SKPaint);
            if (pixels != source.SKBitmap)
                pixels.Dispose();
        }

        public void DrawBitmap(Bitmap source, Rect src, Rect dst, Paint paint) => DrawBitmap(source, src?.ToSKRect(), dst.ToSKRect(), paint);

        public void DrawBitmap(Bitmap source, Rect src, RectF dst, Paint paint) => DrawBitmap(source, src?.ToSKRect(), dst.ToSKRect(), paint);

        private void DrawBitmap(Bitmap source, SKRect? src, SKRect dst, Paint paint)
        {
            var pixels = Source(source);
            canvas.DrawBitmap(pixels, src ?? SKRect.Create(0, 0, pixels.Width, pixels.Height), dst, paint?.SKPaint);
            if (pixels != source.SKBitmap)
                pixels.Dispose();
        }

        public void DrawBitmap(Bitmap source, Matrix matrix, Paint paint)
        {
            canvas.Save();
            canvas.Concat(matrix.SK);
            DrawBitmap(source, 0, 0, paint);
            canvas.Restore();
        }
    }
}

namespace Android.Graphics.Drawables
{
    public abstract class Drawable : Java.Lang.Object
    {
        public Rect Bounds { get; } = new Rect();

        public void SetBounds(int left, int top, int right, int bottom) => Bounds.Set(left, top, right, bottom);

        public virtual int IntrinsicWidth => -1;

        public virtual int IntrinsicHeight => -1;

        public virtual int Alpha { get; set; } = 255;

        public virtual void SetAlpha(int alpha) => Alpha = alpha;

        public virtual Drawable Mutate() => this;

        public abstract void Draw(Canvas canvas);
    }

    public class ColorDrawable : Drawable
    {
        public ColorDrawable() { }

        public ColorDrawable(Color color)
        {
            Color = color;
        }

        public Color Color { get; set; }

        public override void Draw(Canvas canvas)
        {
            // Android modulates the colour by the Alpha set on the drawable; this stub ignores
            // Alpha.
            using var paint = new Paint { Color = Color };
            canvas.DrawRect(Bounds, paint);
        }
    }

    public class LayerDrawable : Drawable
    {
        private readonly Drawable[] layers;

        public LayerDrawable(Drawable[] layers)
        {
            this.layers = layers;
        }

        public int NumberOfLayers => layers.Length;

        public Drawable GetDrawable(int index) => layers[index];

        public override void Draw(Canvas canvas)
        {
            // Android gives each layer the bounds of the LayerDrawable; this stub draws each layer
            // in its own bounds.
            foreach (var layer in layers)
                layer?.Draw(canvas);
        }
    }

    /// <summary>A shape filled with the drawable's paint over its bounds.</summary>
    public class ShapeDrawable : Drawable
    {
        public ShapeDrawable() { }

        public ShapeDrawable(Shapes.Shape shape)
        {
            Shape = shape;
        }

        public Shapes.Shape Shape { get; set; }

        public Paint Paint { get; } = new Paint();

        public override void Draw(Canvas canvas)
        {
            // With no shape, Android fills the bounds as a rectangle with the paint; this stub
            // draws nothing.
            if (Shape == null)
                return;
            Shape.Resize(Bounds.Width(), Bounds.Height());
            canvas.Save();
            canvas.Translate(Bounds.Left, Bounds.Top);
            Shape.Draw(canvas, Paint);
            canvas.Restore();
        }
    }

    public class BitmapDrawable : Drawable
    {
        public BitmapDrawable(Android.Content.Res.Resources res, Bitmap bitmap)
        {
            Bitmap = bitmap;
            if (bitmap != null)
                SetBounds(0, 0, bitmap.Width, bitmap.Height);
        }

        public Bitmap Bitmap { get; }

        public override int IntrinsicWidth => Bitmap?.Width ?? -1;

        public override int IntrinsicHeight => Bitmap?.Height ?? -1;

        public override void Draw(Canvas canvas)
        {
            if (Bitmap == null || Bitmap.IsRecycled)
                return;
            using var paint = new Paint { Alpha = Alpha };
            canvas.DrawBitmap(Bitmap, null, Bounds, paint);
        }
    }
}

namespace Android.Graphics.Drawables.Shapes
{
    public abstract class Shape : Java.Lang.Object
    {
        public float Width { get; private set; }

        public float Height { get; private set; }

        public void Resize(float width, float height)
        {
            Width = width;
            Height = height;
        }

        public abstract void Draw(Canvas canvas, Paint paint);
    }

    public class OvalShape : Shape
    {
        public override void Draw(Canvas canvas, Paint paint) => canvas.DrawOval(new RectF(0, 0, Width, Height), paint);
    }
}
