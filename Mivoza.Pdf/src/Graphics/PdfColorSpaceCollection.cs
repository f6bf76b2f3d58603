using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Mivoza.Pdf.Graphics
{
    /// <summary>
    /// Represents collection of <see cref="PdfColorSpace"/> objects.
    /// </summary>
    public class PdfColorSpaceCollection : ReadOnlyCollection<PdfColorSpace>
    {

        /// <summary>
        /// Read-only view over the list that is passed in; it is not copied, so later changes to
        /// that list show through.
        /// </summary>
        internal PdfColorSpaceCollection(IList<PdfColorSpace> colorSpaces)
            : base(colorSpaces)
        {

        }
    }
}
