using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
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

        [Fact]
        public void ImageIsDrawnWithItsPixels()
        {
            // An 8 × 8 RGB PNG: red top left and bottom right quarters, blue top right and bottom left.
            Func<int, int, byte[]> Pixel = DrawImage(new PdfPngImage(new MemoryStream(Convert.FromBase64String(
                "iVBORw0KGgoAAAANSUhEUgAAAAgAAAAICAIAAABLbSncAAAAGklEQVR4nGP4z8AAR0jM/wxUlEDmoCqimgQA6TA/wXDrFcoAAAAASUVORK5CYII="))));

            Assert.Equal(new byte[] { 255, 0, 0 }, Pixel(120, 120));
            Assert.Equal(new byte[] { 0, 0, 255 }, Pixel(160, 120));
            Assert.Equal(new byte[] { 255, 0, 0 }, Pixel(160, 160));
        }

        [Fact]
        public void PaletteImageWithTransparencyIsDrawnWithItsPixels()
        {
            // An 8 × 8 palette PNG with a tRNS chunk: red top left and bottom right quarters, blue bottom left,
            // transparent top right; drawn as an indexed image with a soft mask.
            Func<int, int, byte[]> Pixel = DrawImage(new PdfPngImage(new MemoryStream(Convert.FromBase64String(
                "iVBORw0KGgoAAAANSUhEUgAAAAgAAAAICAMAAADz0U65AAAACVBMVEX/AAAAAP8A/wCHDR4IAAAAA3RSTlP//wDXyg1BAAAAF0lEQVR42mNgAAImIGDAw2AEAjAPNwMACAgAMf/9RTQAAAAASUVORK5CYII="))));

            Assert.Equal(new byte[] { 255, 0, 0 }, Pixel(120, 120));
            Assert.Equal(new byte[] { 255, 255, 255 }, Pixel(160, 120));
            Assert.Equal(new byte[] { 0, 0, 255 }, Pixel(120, 160));
            Assert.Equal(new byte[] { 255, 0, 0 }, Pixel(160, 160));
        }

        [Fact]
        public void CmykImageIsDrawnWithItsPixels()
        {
            // A 2 × 2 DeviceCMYK image: cyan, magenta / yellow, black. pdftoppm draws 0,172,239 / 236,0,139 /
            // 255,241,0 / 35,31,32.
            PdfRawImage cmyk = new PdfRawImage(new MemoryStream(new byte[] { 255, 0, 0, 0, 0, 255, 0, 0, 0, 0, 255, 0, 0, 0, 0, 255 }));
            cmyk.Width = 2;
            cmyk.Height = 2;
            cmyk.BitsPerComponent = 8;
            cmyk.ColorSpace = new PdfCmykColorSpace();
            Func<int, int, byte[]> Pixel = DrawImage(cmyk);

            Assert.Equal(new byte[] { 0, 173, 239 }, Pixel(120, 120));
            Assert.Equal(new byte[] { 236, 0, 140 }, Pixel(160, 120));
            Assert.Equal(new byte[] { 255, 242, 0 }, Pixel(120, 160));
            Assert.Equal(new byte[] { 35, 31, 32 }, Pixel(160, 160));
        }

        [Fact]
        public void StandardFontTextIsDrawnWherePopplerDrawsIt()
        {
            // Mivoza.Pdf writes standard fonts without a font program: the renderer draws them with its built-in fonts.
            PdfFixedDocument document = new PdfFixedDocument();
            PdfPage page = document.Pages.Add();
            page.Graphics.DrawString("Helvetica words", new PdfStandardFont(PdfStandardFontFace.Helvetica, 24), new PdfBrush(new PdfRgbColor(0, 0, 0)), 50, 50);
            page.Graphics.DrawString("Times words", new PdfStandardFont(PdfStandardFontFace.TimesRoman, 24), new PdfBrush(new PdfRgbColor(0, 0, 0)), 50, 100);
            string pdf = Path.GetTempFileName();
            using (FileStream file = File.Create(pdf))
                document.Save(file);

            MemoryStream image = new MemoryStream();
            new PdfPageRenderer(new PdfFixedDocument(File.OpenRead(pdf)).Pages[0]).ConvertPageToImage(72, image, PdfPageImageFormat.Raw);
            byte[] ours = image.ToArray();
            // poppler's gray page (PGM; the pixels are its last 612 × 792 bytes) and its word boxes, in points = pixels at 72 dpi.
            byte[] theirs = Run("pdftoppm", "-r 72 -gray " + pdf);
            MatchCollection words = Regex.Matches(Encoding.UTF8.GetString(Run("pdftotext", "-bbox " + pdf + " -")),
                "xMin=\"(\\d+)\\S* yMin=\"(\\d+)\\S* xMax=\"(\\d+)\\S* yMax=\"(\\d+)");
            File.Delete(pdf);

            Assert.Equal(4, words.Count);
            foreach (Match word in words)
            {
                double ourInk = 0, theirInk = 0;
                for (int y = int.Parse(word.Groups[2].Value); y <= int.Parse(word.Groups[4].Value); y++)
                    for (int x = int.Parse(word.Groups[1].Value); x <= int.Parse(word.Groups[3].Value); x++)
                    {
                        ourInk += 255 - ours[(y * 612 + x) * 4];
                        theirInk += 255 - theirs[theirs.Length - 612 * 792 + y * 612 + x];
                    }
                Assert.InRange(ourInk, theirInk * 0.95, theirInk * 1.05);
            }
        }

        // Draws the image at 100, 100, 80 × 80 points on a saved and loaded page, renders it at 72 dpi (one pixel a point,
        // from the top left) and returns the R, G, B of a pixel.
        private static Func<int, int, byte[]> DrawImage(PdfImage drawn)
        {
            PdfFixedDocument document = new PdfFixedDocument();
            document.Pages.Add().Graphics.DrawImage(drawn, 100, 100, 80, 80);
            MemoryStream saved = new MemoryStream();
            document.Save(saved);
            PdfFixedDocument loaded = (PdfFixedDocument)PdfDocument.Load(new MemoryStream(saved.ToArray()));

            MemoryStream image = new MemoryStream();
            new PdfPageRenderer(loaded.Pages[0]).ConvertPageToImage(72, image, PdfPageImageFormat.Raw);
            byte[] pixels = image.ToArray();
            return (x, y) => new[] { pixels[(y * 612 + x) * 4], pixels[(y * 612 + x) * 4 + 1], pixels[(y * 612 + x) * 4 + 2] };
        }

        private static byte[] Run(string tool, string arguments)
        {
            Process process = Process.Start(new ProcessStartInfo(tool, arguments) { RedirectStandardOutput = true });
            MemoryStream output = new MemoryStream();
            process.StandardOutput.BaseStream.CopyTo(output);
            process.WaitForExit();
            return output.ToArray();
        }

        [Fact]
        public void PageWithACompositeFontLackingItsEncodingStillRenders()
        {
            // A Type0 font whose Encoding entry is missing: its codes can't be read, so its text is left out, and
            // what the page draws after it is still drawn.
            PdfFixedDocument document = new PdfFixedDocument();
            PdfPage page = document.Pages.Add();
            page.Graphics.DrawString("AA", new PdfUnicodeTrueTypeFont("/usr/share/fonts/truetype/dejavu/DejaVuSans.ttf", 48, true), new PdfBrush(new PdfRgbColor(0, 0, 0)), 50, 50);
            page.Graphics.DrawRectangle(new PdfBrush(new PdfRgbColor(0, 128, 0)), 50, 120, 100, 60);
            MemoryStream saved = new MemoryStream();
            document.Save(saved);
            PdfFixedDocument loaded = (PdfFixedDocument)PdfDocument.Load(new MemoryStream(saved.ToArray()));
            loaded.Pages[0].GetFontResource(new Mivoza.Pdf.Core.Cos.PdfCosName("/F0"))[Mivoza.Pdf.Core.PdfNames.Encoding] = null;

            MemoryStream image = new MemoryStream();
            new PdfPageRenderer(loaded.Pages[0]).ConvertPageToImage(72, image, PdfPageImageFormat.Raw);
            byte[] pixels = image.ToArray();

            Assert.Equal(new byte[] { 0, 128, 0 }, new[] { pixels[(150 * 612 + 100) * 4], pixels[(150 * 612 + 100) * 4 + 1], pixels[(150 * 612 + 100) * 4 + 2] });
        }
    }
}
