using DrabeRia.Common.PdfGenerator.Core;
using DrabeRia.Common.PdfGenerator.Core.Enums;
using DrabeRia.Common.PdfGenerator.Core.Models;
using DrabeRia.Common.PdfGenerator.Core.Utilities;
using Mivoza.Pdf;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Graphics.Text;
using System;
using System.Collections.Generic;
using System.IO;

namespace DrabeRia.Common.PdfGenerator.Mivoza
{
    /// <summary>
    /// One page drawn through its Mivoza page graphics. Those start at the top-left corner of the
    /// visible box (the crop box, else the media box), turned with the page rotation, and Y grows
    /// downwards. So no Y flip is needed, and both boxes are given from the visible box's corner,
    /// which leaves Offset at zero.
    /// </summary>
    public class PdfGeneratorPage : CorePdfGeneratorPage
    {
        private PdfPage page;

        public PdfGeneratorPage(PdfPage page)
        {
            this.page = page;
        }

        public override RectF MediaBox { get { return ToRectF(page.MediaBox); } }
        public override RectF CropBox { get { return ToRectF(VisibleBox); } }
        public override bool CalculateYFromBottom { get { return false; } }
        public override CropBoxDrawOrigin CropBoxDrawOrigin { get { return CropBoxDrawOrigin.Original; } }
        public override int Rotation { get { return page.Rotation; } }

        private PdfStandardRectangle VisibleBox { get { return page.CropBox ?? page.MediaBox; } }

        private RectF ToRectF(PdfStandardRectangle box)
        {
            return new RectF((float)(box.LLX - VisibleBox.LLX), (float)(box.LLY - VisibleBox.LLY), (float)box.Width, (float)box.Height);
        }

        /// <summary>
        /// Lines are wrapped to the rectangle's width and each sits in its own lineHeight slot,
        /// as CSS line-height does in the form view.
        /// </summary>
        public override void DrawTextArea(RectF rect, RgbaColor color, FieldAlignment alignment, string text, float fontSize, string fontName, bool bold, float lineHeight, bool drawDebugElements = false)
        {
            PdfStandardFont font = CreateFont(fontName, fontSize, bold);
            PdfTextLineCollection lines = PdfTextEngine.WrapString(text, font, rect.W);
            for (int i = 0; i < lines.Count; i++)
            {
                DrawTextLine(new RectF(rect.X, rect.Y + i * lineHeight, rect.W, lineHeight), color, alignment, lines[i].Text, font, drawDebugElements);
            }
        }

        public override void DrawTextBox(RectF rect, RgbaColor color, FieldAlignment alignment, string text, float fontSize, string fontName, bool bold, bool drawDebugElements = false)
        {
            DrawTextLine(rect, color, alignment, text, CreateFont(fontName, fontSize, bold), drawDebugElements);
        }

        /// <summary>
        /// One unwrapped line, placed in the rectangle by the alignment and centred vertically.
        /// The debug box outlines the measured text.
        /// </summary>
        private void DrawTextLine(RectF rect, RgbaColor color, FieldAlignment alignment, string text, PdfStandardFont font, bool drawDebugElements)
        {
            PdfSize size = PdfTextEngine.MeasureString(text, font);
            float x = rect.X;
            if (alignment == FieldAlignment.Center)
            {
                x += (rect.W - (float)size.Width) / 2;
            }
            else if (alignment == FieldAlignment.Right)
            {
                x += rect.W - (float)size.Width;
            }

            PdfStringLayoutOptions layout = new PdfStringLayoutOptions();
            layout.X = x;
            layout.Y = rect.Y + rect.H / 2;
            layout.HorizontalAlign = PdfStringHorizontalAlign.Left;
            layout.VerticalAlign = PdfStringVerticalAlign.Middle;
            PdfStringAppearanceOptions appearance = new PdfStringAppearanceOptions(font, null, new PdfBrush(ToRgbColor(color)));
            WithAlpha(color, color, () => page.Graphics.DrawString(text, appearance, layout));

            if (drawDebugElements)
            {
                DrawBox(new RectF(x, rect.Y + (rect.H - (float)size.Height) / 2, (float)size.Width, (float)size.Height), Constants.COLOR_DEBUG_DARK);
            }
        }

        public override void DrawOval(RectF rect, RgbaColor strokeColor)
        {
            WithAlpha(strokeColor, strokeColor, () => page.Graphics.DrawEllipse(CreatePen(strokeColor, 1), rect.X, rect.Y, rect.W, rect.H));
        }

        public override void DrawFilledOval(RectF rect, RgbaColor strokeColor, RgbaColor fillColor)
        {
            WithAlpha(strokeColor, fillColor, () => page.Graphics.DrawEllipse(CreatePen(strokeColor, 1), new PdfBrush(ToRgbColor(fillColor)), rect.X, rect.Y, rect.W, rect.H));
        }

        /// <summary>
        /// One open polyline through all the points.
        /// </summary>
        public override void DrawLine(List<PointF> points, RgbaColor color, int thickness)
        {
            PdfPath path = new PdfPath();
            path.StartSubpath(points[0].X, points[0].Y);
            for (int i = 1; i < points.Count; i++)
            {
                path.AddLineTo(points[i].X, points[i].Y);
            }
            WithAlpha(color, color, () => page.Graphics.DrawPath(CreatePen(color, thickness), path));
        }

        /// <summary>
        /// The image keeps its aspect ratio at its own size times scale, shrunk to fit the
        /// rectangle when larger.
        /// </summary>
        public override void DrawImage(IImage image, RectF rect, FieldAlignment alignment, float scale = 1.0f)
        {
            RectF imageRect = ImageHelper.CalculateImageCoordinates(new SizeF(image.Width * scale, image.Height * scale), rect, alignment, CalculateYFromBottom);
            page.Graphics.DrawImage(((PdfGeneratorImage)image).Image, imageRect.X, imageRect.Y, imageRect.W, imageRect.H);
        }

        /// <summary>
        /// A missing file comes as a null stream and gives no image. An unknown extension lets
        /// the library tell the format from the data.
        /// </summary>
        public override IImage LoadImage(Stream stream, FileExtension fileExtension)
        {
            if (stream == null)
            {
                return null;
            }

            switch (fileExtension)
            {
                case FileExtension.Png:
                    return new PdfGeneratorImage(new PdfPngImage(stream));
                case FileExtension.Jpeg:
                    return new PdfGeneratorImage(new PdfJpegImage(stream));
                default:
                    return new PdfGeneratorImage(PdfImage.Load(stream));
            }
        }

        public override SizeF MeasureText(int maxWidth, string text, float fontSize, string fontName, bool bold, float lineHeight)
        {
            PdfTextLineCollection lines = PdfTextEngine.WrapString(text, CreateFont(fontName, fontSize, bold), maxWidth);
            float width = 0;
            foreach (var line in lines)
            {
                width = Math.Max(width, (float)line.Rectangle.Width);
            }
            return new SizeF(width, lines.Count * lineHeight);
        }

        /// <summary>
        /// The page stays in the form's document, which owns it.
        /// </summary>
        public override void Dispose()
        {
            page = null;
        }

        /// <summary>
        /// Only the standard 14 fonts are at hand, so a template font is matched by family: names
        /// with "times" or "courier" get those faces, all others (Verdana, Arial, helvetica)
        /// Helvetica.
        /// </summary>
        private static PdfStandardFont CreateFont(string fontName, float fontSize, bool bold)
        {
            string name = (fontName ?? "").ToLowerInvariant();
            PdfStandardFontFace face = bold ? PdfStandardFontFace.HelveticaBold : PdfStandardFontFace.Helvetica;
            if (name.Contains("times"))
            {
                face = bold ? PdfStandardFontFace.TimesRomanBold : PdfStandardFontFace.TimesRoman;
            }
            else if (name.Contains("courier"))
            {
                face = bold ? PdfStandardFontFace.CourierBold : PdfStandardFontFace.Courier;
            }
            return new PdfStandardFont(face, fontSize);
        }

        /// <summary>
        /// Round caps and joins keep the short strokes of a signature joined smoothly.
        /// </summary>
        private static PdfPen CreatePen(RgbaColor color, double width)
        {
            PdfPen pen = new PdfPen(ToRgbColor(color), width);
            pen.LineCap = PdfLineCap.Round;
            pen.LineJoin = PdfLineJoin.Round;
            return pen;
        }

        private static PdfRgbColor ToRgbColor(RgbaColor color)
        {
            return new PdfRgbColor(color.R, color.G, color.B);
        }

        /// <summary>
        /// PDF colours have no alpha, so a see-through colour is drawn inside a saved graphics
        /// state with an extended graphic state that sets the stroke and fill opacity.
        /// </summary>
        private void WithAlpha(RgbaColor strokeColor, RgbaColor fillColor, Action draw)
        {
            if (strokeColor.A == 255 && fillColor.A == 255)
            {
                draw();
                return;
            }

            PdfExtendedGraphicState state = new PdfExtendedGraphicState();
            state.StrokeAlpha = ColorUtils.GetColorAlpha(strokeColor);
            state.FillAlpha = ColorUtils.GetColorAlpha(fillColor);
            page.Graphics.SaveGraphicsState();
            page.Graphics.SetExtendedGraphicState(state);
            draw();
            page.Graphics.RestoreGraphicsState();
        }
    }
}
