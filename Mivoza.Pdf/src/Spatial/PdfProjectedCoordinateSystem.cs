using System;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.Spatial
{
    /// <summary>
    /// Represents a projected coordinate system.
    /// </summary>
    public class PdfProjectedCoordinateSystem : PdfCoordinateSystem
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PdfProjectedCoordinateSystem"/> class.
        /// </summary>
        public PdfProjectedCoordinateSystem()
        {
            // Only the Type entry is set here; all other entries are left to the base class.
            cosCoodinateSystem[PdfNames.Type] = PdfNames.PROJCS;
        }

        /// <summary>
        /// Wraps the given dictionary in place of the base class's own, so edits go to the caller's
        /// dictionary.
        /// </summary>
        internal PdfProjectedCoordinateSystem(PdfCosDictionary cosDictionary)
        {
            this.cosCoodinateSystem = cosDictionary;
        }
    }
}
