/*
 * Declares callback signatures for rendering work: filling or stroking paths, drawing images and
 * shadings, rendering form XObjects, and acting on the graphics state alone. Two lower-level
 * signatures copy pixel data between rendering surfaces using offsets, widths, an alpha value and
 * color bytes. One signature maps a double to a double, and one takes no arguments.
 */
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Errors;
using Mivoza.Pdf.Rendering;
using Mivoza.Pdf.Rendering.Core;
using Mivoza.Pdf.Rendering.RenderingSurfaces;
namespace Mivoza.Pdf.Render.NetStandard
{
    /// <summary>
    /// The fill mode and text flag let one callback handle both ordinary and text paths.
    /// </summary>
    internal delegate void BookmarkConverter(GraphicPath path, PdfRenderingGraphicsState gs, PdfFillMode fillMode, bool isTextPath);
    
    internal delegate void SelectionCollection();
    
    internal delegate void EmulatorTable(GraphicImage img, PdfRenderingGraphicsState gs);

    internal delegate void GroupSerializer(GraphicPath path, PdfRenderingGraphicsState gs);

    internal delegate void DatabaseLoader(PdfRenderingGraphicsState gs);

    internal delegate void DiskCollection(GraphicShading sh, PdfRenderingGraphicsState gs);

    internal delegate void TemplateCollection(
        PdfRenderingSurface dst,
        int dstX,
        int dstY,
        PdfRenderingSurface src,
        int u, int v,
        int fa,
        int fb,
        int w,
        int alpha,
        byte[] color,
        int colorOffset,
        bool isHorizontal
        );

    internal delegate void SymbolTree(int[] dst, int dstIndex, PdfRenderingSurface src, int srcIndex, ControlSettings weights);

    internal delegate double RegistryDesigner(double d);

    internal delegate void NetworkStack(PdfCosStream formXObject, PdfRenderingGraphicsState gs);

    internal delegate void PartitionStack(PdfRenderingGraphicsState gs);
}
