/*
 * Shows an image fetched by file id, optionally inside a grey border. Begin must be awaited before
 * GetSize and DrawElement, because it loads the image through IFileStreamGetter and the page. End
 * drops the image again, so outside that window the element measures as zero size and draws at
 * most its border.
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
    public class ImageElement : BaseElement
    {
        private readonly IFileStreamGetter fileStreamGetter;
        private readonly Guid? fileId;
        private readonly FileExtension fileExtension;
        private bool drawBorder;
        private IImage image;

        private readonly int maxImageWidth = 400;
        private readonly int maxImageHeight = 200;

        public ImageElement(IFileStreamGetter fileStreamGetter, string fileId, FileExtension fileExtension, bool drawBorder = false)
        {
            this.fileStreamGetter = fileStreamGetter;
            // A null or empty id means no image; a non-empty string that is not a Guid makes
            // Guid.Parse throw FormatException here.
            this.fileId = string.IsNullOrEmpty(fileId) ? (Guid?)null : Guid.Parse(fileId);
            this.fileExtension = fileExtension;
            this.drawBorder = drawBorder;
        }

        public override int MarginTop => 4;

        public override void DrawElement(CorePdfGeneratorPage page, RectF rect)
        {
            if (drawBorder)
            {
                page.DrawBox(page.ConvertRectangle(rect), ColorUtils.HexToRGBA("#ccc"));
            }

            if (image != null)
            {
                page.DrawImage(image, page.ConvertRectangle(rect), FieldAlignment.Left, 1);
            }
        }

        public override SizeF GetSize(CorePdfGeneratorPage page, int maxWidth)
        {
            if (image == null)
                return new SizeF();

            // One factor scales both sides: the smaller of fit-to-width, capped at 400, and
            // fit-to-200-height. This keeps the aspect ratio and also enlarges small images: 800
            // by 300 with maxWidth 500 gives min(0.5, 0.667) = 0.5, so 400 by 150.
            float maxImagesSizePortionWidth = (float)Math.Min(maxWidth, maxImageWidth) / (float)image.Width;
            float maxImagesSizePortionHeight = (float)maxImageHeight / (float)image.Height;
            float maxImagesSizePortion = Math.Min((float)maxImagesSizePortionWidth, (float)maxImagesSizePortionHeight);

            return new SizeF(image.Width * maxImagesSizePortion, image.Height * maxImagesSizePortion);
        }

        public override async Task Begin(CorePdfGeneratorPage page)
        {
            if (fileId.HasValue)
            {
                // The stream is disposed as soon as LoadImage returns, so the loaded image must
                // not need to read from it later.
                using (Stream attachmentStream = await fileStreamGetter.GetImageStreamForFile(fileId.Value, fileExtension))
                {
                    image = page.LoadImage(attachmentStream, fileExtension);
                }
            }
        }

        public override void End(CorePdfGeneratorPage page)
        {
            image = null;
        }
    }
}
