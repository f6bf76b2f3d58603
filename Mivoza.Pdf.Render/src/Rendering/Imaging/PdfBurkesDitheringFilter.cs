#if !NO_RENDERING

using System.Runtime.CompilerServices;
using Mivoza.Pdf.Rendering.RenderingSurfaces;

namespace Mivoza.Pdf.Rendering.Imaging
{
    /// <summary>
    /// Represents error filter which uses Burkes error filter.
    /// </summary>
   public class PdfBurkesDitheringFilter : PdfErrorDiffusionDitheringFilter
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PdfBurkesDitheringFilter"/> class.
        /// </summary>
        public PdfBurkesDitheringFilter()
            : base(new int[][] { new int[] { 8, 4 }, new int[] { 2, 4, 8, 4, 2 } })
        {
        }
    }
}
#endif
