#if !NO_RENDERING

#if !NO_NATIVE_TYPE_INFORMATION

using Mivoza.Pdf.Rendering.RenderingSurfaces;
using System.Runtime.CompilerServices;

namespace Mivoza.Pdf.Rendering.Imaging
{
    /// <summary>
    /// Represents base class for quantization filter which converts 8 bit grayscale rendering surface to 
    /// blackwhite rendering surface.
    /// </summary>
    public abstract class PdfBinarizationFilter
    {
        /// <exclude/>
        protected PdfBinarizationFilter()
        {
        }

        /// <exclude/>
        internal virtual void UpdateAspect(PdfByteRenderingSurface sourceConnector, PdfBlackWhiteRenderingSurface destConnector)
        {
        }

        /// <exclude/>
        internal virtual void UpdateAspect(PdfGray8StripRenderingSurface sourceConnector, PdfBlackWhiteStripRenderingSurface destConnector)
        {
        }
    }
}
#endif
#endif
