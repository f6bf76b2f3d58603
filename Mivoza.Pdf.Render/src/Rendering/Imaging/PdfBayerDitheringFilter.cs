#if !NO_RENDERING

using System.Runtime.CompilerServices;
using Mivoza.Pdf.Rendering.RenderingSurfaces;

namespace Mivoza.Pdf.Rendering.Imaging
{
    /// <summary>
    /// Represents ordered filter which uses Bayer dither algorithm.
    /// </summary>
    public class PdfBayerDitheringFilter : PdfOrderedDitheringFilter
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PdfBayerDitheringFilter"/> class.
        /// </summary>
        public PdfBayerDitheringFilter()
            : base(new byte[,] { { 0, 192, 48, 240 }, { 128, 64, 176, 112 }, { 32, 224, 16, 208 }, { 160, 96, 144, 80 } })
        {
        }
    }
}
#endif
