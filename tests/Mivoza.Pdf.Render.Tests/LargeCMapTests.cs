/*
 * Checks that the renderer maps character codes through an embedded CMap to the right CIDs in two
 * edge cases: a value table filled by thousands of single codes, and a range later partly
 * overridden by single codes. Each test saves a reference page drawn with Identity-H, patches the
 * code bytes in its content, and attaches the CMap as the font's Encoding. It then requires the
 * patched page to render byte for byte like the reference.
 */
using System.IO;
using System.Text;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Core.Filters;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Rendering;

namespace Mivoza.Pdf.Render.Tests
{
    public class LargeCMapTests
    {
        [Fact]
        public void CodesPastAFullValueTableKeepTheirCids()
        {
            // "AA" in a Type0 font with Identity-H: the codes are the glyph ids, <00240024>.
            PdfFixedDocument document = new PdfFixedDocument();
            PdfPage page = document.Pages.Add();
            page.Graphics.DrawString("AA", new PdfUnicodeTrueTypeFont("/usr/share/fonts/truetype/dejavu/DejaVuSans.ttf", 48, true), new PdfBrush(new PdfRgbColor(0, 0, 0)), 50, 50);
            MemoryStream saved = new MemoryStream();
            document.Save(saved);
            byte[] reference = saved.ToArray();

            // The same page showing code <8000> twice through an embedded CMap of 32771 single codes whose CIDs
            // never run on (even codes CID 36, the glyph of "A"; odd codes CID 0), so merging them fills the
            // CMap's value table.
            string text = Encoding.Latin1.GetString(reference);
            // Guards the patch below: the codes must appear as plain text in the saved file, or
            // Replace would change nothing and the test would compare the reference with itself.
            Assert.Contains("<00240024>", text);
            // Latin1 maps each byte to one char and back, so the rest of the file survives the
            // round trip. The replacement has the same length, so every byte offset in the file
            // stays where it was.
            PdfFixedDocument cmapped = new PdfFixedDocument(new MemoryStream(Encoding.Latin1.GetBytes(text.Replace("<00240024>", "<80008000>"))));
            StringBuilder cmap = new StringBuilder("/CIDInit /ProcSet findresource begin 12 dict begin begincmap /CMapName /Test-H def\n1 begincodespacerange <0000> <FFFF> endcodespacerange\n32771 begincidchar\n");
            // Codes 0 through 0x8002 make the 32771 entries declared above. 0x8000 is even, so it
            // maps to CID 36 and must draw the same glyph as the reference.
            for (int code = 0; code <= 0x8002; code++)
                cmap.AppendFormat("<{0:X4}> {1}\n", code, code % 2 == 0 ? 36 : 0);
            cmap.Append("endcidchar endcmap CMapName currentdict /CMap defineresource pop end end\n");
            PdfCosStream encoding = new PdfCosStream();
            encoding.SetStreamContent(new MemoryStream(Encoding.ASCII.GetBytes(cmap.ToString())), PdfFilterType.FlateDecode);
            // Replacing /F0's Encoding with this stream makes codes decode through the CMap
            // instead of Identity-H, while the font program and its glyphs stay the same.
            cmapped.Pages[0].GetFontResource(new PdfCosName("/F0"))[PdfNames.Encoding] = encoding;
            saved = new MemoryStream();
            cmapped.Save(saved);

            MemoryStream ours = new MemoryStream();
            // Both documents render the same way, at 72 dpi into raw pixels, so a wrong CID for
            // either code changes the bytes.
            new PdfPageRenderer(new PdfFixedDocument(new MemoryStream(saved.ToArray())).Pages[0]).ConvertPageToImage(72, ours, PdfPageImageFormat.Raw);
            MemoryStream expected = new MemoryStream();
            new PdfPageRenderer(new PdfFixedDocument(new MemoryStream(reference)).Pages[0]).ConvertPageToImage(72, expected, PdfPageImageFormat.Raw);

            Assert.Equal(expected.ToArray(), ours.ToArray());
        }

        [Fact]
        public void CodeOnlyInARangeKeepsItsCidWhenCodesOfThatRangeAreRedefinedAfterIt()
        {
            PdfFixedDocument document = new PdfFixedDocument();
            document.Pages.Add().Graphics.DrawString("AA", new PdfUnicodeTrueTypeFont("/usr/share/fonts/truetype/dejavu/DejaVuSans.ttf", 48, true), new PdfBrush(new PdfRgbColor(0, 0, 0)), 50, 50);
            MemoryStream saved = new MemoryStream();
            document.Save(saved);
            byte[] reference = saved.ToArray();

            // Code <0007> is CID 36 ("A") only through the range <0005>-<0007>; codes 5 and 6 are given CID 0 after it.
            string text = Encoding.Latin1.GetString(reference);
            PdfFixedDocument cmapped = new PdfFixedDocument(new MemoryStream(Encoding.Latin1.GetBytes(text.Replace("<00240024>", "<00070007>"))));
            // The range gives code 5 CID 34, code 6 CID 35 and code 7 CID 36. The cidchar entries
            // after it set codes 5 and 6 to 0, and code 7 must keep 36 from the range.
            string cmap = "/CIDInit /ProcSet findresource begin 12 dict begin begincmap /CMapName /Test-H def\n1 begincodespacerange <0000> <FFFF> endcodespacerange\n"
                + "1 begincidrange <0005> <0007> 34 endcidrange\n2 begincidchar <0005> 0 <0006> 0 endcidchar\nendcmap CMapName currentdict /CMap defineresource pop end end\n";
            PdfCosStream encoding = new PdfCosStream();
            encoding.SetStreamContent(new MemoryStream(Encoding.ASCII.GetBytes(cmap)), PdfFilterType.FlateDecode);
            cmapped.Pages[0].GetFontResource(new PdfCosName("/F0"))[PdfNames.Encoding] = encoding;
            saved = new MemoryStream();
            cmapped.Save(saved);

            MemoryStream ours = new MemoryStream();
            new PdfPageRenderer(new PdfFixedDocument(new MemoryStream(saved.ToArray())).Pages[0]).ConvertPageToImage(72, ours, PdfPageImageFormat.Raw);
            MemoryStream expected = new MemoryStream();
            new PdfPageRenderer(new PdfFixedDocument(new MemoryStream(reference)).Pages[0]).ConvertPageToImage(72, expected, PdfPageImageFormat.Raw);

            Assert.Equal(expected.ToArray(), ours.ToArray());
        }
    }
}
