/*
 * Renders small hand-built PDF pages and checks their pixels for mesh shadings, soft masks, blend
 * modes, pattern strokes under a turned matrix, and Type 1 fonts with a seac accent or a hex eexec
 * part. Pages come from PdfFile's Page and Stream, and the resource strings refer to their extra
 * objects as 5 0 R onward. Render turns a page into raw RGBA at 72 dpi, so one pixel is one point
 * on the 200-point page. Pixel reads values back with row 0 at the top, so PDF y becomes row 200 −
 * y. The font tests build Type 1 programs with CharString and Encrypt and measure the glyphs drawn
 * with Ink.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Mivoza.Pdf.Rendering;
using Mivoza.Pdf.Rendering.RenderingSurfaces;

using static Mivoza.Pdf.Render.Tests.PdfFile;

namespace Mivoza.Pdf.Render.Tests
{
    public class PageContentTests
    {
        [Fact]
        public void MeshShadingWith32BitCoordinatesCoversThePage()
        {
            // Two triangles over the left half of the 200 × 200 page: 2^31 is x = 100, the largest 32-bit value y = 200.
            StringBuilder data = new StringBuilder();
            uint half = 0x80000000, top = uint.MaxValue;
            // The triangles (0,0),(half,0),(0,top) and (half,0),(half,top),(0,top) share a
            // diagonal and together fill x 0 to 100 over the full height.
            uint[] corners = { 0, 0, half, 0, 0, top, half, 0, half, top, 0, top };
            for (int i = 0; i < corners.Length; i += 2)
                data.Append(Vertex(corners[i], corners[i + 1], 0, 128, 255));
            byte[] pixels = Render(Page(200, "/Sh1 sh", "<< /Shading << /Sh1 5 0 R >> >>",
                Stream("/ShadingType 4 /ColorSpace /DeviceRGB /BitsPerCoordinate 32 /BitsPerComponent 8 /BitsPerFlag 8 /Decode [0 200 0 200 0 1 0 1 0 1]", data.ToString())));

            Assert.Equal(new byte[] { 0, 128, 255 }, Pixel(pixels, 95, 5));
            Assert.Equal(new byte[] { 0, 128, 255 }, Pixel(pixels, 5, 195));
            // (105, 100) lies just right of the mesh, so it keeps the page's white.
            Assert.Equal(new byte[] { 255, 255, 255 }, Pixel(pixels, 105, 100));
        }

        [Fact]
        public void MeshShadingWithOneFunctionPerComponentGetsEveryComponent()
        {
            StringBuilder data = new StringBuilder();
            // Coordinates 0 and 255 decode to 0 and 200, so the two triangles span the whole page.
            // Each vertex carries flag 0, x, y and one parametric value 255, which decodes to t =
            // 1.
            byte[] corners = { 0, 0, 255, 0, 0, 255, 255, 0, 255, 255, 0, 255 };
            for (int i = 0; i < corners.Length; i += 2)
                data.Append((char)0).Append((char)corners[i]).Append((char)corners[i + 1]).Append((char)255);
            // Each type 2 function yields one component. At t = 1 they give 0, 0.5 and 1, which
            // are the asserted 0, 128 and 255 once scaled to bytes.
            string functions = "[<< /FunctionType 2 /Domain [0 1] /C0 [0] /C1 [0] /N 1 >> << /FunctionType 2 /Domain [0 1] /C0 [0] /C1 [0.5] /N 1 >> << /FunctionType 2 /Domain [0 1] /C0 [0] /C1 [1] /N 1 >>]";
            byte[] pixels = Render(Page(200, "/Sh1 sh", "<< /Shading << /Sh1 5 0 R >> >>",
                Stream("/ShadingType 4 /ColorSpace /DeviceRGB /BitsPerCoordinate 8 /BitsPerComponent 8 /BitsPerFlag 8 /Decode [0 200 0 200 0 1] /Function " + functions, data.ToString())));

            Assert.Equal(new byte[] { 0, 128, 255 }, Pixel(pixels, 100, 100));
        }

        [Fact]
        public void SoftMaskSetAgainUnderAnEmptyClipLeavesTheRestOfThePageDrawn()
        {
            // GS2 sets no mask of its own, so GS1's mask is drawn again, this time under a clip with no area.
            string mask = "0 g 0 0 200 200 re f 1 g 0 0 100 100 re f";
            // The blue fill shows only in the unmasked quadrant. q and Q confine GS2 and its empty
            // clip, and the red square at 40 to 60 drawn after Q must still pass through GS1's
            // mask.
            byte[] pdf = Page(200, "/GS1 gs 0 0 1 rg 0 0 200 200 re f q 0 0 0 0 re W n /GS2 gs Q 1 0 0 rg 40 40 20 20 re f",
                "<< /ExtGState << /GS1 << /SMask << /S /Luminosity /G 5 0 R >> >> /GS2 << /ca 1 >> >> >>",
                Stream("/Type /XObject /Subtype /Form /BBox [0 0 200 200] /Group << /S /Transparency /CS /DeviceGray >>", mask));
            PdfPageRenderer renderer = new PdfPageRenderer(new PdfFixedDocument(new MemoryStream(pdf)).Pages[0]);
            MemoryStream image = new MemoryStream();
            renderer.ConvertPageToImage(72, image, PdfPageImageFormat.Raw);
            byte[] pixels = image.ToArray();

            Assert.Null(renderer.RenderingErrors);
            // (50, 150) is the red square's centre and (20, 180) is blue outside it. (150, 50) is
            // in the upper right, where the mask is zero, so it stays white.
            Assert.Equal(new byte[] { 255, 0, 0 }, Pixel(pixels, 50, 150));
            Assert.Equal(new byte[] { 0, 0, 255 }, Pixel(pixels, 20, 180));
            Assert.Equal(new byte[] { 255, 255, 255 }, Pixel(pixels, 150, 50));
        }

        [Fact]
        public void HardLightEdgesStayBetweenBackdropAndBlend()
        {
            // Hard light of gray 204 over gray 102 gives 194; a partly covered edge pixel lies in between.
            byte[] pdf = Page(200, "0.4 g 0 0 200 200 re f /GS1 gs 0.8 g 10 10 m 190 30 l 10 190 l f", "<< /ExtGState << /GS1 << /BM /HardLight >> >> >>");
            // The same page is rendered once onto a packed ARGB int surface and once onto an RGBA
            // byte surface, and each is then read back pixel by pixel.
            foreach (bool packed in new[] { true, false })
            {
                PdfPageRenderer renderer = new PdfPageRenderer(new PdfFixedDocument(new MemoryStream(pdf)).Pages[0]);
                PdfRenderingSurface surface = packed ? renderer.CreateRenderingSurface<PdfArgbIntRenderingSurface>(72, 72) : renderer.CreateRenderingSurface<PdfRgbaByteRenderingSurface>(72, 72);
                PdfRendererSettings settings = new PdfRendererSettings(72, 72);
                settings.RenderingSurface = surface;
                // The PNG output is thrown away; the pixels come from the surface, which the
                // settings make the renderer draw on.
                renderer.ConvertPageToImage(new MemoryStream(), PdfPageImageFormat.Png, settings);

                byte[] color = new byte[4];
                for (int y = 0; y < 200; y++)
                    for (int x = 0; x < 200; x++)
                    {
                        surface.GetPixel(x, y, color, 0);
                        // Every pixel must lie between backdrop 102 and blend result 194, with one
                        // unit of slack on either side for rounding.
                        Assert.InRange(color[0], 101, 195);
                    }
                // (50, 100) is well inside the triangle, whose right edge crosses that row near x
                // = 111. Source 0.8 is above 0.5, so hard light screens the backdrop with 2 × 0.8
                // − 1 = 0.6. That gives 0.4 + 0.6 − 0.24 = 0.76, which is 194.
                surface.GetPixel(50, 100, color, 0);
                Assert.Equal(194, color[0]);
            }
        }

        [Fact]
        public void MultiplyBlendMultipliesShadingWithBackdrop()
        {
            // Both ends of the axial shading have the same colour, so it paints a flat (0, 0.5, 1)
            // wherever the clip lets it.
            string shading = "<< /ShadingType 2 /ColorSpace /DeviceRGB /Coords [0 0 200 0] /Function << /FunctionType 2 /Domain [0 1] /C0 [0 0.5 1] /C1 [0 0.5 1] /N 1 >> >>";
            // The clip limits the shading to the left half of the yellow page. There, multiply
            // gives (1 × 0, 1 × 0.5, 0 × 1), which is (0, 128, 0); the right half stays yellow.
            byte[] pixels = Render(Page(200, "1 1 0 rg 0 0 200 200 re f /GS1 gs 0 0 100 200 re W n /Sh1 sh",
                "<< /ExtGState << /GS1 << /BM /Multiply >> >> /Shading << /Sh1 5 0 R >> >>", shading));

            Assert.Equal(new byte[] { 0, 128, 0 }, Pixel(pixels, 50, 100));
            Assert.Equal(new byte[] { 255, 255, 0 }, Pixel(pixels, 150, 100));
        }

        [Fact]
        public void PatternStrokeUnderHalfTurnKeepsItsWidth()
        {
            // A 20 pt line stroked with a red shading pattern and a plain blue one, the page content turned by 180°.
            string shading = "<< /ShadingType 2 /ColorSpace /DeviceRGB /Coords [0 0 200 0] /Function << /FunctionType 2 /Domain [0 1] /C0 [1 0 0] /C1 [1 0 0] /N 1 >> >>";
            // The cm maps (x, y) to (200 − x, 200 − y). The red stroke at y = 150 therefore lands
            // on image row 150 and the blue one on image row 50.
            byte[] pixels = Render(Page(200, "-1 0 0 -1 200 200 cm 20 w /Pattern CS /P1 SCN 20 150 m 180 150 l S 0 0 1 RG 20 50 m 180 50 l S",
                "<< /Pattern << /P1 5 0 R >> >>", "<< /PatternType 2 /Shading " + shading + " >>"));

            int red = 0, blue = 0;
            for (int y = 0; y < 200; y++)
            {
                byte[] pixel = Pixel(pixels, 100, y);
                // White has both red and blue at 255, so it counts as neither colour. Both counts
                // must be 20, so the pattern stroke must keep the same 20-unit width under the
                // turned matrix as the plain stroke.
                if (pixel[0] == 255 && pixel[2] == 0)
                    red++;
                if (pixel[2] == 255 && pixel[0] == 0)
                    blue++;
            }
            Assert.Equal(20, blue);
            Assert.Equal(20, red);
        }

        [Fact]
        public void AccentOfType1CompositeGlyphIsPlacedWherePopplerPlacesIt()
        {
            // Aacute = A (a 500-unit box at side bearing 50) + acute (a 100-unit box at side bearing 100),
            // offset 200: the accent starts at 200 + 50 units, 35 pixels in at 100 pt drawn from x = 10.
            Dictionary<string, byte[]> glyphs = new Dictionary<string, byte[]>
            {
                [".notdef"] = CharString(0, 500, "hsbw", "endchar"),
                ["A"] = CharString(50, 600, "hsbw", 0, 0, "rmoveto", 500, "hlineto", 500, "vlineto", -500, "hlineto", "closepath", "endchar"),
                ["acute"] = CharString(100, 300, "hsbw", 0, 600, "rmoveto", 100, "hlineto", 100, "vlineto", -100, "hlineto", "closepath", "endchar"),
                ["Aacute"] = CharString(50, 600, "hsbw", 100, 200, 0, 65, 194, "seac"),
            };
            // lenIV 4 matches the four lead bytes that Encrypt puts before each charstring. RD
            // reads a charstring's raw bytes and ND defines it.
            StringBuilder program = new StringBuilder("dup /Private 8 dict dup begin\n/RD {string currentfile exch readstring pop} executeonly def\n/ND {noaccess def} executeonly def\n/NP {noaccess put} executeonly def\n/lenIV 4 def\n/BlueValues [] def\n/MinFeature {16 16} def\n/password 5839 def\n/Subrs 0 array\nND\n2 index /CharStrings 4 dict dup begin\n");
            foreach (KeyValuePair<string, byte[]> glyph in glyphs)
                program.Append('/').Append(glyph.Key).Append(' ').Append(glyph.Value.Length).Append(" RD ").Append(Encoding.Latin1.GetString(glyph.Value)).Append(" ND\n");
            program.Append("end\nend\nreadonly put\nnoaccess put\ndup /FontName get exch definefont pop\nmark currentfile closefile\n");
            string clear = "%!PS-AdobeFont-1.0: Test 001\n11 dict begin\n/FontInfo 1 dict dup begin end readonly def\n/FontName /Test def\n/PaintType 0 def\n/FontType 1 def\n/FontMatrix [0.001 0 0 0.001 0 0] readonly def\n/Encoding StandardEncoding def\n/FontBBox {0 0 1000 1000} readonly def\ncurrentdict end\ncurrentfile eexec\n";
            // The whole program is eexec-encrypted with key 55665.
            string encrypted = Encoding.Latin1.GetString(Encrypt(Encoding.Latin1.GetBytes(program.ToString()), 55665));
            // The trailer is eight lines of 64 zeros followed by cleartomark. Length1, Length2 and
            // Length3 give the sizes of the clear, encrypted and trailer parts.
            string trailer = new StringBuilder().Insert(0, new string('0', 64) + "\n", 8).Append("cleartomark\n").ToString();
            // The B shown is code 66, which maps through Differences to Aacute. At 100 pt and
            // FontMatrix 0.001 one unit is 0.1 pixel, so the base box (units 0 to 500, baseline y
            // = 20) covers image rows 130 to 180.
            byte[] pixels = Render(Page(200, "BT /F1 100 Tf 10 20 Td (B) Tj ET", "<< /Font << /F1 5 0 R >> >>",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Test /FirstChar 65 /LastChar 66 /Widths [600 600] /Encoding << /Type /Encoding /Differences [65 /A /Aacute] >> /FontDescriptor 6 0 R >>",
                "<< /Type /FontDescriptor /FontName /Test /Flags 32 /FontBBox [0 0 1000 1000] /ItalicAngle 0 /Ascent 1000 /Descent 0 /CapHeight 500 /StemV 80 /FontFile 7 0 R >>",
                Stream("/Length1 " + clear.Length + " /Length2 " + encrypted.Length + " /Length3 " + trailer.Length, clear + encrypted + trailer)));

            // Ink spans of the row through the base box and of the row through the accent box.
            Assert.Equal((15, 64), Ink(pixels, 155));
            // The accent box, units 600 to 700, covers image rows 110 to 120, and its 100-unit
            // width spans ten pixels, 35 to 44.
            Assert.Equal((35, 44), Ink(pixels, 115));
        }

        /// <summary>
        /// Returns the first and last column of row y whose red value is below 128, or (-1, -1)
        /// when the row has no ink.
        /// </summary>
        private static (int, int) Ink(byte[] pixels, int y)
        {
            int first = -1, last = -1;
            for (int x = 0; x < 200; x++)
                if (Pixel(pixels, x, y)[0] < 128)
                {
                    if (first < 0)
                        first = x;
                    last = x;
                }
            return (first, last);
        }

        private static byte[] CharString(params object[] items)
        {
            Dictionary<string, byte[]> operators = new Dictionary<string, byte[]>
            {
                ["hsbw"] = new byte[] { 13 }, ["rmoveto"] = new byte[] { 21 }, ["hlineto"] = new byte[] { 6 }, ["vlineto"] = new byte[] { 7 },
                ["closepath"] = new byte[] { 9 }, ["endchar"] = new byte[] { 14 }, ["seac"] = new byte[] { 12, 6 },
            };
            List<byte> code = new List<byte>();
            foreach (object item in items)
            {
                // Strings become operator bytes. Integers use the Type 1 number encoding: −107 to
                // 107 is one byte v + 139 (50 → 189); 108 to 1131 is two bytes from 247 (500 →
                // 248, 136); −1131 to −108 is two bytes from 251 (−500 → 252, 136).
                if (item is string name)
                    code.AddRange(operators[name]);
                else if ((int)item >= -107 && (int)item <= 107)
                    code.Add((byte)((int)item + 139));
                else if ((int)item > 0)
                    code.AddRange(new[] { (byte)(((int)item - 108) / 256 + 247), (byte)(((int)item - 108) % 256) });
                else
                    code.AddRange(new[] { (byte)((-(int)item - 108) / 256 + 251), (byte)((-(int)item - 108) % 256) });
            }
            // Charstrings are encrypted on their own with key 4330 before they are placed inside
            // the eexec-encrypted program.
            return Encrypt(code.ToArray(), 4330);
        }

        private static byte[] Encrypt(byte[] plain, int key)
        {
            // Type 1 encryption, with four leading zero bytes.
            byte[] cipher = new byte[plain.Length + 4];
            // Each cipher byte is the plain byte XOR the key's high byte, and the key then
            // advances from that cipher byte. The four lead bytes encrypt zeros, so a reader
            // starting from the same key drops them.
            for (int i = 0; i < cipher.Length; i++)
            {
                cipher[i] = (byte)((i < 4 ? 0 : plain[i - 4]) ^ (key >> 8));
                key = ((cipher[i] + key) * 52845 + 22719) & 0xFFFF;
            }
            return cipher;
        }

        private static string Vertex(uint x, uint y, params byte[] color)
        {
            // A vertex is flag byte 0, then x and y as four bytes each with the most significant
            // byte first, then one byte per colour component.
            StringBuilder vertex = new StringBuilder().Append((char)0);
            foreach (uint value in new[] { x, y })
                for (int shift = 24; shift >= 0; shift -= 8)
                    vertex.Append((char)((value >> shift) & 0xFF));
            foreach (byte component in color)
                vertex.Append((char)component);
            return vertex.ToString();
        }

        /// <summary>
        /// The page at 72 dpi, R, G, B, A a pixel, 200 pixels a row from the top left.
        /// </summary>
        private static byte[] Render(byte[] pdf)
        {
            MemoryStream image = new MemoryStream();
            new PdfPageRenderer(new PdfFixedDocument(new MemoryStream(pdf)).Pages[0]).ConvertPageToImage(72, image, PdfPageImageFormat.Raw);
            return image.ToArray();
        }

        private static byte[] Pixel(byte[] pixels, int x, int y)
        {
            // Offset (y × 200 + x) × 4 picks the pixel in the 200-pixel-wide RGBA buffer; alpha is
            // left out.
            return new[] { pixels[(y * 200 + x) * 4], pixels[(y * 200 + x) * 4 + 1], pixels[(y * 200 + x) * 4 + 2] };
        }

        [Fact]
        public void Type1FontWhoseEncryptedPartIsInHexIsDrawn()
        {
            // One glyph, A: a 500-unit box at side bearing 50, 15 to 64 pixels in at 100 pt drawn from x = 10. The
            // eexec part is written as hex digits, 64 to a line, as a PFA file holds it.
            byte[] box = CharString(50, 600, "hsbw", 0, 0, "rmoveto", 500, "hlineto", 500, "vlineto", -500, "hlineto", "closepath", "endchar");
            string program = "dup /Private 8 dict dup begin\n/RD {string currentfile exch readstring pop} executeonly def\n/ND {noaccess def} executeonly def\n/lenIV 4 def\n/Subrs 0 array\nND\n2 index /CharStrings 1 dict dup begin\n/A " + box.Length + " RD " + Encoding.Latin1.GetString(box) + " ND\nend\nend\nreadonly put\nnoaccess put\ndup /FontName get exch definefont pop\nmark currentfile closefile\n";
            string clear = "%!PS-AdobeFont-1.0: Test 001\n11 dict begin\n/FontName /Test def\n/PaintType 0 def\n/FontType 1 def\n/FontMatrix [0.001 0 0 0.001 0 0] readonly def\n/Encoding StandardEncoding def\n/FontBBox {0 0 1000 1000} readonly def\ncurrentdict end\ncurrentfile eexec\n";
            // ToHexString writes two hex digits per byte, and the regex ends each full 64-digit
            // line with a newline. Length2 below counts those newlines too.
            string encrypted = System.Text.RegularExpressions.Regex.Replace(Convert.ToHexString(Encrypt(Encoding.Latin1.GetBytes(program), 55665)), ".{64}", "$0\n");
            string trailer = new StringBuilder().Insert(0, new string('0', 64) + "\n", 8).Append("cleartomark\n").ToString();
            // The font dictionary sets no Encoding, so code 65 is looked up through the font's own
            // StandardEncoding to reach A.
            byte[] pixels = Render(Page(200, "BT /F1 100 Tf 10 20 Td (A) Tj ET", "<< /Font << /F1 5 0 R >> >>",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Test /FirstChar 65 /LastChar 65 /Widths [600] /FontDescriptor 6 0 R >>",
                "<< /Type /FontDescriptor /FontName /Test /Flags 32 /FontBBox [0 0 1000 1000] /ItalicAngle 0 /Ascent 1000 /Descent 0 /CapHeight 500 /StemV 80 /FontFile 7 0 R >>",
                Stream("/Length1 " + clear.Length + " /Length2 " + encrypted.Length + " /Length3 " + trailer.Length, clear + encrypted + trailer)));

            // Row 155 crosses the box, and its ink must span the same columns as in the
            // binary-eexec test.
            Assert.Equal((15, 64), Ink(pixels, 155));
        }
    }
}
