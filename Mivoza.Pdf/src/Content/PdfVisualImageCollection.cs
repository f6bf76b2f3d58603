using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Content.Fields;
using Mivoza.Pdf.Forms;
using Mivoza.Pdf.Forms.Fields;
using Mivoza.Pdf.Forms.Layout;
using Mivoza.Pdf.Security;
using Mivoza.Pdf.Printing;
using Mivoza.Pdf.Graphics.Text;


namespace Mivoza.Pdf.Content
{
    /// <summary>
    /// Represents a collection of visual inline images drawn on a PDF document page.
    /// </summary>
    public class PdfVisualImageCollection: ReadOnlyCollection<PdfVisualImage>
    {
        /// <summary>
        /// Wraps the given list without copying it, so later changes to that list show through this
        /// collection.
        /// </summary>
        internal PdfVisualImageCollection(IList <PdfVisualImage> list):base(list)
        {
        }
    }
}
