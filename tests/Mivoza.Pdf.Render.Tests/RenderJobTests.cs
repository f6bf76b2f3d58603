using System.IO;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Rendering;

namespace Mivoza.Pdf.Render.Tests
{
    public class RenderJobTests
    {
        [Fact]
        public void PageRendersToPixels()
        {
            PdfFixedDocument document = new PdfFixedDocument();
            PdfPage page = document.Pages.Add();
            page.Graphics.DrawRectangle(new PdfPen(new PdfRgbColor(255, 0, 0), 4), new PdfBrush(new PdfRgbColor(0, 128, 0)), 50, 120, 100, 60);
            page.Graphics.DrawString("Hello", new PdfStandardFont(PdfStandardFontFace.Helvetica, 24), new PdfBrush(new PdfRgbColor(0, 0, 0)), 50, 50);
            MemoryStream saved = new MemoryStream();
            document.Save(saved);
            PdfFixedDocument loaded = (PdfFixedDocument)PdfDocument.Load(new MemoryStream(saved.ToArray()));

            // 72 dpi: one pixel a point, from the top left of the page; Raw gives R, G, B, A a pixel.
            MemoryStream image = new MemoryStream();
            PdfSize size = new PdfPageRenderer(loaded.Pages[0]).ConvertPageToImage(72, image, PdfPageImageFormat.Raw);
            byte[] pixels = image.ToArray();
            byte[] Pixel(int x, int y) => new[] { pixels[(y * 612 + x) * 4], pixels[(y * 612 + x) * 4 + 1], pixels[(y * 612 + x) * 4 + 2] };

            Assert.Equal(612, size.Width);
            Assert.Equal(new byte[] { 0, 128, 0 }, Pixel(100, 150));
            // The border is painted over the fill: its inner half is red too.
            Assert.Equal(new byte[] { 255, 0, 0 }, Pixel(51, 150));
            Assert.Equal(new byte[] { 255, 255, 255 }, Pixel(46, 150));
            Assert.Equal(new byte[] { 255, 255, 255 }, Pixel(300, 400));
        }
    }
}
