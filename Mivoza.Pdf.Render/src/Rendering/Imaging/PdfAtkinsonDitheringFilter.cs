#if !NO_RENDERING

using System.Runtime.CompilerServices;
using Mivoza.Pdf.Rendering.RenderingSurfaces;

namespace Mivoza.Pdf.Rendering.Imaging
{
    /// <summary>
    /// Represents error filter which uses Atkinson error filter.
    /// </summary>
    public class PdfAtkinsonDitheringFilter : PdfErrorDiffusionDitheringFilter
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PdfAtkinsonDitheringFilter"/> class.
        /// </summary>
        public PdfAtkinsonDitheringFilter()
            : base(new int[][] { new int[] { 1, 1 }, new int[] { 1, 1, 1 }, new int[] { 1 } })
        {
        }
    }
}
#endif
