/*
 * Read-only view of visual objects that wraps, rather than copies, the internally supplied list.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Mivoza.Pdf.Content;

public class PdfVisualObjectCollection : ReadOnlyCollection<PdfVisualObject>
{
    internal PdfVisualObjectCollection(IList<PdfVisualObject> list) : base(list)
    {
    }
}
