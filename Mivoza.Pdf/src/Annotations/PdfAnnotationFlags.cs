using System;

namespace Mivoza.Pdf.Annotations
{
    /// <summary>
    /// Annotation flags (/F of an annotation).
    /// </summary>
    [Flags]
    public enum PdfAnnotationFlags
    {
        Print = 4
    }
}
