/*
 * Reads image field values, maps file paths to an image format and fits an image into a target
 * rectangle. Fitting only shrinks, keeping the aspect ratio, then places the image at the
 * rectangle's origin, centre or bottom edge.
 */
using DrabeRia.Common.PdfGenerator.Core.Enums;
using DrabeRia.Common.PdfGenerator.Core.Models;
using Newtonsoft.Json;
using System;
using System.IO;

namespace DrabeRia.Common.PdfGenerator.Core.Utilities
{
    public class ImageHelper
    {
        public static ImageValue GetImageValue(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return null;
            }

            //compatibility to previous working formats 
            if (Guid.TryParse(value, out Guid guid))
            {
                // A bare GUID is accepted as an attachment id and written back in Guid's standard
                // hyphenated form.
                return new ImageValue()
                {
                    AttachmentId = guid.ToString()
                };
            }

            return JsonConvert.DeserializeObject<ImageValue>(value);
        }

        public static FileExtension GetFileExtension(string path)
        {
            string fileExtension = Path.GetExtension(path).TrimStart('.');
            if (fileExtension.Equals("jpeg", StringComparison.CurrentCultureIgnoreCase) || fileExtension.Equals("jpg", StringComparison.CurrentCultureIgnoreCase))
                return FileExtension.Jpeg;
            else
                if (fileExtension.Equals("png", StringComparison.CurrentCultureIgnoreCase))
                return FileExtension.Png;

            // Any extension other than jpg, jpeg or png, including none, is treated as JPEG.
            return FileExtension.Jpeg;
        }

        public static RectF CalculateImageCoordinates(SizeF imageSize, RectF rect, FieldAlignment alignment, bool calculateYFromBottom = false)
        {
            float imgRatio = imageSize.W / imageSize.H;
            float widthAdjustment = imageSize.W / rect.W;
            float heightAdjustment = imageSize.H / rect.H;
            float newHeight;
            float newWidth;

            // Images that already fit are kept at their own size and never enlarged.
            if (imageSize.H > rect.H || imageSize.W > rect.W)
            {
                // The side that overshoots by the larger factor is pinned to the rectangle: a
                // 400x200 image in a 100x100 box gives factors 4 and 2, so width becomes 100 and
                // height 100 / 2 = 50.
                if (widthAdjustment > heightAdjustment)
                {
                    newWidth = rect.W;
                    newHeight = Math.Min(newWidth / imgRatio, rect.H);
                }
                else
                {
                    newHeight = rect.H;
                    newWidth = Math.Min(newHeight * imgRatio, rect.W);
                }
            }
            else
            {
                newWidth = imageSize.W;
                newHeight = imageSize.H;
            }

            var newX = rect.X;
            var newY = rect.Y;

            if (alignment == FieldAlignment.Center)
            {
                // Centring that example leaves X unchanged and gives Y + (100 - 50) / 2 = Y + 25;
                // Math.Max keeps the position from moving before the rectangle's origin.
                newX = Math.Max(newX, (newX + (rect.W - newWidth) / 2));
                newY = Math.Max(newY, (newY + ((rect.H - newHeight) / 2)));
            }
            else if (calculateYFromBottom)
            {
                // Only reached when not centring: aligns the image's bottom with the rectangle's
                // bottom, Y + 50 in the example.
                newY = newY + (rect.H - newHeight);
            }

            return new RectF(newX, newY, newWidth, newHeight);
        }
    }


    public class ImageValue
    {
        public string AttachmentId { get; set; }
        public string FileId { get; set; }
    }
}
