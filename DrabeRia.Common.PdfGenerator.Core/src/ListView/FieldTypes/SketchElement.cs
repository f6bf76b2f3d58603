/*
 * Shows a sketch made of a JPEG background with a PNG drawing laid over it, both fetched by file
 * id. Begin awaits both loads, background first, and End releases them, so sizing and drawing see
 * the images only between those calls. Without a background, a grey border is drawn instead. The
 * background uses the configured alignment, while the drawing is always placed left-aligned.
 */
using DrabeRia.Common.PdfGenerator.Core.Enums;
using DrabeRia.Common.PdfGenerator.Core.Interfaces;
using DrabeRia.Common.PdfGenerator.Core.Models;
using DrabeRia.Common.PdfGenerator.Core.Utilities;
using System;
using System.IO;
using System.Threading.Tasks;

namespace DrabeRia.Common.PdfGenerator.Core.ListView.FieldTypes
{
    public class SketchElement : BaseElement
    {
        private readonly IFileStreamGetter fileStreamGetter;
        private readonly Guid? drawingFileId;
        private readonly Guid? backgroundFileId;
        private readonly FieldAlignment alignment;
        private IImage backgroundImage;
        private IImage drawingImage;

        private readonly int maxImageWidth = 400;
        private readonly int maxImageHeight = 200;

        public SketchElement(IFileStreamGetter fileStreamGetter, string drawingFileId, string backgroundFileId, FieldAlignment alignment)
        {
            this.fileStreamGetter = fileStreamGetter;
            // A null or empty id skips that layer; a malformed id makes Guid.Parse throw here.
            this.drawingFileId = string.IsNullOrEmpty(drawingFileId) ? (Guid?)null : Guid.Parse(drawingFileId);
            this.backgroundFileId = string.IsNullOrEmpty(backgroundFileId) ? (Guid?)null : Guid.Parse(backgroundFileId);
            this.alignment = alignment;
        }

        public override int MarginTop => 4;

        public override void DrawElement(CorePdfGeneratorPage page, RectF rect)
        {
            if (backgroundImage != null)
            {
                page.DrawImage(backgroundImage, page.ConvertRectangle(rect), alignment, 1);
            }
            else
            {
                page.DrawBox(page.ConvertRectangle(rect), ColorUtils.HexToRGBA("#ccc"));
            }

            if (drawingImage != null)
            {
                page.DrawImage(drawingImage, page.ConvertRectangle(rect), FieldAlignment.Left, 1);
            }
        }

        public override SizeF GetSize(CorePdfGeneratorPage page, int maxWidth)
        {
            // With neither image loaded, the element takes no space.
            if (backgroundImage == null && drawingImage == null)
                return new SizeF();

            // The drawing's dimensions take precedence over the background's, so the box is sized
            // to the drawing whenever one was loaded.
            var height = drawingImage != null ? drawingImage.Height : backgroundImage.Height;
            var width = drawingImage != null ? drawingImage.Width : backgroundImage.Width;

            // Same fit rule as the other image elements: 1000 by 500 with maxWidth 300 gives
            // min(300/1000, 200/500) = min(0.3, 0.4) = 0.3, so 300 by 150.
            float maxImagesSizePortionWidth = (float)Math.Min(maxWidth, maxImageWidth) / (float)width;
            float maxImagesSizePortionHeight = (float)maxImageHeight / (float)height;
            float maxImagesSizePortion = Math.Min((float)maxImagesSizePortionWidth, (float)maxImagesSizePortionHeight);

            return new SizeF(width * maxImagesSizePortion, height * maxImagesSizePortion);
        }

        public override async Task Begin(CorePdfGeneratorPage page)
        {
            if (backgroundFileId.HasValue)
            {
                // The background is always requested and decoded as Jpeg and the drawing as Png;
                // each stream is disposed once LoadImage returns.
                using (Stream attachmentStream = await fileStreamGetter.GetImageStreamForFile(backgroundFileId.Value, FileExtension.Jpeg))
                {
                    backgroundImage = page.LoadImage(attachmentStream, FileExtension.Jpeg);
                }
            }

            if (drawingFileId.HasValue)
            {
                using (Stream attachmentStream = await fileStreamGetter.GetImageStreamForFile(drawingFileId.Value, FileExtension.Png))
                {
                    drawingImage = page.LoadImage(attachmentStream, FileExtension.Png);
                }
            }
        }

        public override void End(CorePdfGeneratorPage page)
        {
            backgroundImage = null;
            drawingImage = null;
        }
    }
}
