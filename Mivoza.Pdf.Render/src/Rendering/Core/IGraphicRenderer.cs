/*
 * Defines what a drawing backend implements: with PdfRenderNode items and a rendering matrix, it
 * strokes, fills and clips paths, and paints shadings, images and patterns. It also manages
 * graphics state, soft masks, groups and Type 3 glyphs on a PdfRenderingSurface that is handed to
 * Init. Several operations come as Begin/End pairs, and the image operations split into a Scale
 * step that returns a GraphicImage and a Render step that takes one. Only the two
 * CreatePreferredSurface overloads and RenderType3Text lack EditorBrowsable(Never), so every other
 * member is hidden from IntelliSense.
 */
using System.Collections.Generic;
using System.ComponentModel;

using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Rendering.Core;
using Mivoza.Pdf.Rendering.RenderingSurfaces;

namespace Mivoza.Pdf.Rendering.Core
{
    public interface IGraphicRenderer
    {
        /// <summary>
        /// Capabilities are exposed as string-to-string pairs, and the interface sets no rule on
        /// which keys appear.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        Dictionary<string, string> Capabilities { get; }

        /// <summary>
        /// Builds a PdfMatrix from four box coordinates and an integer rotation.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        PdfMatrix GetRenderingMatrix(double llx, double lly, double urx, double ury, int rotation);

        PdfRenderingSurface CreatePreferredSurface(int x, int y, int width, int height);

        /// <summary>
        /// This overload also receives an existing int[] buffer along with the placement and size.
        /// </summary>
        PdfRenderingSurface CreatePreferredSurface(int[] surface, int x, int y, int width, int height);

        /// <summary>
        /// Init receives a renderingMatrix and a rotation, which matches the pair that
        /// GetRenderingMatrix returns and takes.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        void Init(PdfRenderingSurface renderingSurface, PdfMatrix renderingMatrix, BoundingBox pageImageBounds, PdfStandardRectangle pageBox, int rotation, double sx, double sy, bool snapRectanglesToGrid);

        [EditorBrowsable(EditorBrowsableState.Never)]
        void Release();

        /// <summary>
        /// Returns the bounds as a double array computed from the path, the graphics state and the
        /// matrix.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        double[] ComputePathBounds(GraphicPath path, PdfGraphicsState gs, PdfMatrix renderingMatrix, bool isStroke);

        [EditorBrowsable(EditorBrowsableState.Never)]
        void StrokePath(PdfRenderNode node, PdfMatrix renderingMatrix);

        [EditorBrowsable(EditorBrowsableState.Never)]
        void ClipStrokePath(PdfRenderNode node, PdfMatrix renderingMatrix);

        [EditorBrowsable(EditorBrowsableState.Never)]
        void FillPath(PdfRenderNode node, PdfMatrix renderingMatrix);

        [EditorBrowsable(EditorBrowsableState.Never)]
        void ClipPath(PdfRenderNode node, PdfMatrix renderingMatrix);

        [EditorBrowsable(EditorBrowsableState.Never)]
        void ApplyClipPath();

        [EditorBrowsable(EditorBrowsableState.Never)]
        void SaveGraphicsState(PdfRenderNode node, PdfMatrix renderingMatrix);

        [EditorBrowsable(EditorBrowsableState.Never)]
        void RestoreGraphicsState(PdfRenderNode node, PdfMatrix renderingMatrix);

        [EditorBrowsable(EditorBrowsableState.Never)]
        void SetBlendMode(PdfRenderNode node);

        [EditorBrowsable(EditorBrowsableState.Never)]
        void FillShading(PdfRenderNode node, PdfMatrix renderingMatrix);

        /// <summary>
        /// ScaleImage, ScaleImageMask and ScaleClipImageMask each return a GraphicImage, which is
        /// the type the matching Render method takes as its image argument.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        GraphicImage ScaleImage(PdfRenderNode node, PdfMatrix renderingMatrix, PdfMatrix imageMatrix);

        [EditorBrowsable(EditorBrowsableState.Never)]
        void PrepareImage(GraphicImage img);

        [EditorBrowsable(EditorBrowsableState.Never)]
        void RenderImage(PdfRenderNode node, GraphicImage img, PdfMatrix renderingMatrix, PdfMatrix imageMatrix);

        [EditorBrowsable(EditorBrowsableState.Never)]
        GraphicImage ScaleClipImageMask(PdfRenderNode node, PdfMatrix renderingMatrix, PdfMatrix imageMatrix);

        [EditorBrowsable(EditorBrowsableState.Never)]
        void RenderClipImageMask(PdfRenderNode node, GraphicImage imgMask, PdfMatrix renderingMatrix, PdfMatrix imageMatrix);

        /// <summary>
        /// Separate image and mask matrices allow the image and the mask to be placed
        /// independently.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        void RenderImageWithMask(PdfRenderNode node, GraphicImage image, GraphicImage mask, PdfMatrix renderingMatrix, PdfMatrix imageMatrix, PdfMatrix maskMatrix);

        [EditorBrowsable(EditorBrowsableState.Never)]
        GraphicImage ScaleImageMask(PdfRenderNode node, PdfMatrix renderingMatrix, PdfMatrix imageMatrix);

        [EditorBrowsable(EditorBrowsableState.Never)]
        void RenderImageMask(PdfRenderNode node, GraphicImage img, PdfMatrix renderingMatrix, PdfMatrix imageMatrix);

        [EditorBrowsable(EditorBrowsableState.Never)]
        void BeginPatternTile(PdfRenderNode node, PdfMatrix renderingMatrix);

        /// <summary>
        /// EndPatternTile and RenderPattern both take a Dictionary&lt;object, object&gt;
        /// renderingCache, so a caller can pass one dictionary to both.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        void EndPatternTile(PdfRenderNode node, Dictionary<object, object> renderingCache);

        [EditorBrowsable(EditorBrowsableState.Never)]
        void RenderPattern(PdfRenderNode node, PdfMatrix renderingMatrix, Dictionary<object, object> renderingCache);

        [EditorBrowsable(EditorBrowsableState.Never)]
        void BeginSoftMask(PdfRenderNode node, double sx, double sy);

        [EditorBrowsable(EditorBrowsableState.Never)]
        void EndSoftMask(PdfRenderNode node);

        [EditorBrowsable(EditorBrowsableState.Never)]
        void SetSoftMask(PdfRenderNode node);

        /// <summary>
        /// One BeginGroup overload reads from a node. The other two take the bbox, soft mask and
        /// blend mode directly, one with sx/sy scale and one without.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        void BeginGroup(PdfRenderNode node, double sx, double sy);

        [EditorBrowsable(EditorBrowsableState.Never)]
        void BeginGroup(double[] bbox, GraphicSoftMask softMask, PdfBlendMode blendMode);

        [EditorBrowsable(EditorBrowsableState.Never)]
        void BeginGroup(double[] bbox, GraphicSoftMask softMask, PdfBlendMode blendMode, double sx, double sy);

        /// <summary>
        /// EndGroup takes no node, only the soft mask and the blend mode.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        void EndGroup(GraphicSoftMask softMask, PdfBlendMode blendMode);

        [EditorBrowsable(EditorBrowsableState.Never)]
        void BeginTransparencyGroup(PdfRenderNode node, double sx, double sy);

        [EditorBrowsable(EditorBrowsableState.Never)]
        void EndTransparencyGroup(PdfRenderNode node);

        void RenderType3Text(PdfRenderNode node, PdfMatrix renderingMatrix);

        /// <summary>
        /// BeginType3Glyph returns an int, while every other Begin method returns void.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        int BeginType3Glyph(PdfRenderNode node, double sx, double sy);

        [EditorBrowsable(EditorBrowsableState.Never)]
        void EndType3Glyph(PdfRenderNode node);
    }

    /// <summary>
    /// Supplies IGraphicRenderer instances through CreateRenderer.
    /// </summary>
    public interface IGraphicRendererFactory
    {
        IGraphicRenderer CreateRenderer();
    }
}
