using System;

namespace Mivoza.Pdf.Redaction
{
    /// <summary>
    /// Specifies the redaction targets.
    /// </summary>
    [Flags]
    public enum PdfContentRedactType
    {
        /// <summary>
        /// Specifies the text redaction..
        /// </summary>
        Text = 0x0001,
        /// <summary>
        /// Specifies the image redaction.
        /// </summary>
        Image = 0x0002
    }
}
