/*
 * Tests the page rasterizer in two ways: by rendering whole pages, and by catching what the
 * renderer is handed before it paints. Some pages are written by hand with PdfFile.Page, and the
 * rest are built with the document API and then saved. Every page is reloaded from its saved bytes
 * and rendered in Raw format. Pixels are read at (y * width + x) * bytesPerPixel. Image tests take
 * the first extracted image and read its samples through ImageRenderingSurface. Shading tests
 * replace the GraphicRenderer with a DispatchProxy that records each shading passed to
 * FillShading, then check the mesh and bounds of those shadings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using Mivoza.Pdf.Content;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Rendering;
using Mivoza.Pdf.Rendering.Core;
using Mivoza.Pdf.Rendering.RenderingSurfaces;

using static Mivoza.Pdf.Render.Tests.PdfFile;

namespace Mivoza.Pdf.Render.Tests
{
    public class RasterizerTests
    {
        [Fact]
        public void ImageSurfaceReadsEachSampleFromItsOwnBits()
        {
            // Indexed images: GetPixel and GetSpan give the palette index, then alpha.
            ImageRenderingSurface indexed1 = ImageSurface("/ColorSpace[/Indexed/DeviceRGB 1 <FF0000 0000FF>]/BitsPerComponent 1", 0x5C);
            // 0x5C is 01011100, so the 1-bit samples, high bit first, read 0,1,0,1,1,1,0,0.
            Assert.Equal(new byte[] { 0, 1, 0, 1, 1, 1, 0, 0 }, Pixels(indexed1));
            ImageRenderingSurface indexed4 = ImageSurface("/ColorSpace[/Indexed/DeviceRGB 15 <" + new string('0', 96) + ">]/BitsPerComponent 4", 0x01, 0x23, 0x45, 0x67);
            // Each byte holds two 4-bit samples, high nibble first, so 0x01 0x23 0x45 0x67 gives 0
            // to 7. The 96 zeros give all 16 palette entries of 3 bytes each.
            Assert.Equal(new byte[] { 0, 1, 2, 3, 4, 5, 6, 7 }, Pixels(indexed4));
            ImageRenderingSurface indexed2 = ImageSurface("/ColorSpace[/Indexed/DeviceRGB 3 <FF0000 00FF00 0000FF 000000>]/BitsPerComponent 2", 0x1B, 0xE4);
            // 0x1B (00 01 10 11) and 0xE4 (11 10 01 00) give the 2-bit row 0,1,2,3,3,2,1,0.
            // Reading from x = 3 leaves 3,3,2,1,0.
            Assert.Equal(new byte[] { 3, 3, 2, 1, 0 }, SpanFrom3(indexed2));

            // A 1-bit separation image gives 255 for a set bit.
            ImageRenderingSurface separation = ImageSurface("/ColorSpace[/Separation/Spot/DeviceGray<</FunctionType 2/Domain[0 1]/C0[1]/C1[0]/N 1>>]/BitsPerComponent 1", 0x5C);
            // The bits of 0x5C from x = 3 are 1,1,1,0,0, and each set bit becomes 255.
            Assert.Equal(new byte[] { 255, 255, 255, 0, 0 }, SpanFrom3(separation));
        }

        [Fact]
        public void OverlayOverTranslucentBackdropMultipliesADarkBackdrop()
        {
            PdfFixedDocument document = new PdfFixedDocument();
            PdfPage page = document.Pages.Add();
            PdfExtendedGraphicState overlay = new PdfExtendedGraphicState();
            overlay.BlendMode = PdfBlendMode.Overlay;
            page.Graphics.SetExtendedGraphicState(overlay);
            page.Graphics.DrawRectangle(new PdfBrush(new PdfRgbColor(204, 204, 204)), 100, 100, 100, 100);
            MemoryStream saved = new MemoryStream();
            document.Save(saved);

            // Backdrop gray 100 at alpha 128: its colour is below half, so overlay multiplies.
            // The PDF formula gives (127 * 204 + 128 * 2 * 0.8 * 100) / 255 = 182; screen would give 198.
            PdfRendererSettings settings = new PdfRendererSettings(72, 72);
            // The top byte 0x80 is the backdrop's alpha, 128, and each of the other three bytes is
            // 0x64, gray 100. The value is above int.MaxValue, so it needs unchecked to fit in an
            // int.
            settings.BackgroundColor = unchecked((int)0x80646464);
            MemoryStream image = new MemoryStream();
            // The page is rendered from the saved bytes, so the renderer reads the blend mode as
            // the writer stored it.
            new PdfPageRenderer(new PdfFixedDocument(new MemoryStream(saved.ToArray())).Pages[0]).ConvertPageToImage(image, PdfPageImageFormat.Raw, settings);
            byte[] pixels = image.ToArray();

            // The default page is 612 pt wide, so 612 pixels at 72 dpi. Pixel (150, 150) lies in
            // the rectangle drawn from 100 to 200. The range admits 182 but not the screen result
            // of 198.
            Assert.InRange(pixels[(150 * 612 + 150) * 4], 178, 186);
            // The opaque rectangle composited over the translucent backdrop leaves the pixel fully
            // opaque.
            Assert.Equal(255, pixels[(150 * 612 + 150) * 4 + 3]);
        }

        [Fact]
        public void LatticeShadingPaintsTheBandBetweenItsFirstTwoRows()
        {
            // Two rows of two red vertices over the whole 100 x 100 page: one band, the page.
            byte[] mesh = { 0, 0, 255, 0, 0, 100, 0, 255, 0, 0, 0, 100, 255, 0, 0, 100, 100, 255, 0, 0 };
            // The Decode pair 0 255 maps an 8-bit coordinate to itself, so the vertices at 0 and
            // 100 span the 100 pt page. Colour bytes of 255 decode to 1, which is pure red.
            byte[] pdf = Page(100, "/Sh0 sh", "<</Shading<</Sh0 5 0 R>>>>",
                Stream("/ShadingType 5/ColorSpace/DeviceRGB/BitsPerCoordinate 8/BitsPerComponent 8/VerticesPerRow 2/Decode[0 255 0 255 0 1 0 1 0 1]", Encoding.Latin1.GetString(mesh)));

            MemoryStream image = new MemoryStream();
            // A 100 pt page at 72 dpi gives a 100 × 100 image of four bytes a pixel.
            new PdfPageRenderer(new PdfFixedDocument(new MemoryStream(pdf)).Pages[0]).ConvertPageToImage(72, image, PdfPageImageFormat.Raw);
            byte[] pixels = image.ToArray();

            Assert.Equal(new byte[] { 255, 0, 0 }, new[] { pixels[(50 * 100 + 50) * 4], pixels[(50 * 100 + 50) * 4 + 1], pixels[(50 * 100 + 50) * 4 + 2] });
        }

        [Fact]
        public void GrayAlphaSurfaceRawOutputHoldsTheWholePage()
        {
            PdfFixedDocument document = new PdfFixedDocument();
            PdfPage page = document.Pages.Add();
            page.Width = 100;
            page.Height = 100;
            // The rectangle covers rows 60 to 100, so row 90 is inside it and should be black.
            page.Graphics.DrawRectangle(new PdfBrush(new PdfRgbColor(0, 0, 0)), 0, 60, 100, 40);
            MemoryStream saved = new MemoryStream();
            document.Save(saved);

            // A gray surface's compatible surface holds gray then alpha, two bytes a pixel.
            PdfRenderingSurface surface = new PdfGray8RenderingSurface(100, 100).CreateCompatibleSurface(0, 0, 100, 100);
            MemoryStream image = new MemoryStream();
            new PdfPageRenderer(new PdfFixedDocument(new MemoryStream(saved.ToArray())).Pages[0]).ConvertPageToImage(image, PdfPageImageFormat.Raw, new PdfRendererSettings(72, 72, surface));
            byte[] pixels = image.ToArray();

            // Two bytes a pixel over the whole 100 × 100 page give 20000 bytes. A surface that
            // held only the drawn area would give fewer bytes.
            Assert.Equal(100 * 100 * 2, pixels.Length);
            // The pixel is black gray (0) at full alpha (255).
            Assert.Equal(new byte[] { 0, 255 }, new[] { pixels[(90 * 100 + 50) * 2], pixels[(90 * 100 + 50) * 2 + 1] });
        }

        // An 8 x 1 image with the given dictionary entries and samples, drawn on a page and taken back from it.
        private static ImageRenderingSurface ImageSurface(string entries, params byte[] samples)
        {
            // The cm operator stretches the unit image to 80 × 10 pt. The q and Q operators keep
            // that scaling from outlasting the image.
            byte[] pdf = Page(100, "q 80 0 0 10 0 0 cm /Im0 Do Q", "<</XObject<</Im0 5 0 R>>>>",
                Stream("/Type/XObject/Subtype/Image/Width 8/Height 1" + entries, Encoding.Latin1.GetString(samples)));
            PdfVisualImage image = new PdfContentExtractor(new PdfFixedDocument(new MemoryStream(pdf)).Pages[0]).ExtractImages(true)[0];
            return new ImageRenderingSurface(image, false);
        }

        private static byte[] Pixels(ImageRenderingSurface surface)
        {
            byte[] values = new byte[surface.Width];
            // GetPixel writes the palette index and then alpha, so four bytes are more than each
            // call needs.
            byte[] pixel = new byte[4];
            for (int x = 0; x < surface.Width; x++)
            {
                surface.GetPixel(x, 0, pixel, 0);
                values[x] = pixel[0];
            }
            return values;
        }

        private static byte[] SpanFrom3(ImageRenderingSurface surface)
        {
            // GetSpan writes a value and an alpha for each sample. An 8-wide image read from x = 3
            // gives 5 samples, or 10 bytes.
            byte[] span = new byte[2 * (surface.Width - 3)];
            surface.GetSpan(3, 0, surface.Width - 3, span, 0);
            byte[] values = new byte[surface.Width - 3];
            for (int i = 0; i < values.Length; i++)
                values[i] = span[2 * i];
            return values;
        }

        [Fact]
        public void MeshShadingBoundsTakeInEveryTriangle()
        {
            // Free-form: a flat triangle along the bottom, then a flag 1 vertex at the top right that makes a
            // second triangle; each vertex flag, x, y, r, g, b, in the unit square.
            byte[] freeForm = { 0, 0, 0, 255, 0, 0, 0, 255, 0, 255, 0, 0, 0, 0, 0, 255, 0, 0, 1, 255, 255, 255, 0, 0 };
            // Lattice: two rows of two vertices, x, y, r, g, b, over the unit square.
            byte[] lattice = { 0, 0, 255, 0, 0, 255, 0, 255, 0, 0, 0, 255, 255, 0, 0, 255, 255, 255, 0, 0 };
            // The same checks run over both a free-form (type 4) mesh and a lattice (type 5) mesh.
            foreach (string shading in new[]
            {
                Stream("/ShadingType 4/ColorSpace/DeviceRGB/BitsPerCoordinate 8/BitsPerComponent 8/BitsPerFlag 8/Decode[0 1 0 1 0 1 0 1 0 1]", Encoding.Latin1.GetString(freeForm)),
                Stream("/ShadingType 5/ColorSpace/DeviceRGB/BitsPerCoordinate 8/BitsPerComponent 8/VerticesPerRow 2/Decode[0 1 0 1 0 1 0 1 0 1]", Encoding.Latin1.GetString(lattice)),
            })
            {
                // The matrix scales the unit square to 100 pt. The first free-form triangle is
                // flat at y = 0, so a bound that skipped the triangle made by the flag 1 vertex
                // would end with Y2 = 0, not 100.
                BoundingBox bounds = FilledShadings(Page(100, "/Sh0 sh", "<</Shading<</Sh0 5 0 R>>>>", shading))[0].GetBounds(new PdfMatrix(100, 0, 0, 100, 0, 0));
                Assert.Equal(new[] { 0, 0, 100, 100 }, new[] { bounds.X1, bounds.Y1, bounds.X2, bounds.Y2 });
            }
        }

        [Fact]
        public void ShadingMeshKeepsEveryColourComponentOfItsVertices()
        {
            // A free-form mesh without a Function: one triangle of a red, a green and a blue vertex, each vertex
            // flag, x, y, r, g, b.
            byte[] mesh = { 0, 0, 0, 255, 0, 0, 0, 255, 0, 0, 255, 0, 0, 0, 255, 0, 0, 255 };
            GraphicShading freeForm = FilledShadings(Page(100, "/Sh0 sh", "<</Shading<</Sh0 5 0 R>>>>",
                Stream("/ShadingType 4/ColorSpace/DeviceRGB/BitsPerCoordinate 8/BitsPerComponent 8/BitsPerFlag 8/Decode[0 1 0 1 0 1 0 1 0 1]", Encoding.Latin1.GetString(mesh))))[0];

            // x, y, then the three colour components of each vertex.
            Assert.Equal(3 * 5, freeForm.Mesh.Count);
            // Mesh holds five values a vertex: x, y, r, g, b. Offsets 2, 7 and 12 are therefore
            // the colours of the first, second and third vertex.
            Assert.Equal(new double[] { 1, 0, 0 }, freeForm.Mesh.GetRange(2, 3));
            Assert.Equal(new double[] { 0, 1, 0 }, freeForm.Mesh.GetRange(7, 3));
            Assert.Equal(new double[] { 0, 0, 1 }, freeForm.Mesh.GetRange(12, 3));

            // A function-based shading: its vertices carry the function's colour, here (x, 0.25, 0.5).
            string function = "{pop 0.25 0.5}";
            // The shading is a plain dictionary (object 5), and its function is the stream that
            // follows it (object 6). In the function, pop drops y, so x becomes red, and 0.25 and
            // 0.5 are pushed as green and blue.
            GraphicShading functionBased = FilledShadings(Page(100, "/Sh0 sh", "<</Shading<</Sh0 5 0 R>>>>",
                "<</ShadingType 1/ColorSpace/DeviceRGB/Domain[0 1 0 1]/Function 6 0 R>>",
                Stream("/FunctionType 4/Domain[0 1 0 1]/Range[0 1 0 1 0 1]", function)))[0];

            // The domain is cut into 32 × 32 cells. Each cell gives two triangles of three
            // vertices, and each vertex has five values.
            Assert.Equal(32 * 32 * 6 * 5, functionBased.Mesh.Count);
            Assert.Equal(new double[] { 0, 0, 0, 0.25, 0.5 }, functionBased.Mesh.GetRange(0, 5));
            // The second vertex sits at (1/32, 0), so its red, which is x, is also 1/32.
            Assert.Equal(new double[] { 1 / 32.0, 0, 1 / 32.0, 0.25, 0.5 }, functionBased.Mesh.GetRange(5, 5));

            // The same colours from one function a component.
            string component = "/FunctionType 4/Domain[0 1 0 1]/Range[0 1]";
            // Each component function takes x and y. {pop} leaves x, and {pop pop 0.25} and {pop
            // pop 0.5} replace both inputs with a constant.
            functionBased = FilledShadings(Page(100, "/Sh0 sh", "<</Shading<</Sh0 5 0 R>>>>",
                "<</ShadingType 1/ColorSpace/DeviceRGB/Domain[0 1 0 1]/Function[6 0 R 7 0 R 8 0 R]>>",
                Stream(component, "{pop}"), Stream(component, "{pop pop 0.25}"), Stream(component, "{pop pop 0.5}")))[0];

            Assert.Equal(new double[] { 1 / 32.0, 0, 1 / 32.0, 0.25, 0.5 }, functionBased.Mesh.GetRange(5, 5));
        }

        [Fact]
        public void FreeFormShadingMeshIsPlacedByItsDecodeRanges()
        {
            // An RGB triangle without a Function whose coordinates decode to 0..100: (0, 0), (100, 0), (0, 100); its
            // blue decodes to 0..0.5.
            byte[] mesh = { 0, 0, 0, 255, 0, 0, 0, 255, 0, 0, 255, 0, 0, 0, 255, 0, 0, 255 };
            // An 8-bit coordinate of 255 decodes to 100, and a blue of 255 decodes to 0.5.
            GraphicShading shading = FilledShadings(Page(100, "/Sh0 sh", "<</Shading<</Sh0 5 0 R>>>>",
                Stream("/ShadingType 4/ColorSpace/DeviceRGB/BitsPerCoordinate 8/BitsPerComponent 8/BitsPerFlag 8/Decode[0 100 0 100 0 1 0 1 0 0.5]", Encoding.Latin1.GetString(mesh))))[0];

            // The identity matrix leaves the bounds in the decoded coordinates.
            BoundingBox bounds = shading.GetBounds(new PdfMatrix());
            Assert.Equal(new[] { 0, 0, 100, 100 }, new[] { bounds.X1, bounds.Y1, bounds.X2, bounds.Y2 });
            // Offset 10 is the third vertex: (0, 100), with blue 0.5.
            Assert.Equal(new double[] { 0, 100, 0, 0, 0.5 }, shading.Mesh.GetRange(10, 5));
        }

        // Renders the page through a graphic renderer of the caller's own that keeps the shadings it is given to fill.
        private static List<GraphicShading> FilledShadings(byte[] pdf)
        {
            // The proxy implements IGraphicRenderer by sending each call to
            // ShadingRecorder.Invoke.
            IGraphicRenderer renderer = DispatchProxy.Create<IGraphicRenderer, ShadingRecorder>();
            PdfPageRenderer pageRenderer = new PdfPageRenderer(new PdfFixedDocument(new MemoryStream(pdf)).Pages[0]);
            // The renderer is replaced before rendering, so every fill goes through the recorder.
            // The rendered image itself is discarded.
            pageRenderer.GraphicRenderer = renderer;
            pageRenderer.ConvertPageToImage(72, new MemoryStream(), PdfPageImageFormat.Raw);
            // The proxy object is itself a ShadingRecorder, so its list holds the shadings
            // gathered during the render.
            return ((ShadingRecorder)(object)renderer).Shadings;
        }

        public class ShadingRecorder : DispatchProxy
        {
            internal List<GraphicShading> Shadings = new List<GraphicShading>();

            protected override object Invoke(MethodInfo method, object[] args)
            {
                // The first argument of FillShading is the render node, and its DisplayItem is the
                // shading being filled.
                if (method.Name == nameof(IGraphicRenderer.FillShading))
                    Shadings.Add((GraphicShading)((PdfRenderNode)args[0]).DisplayItem);
                // Properties reach Invoke through their getter methods, which is why the name
                // carries the "get_" prefix.
                if (method.Name == "get_" + nameof(IGraphicRenderer.Capabilities))
                    return new Dictionary<string, string>();
                if (method.Name == nameof(IGraphicRenderer.GetRenderingMatrix))
                    return new PdfMatrix();
                // Every other call gets a default result: a zeroed value for value types, and null
                // for reference types and void.
                return method.ReturnType.IsValueType && method.ReturnType != typeof(void) ? Activator.CreateInstance(method.ReturnType) : null;
            }
        }

        [Fact]
        public void TranslucentWhiteImageOverlaidOnALightRgbSurfaceLightensIt()
        {
            PdfFixedDocument document = new PdfFixedDocument();
            PdfPage page = document.Pages.Add();
            page.Width = 100;
            page.Height = 100;
            page.Graphics.DrawRectangle(new PdfBrush(new PdfRgbColor(200, 200, 200)), 0, 0, 100, 100);
            PdfExtendedGraphicState overlay = new PdfExtendedGraphicState();
            overlay.BlendMode = PdfBlendMode.Overlay;
            overlay.FillAlpha = 0.5;
            page.Graphics.SetExtendedGraphicState(overlay);
            // A single white RGB pixel is stretched over the whole page by DrawImage.
            PdfRawImage white = new PdfRawImage(new MemoryStream(new byte[] { 255, 255, 255 }));
            white.Width = 1;
            white.Height = 1;
            white.BitsPerComponent = 8;
            white.ColorSpace = new PdfRgbColorSpace();
            page.Graphics.DrawImage(white, 0, 0, 100, 100);
            MemoryStream saved = new MemoryStream();
            document.Save(saved);

            // White overlaid on gray 200 is white; at alpha 0.5 the pixel is halfway between, 227.
            MemoryStream image = new MemoryStream();
            // PdfRgbRenderingSurface gives three bytes a pixel and no alpha, hence the index times
            // 3 below.
            new PdfPageRenderer(new PdfFixedDocument(new MemoryStream(saved.ToArray())).Pages[0]).ConvertPageToImage(image, PdfPageImageFormat.Raw, new PdfRendererSettings(72, 72, new PdfRgbRenderingSurface(100, 100)));
            byte[] pixels = image.ToArray();

            // Gray 200 is above half, so overlay screens, and screening with white gives 255. Half
            // alpha then gives (200 + 255) / 2 = 227.5.
            Assert.InRange(pixels[(50 * 100 + 50) * 3], 225, 229);
        }
    }
}
