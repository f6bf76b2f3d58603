using DrabeRia.Common.PdfGenerator.Core.Models;
using Mivoza.Pdf.Graphics;

namespace DrabeRia.Common.PdfGenerator.Mivoza
{
    /// <summary>
    /// A loaded Mivoza image. The size is the logical one, with a JPEG's orientation applied,
    /// because that is how DrawImage lays it on the page.
    /// </summary>
    public class PdfGeneratorImage : IImage
    {
        public PdfGeneratorImage(PdfImage image)
        {
            Image = image;
        }

        public PdfImage Image { get; }

        public int Width { get { return Image.LogicalWidth; } }
        public int Height { get { return Image.LogicalHeight; } }
    }
}
