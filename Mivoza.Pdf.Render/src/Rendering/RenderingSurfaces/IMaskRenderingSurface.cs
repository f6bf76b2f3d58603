/*
 * Describes a mask surface that exposes its bitmap as an untyped object with bounds. Extract,
 * Expand, Merge and Union each return an IMaskRenderingSurface, so these calls can be chained.
 * GetMaskLine gives a row's bytes, and Adjust and ApplyTransferFunction take an alpha byte or a
 * PdfFunction.
 */
using Mivoza.Pdf.PdfFunctions;
using Mivoza.Pdf.Rendering.Core;

namespace Mivoza.Pdf.Rendering.RenderingSurfaces
{
    public interface IMaskRenderingSurface
    {
        object MaskBitmap { get; }

        BoundingBox MaskBounds { get; }

        IMaskRenderingSurface Extract(BoundingBox extractBounds);

        IMaskRenderingSurface Expand(BoundingBox expandBounds);

        IMaskRenderingSurface Merge(IMaskRenderingSurface topMask, BoundingBox mergeBounds);

        IMaskRenderingSurface Merge(IMaskRenderingSurface topMask, IMaskRenderingSurface mergedMask, BoundingBox mergeBounds);

        IMaskRenderingSurface Union(IMaskRenderingSurface mask1, IMaskRenderingSurface mask2);

        int GetIndexForPixel(int x, int y, int xOrigin, int yOrigin, int width);

        byte[] GetMaskLine(int y, int yOrigin);

        void Adjust(byte alpha);

        void ApplyTransferFunction(PdfFunction transferFunction);

        object GetMaskRenderer();
    }
}
