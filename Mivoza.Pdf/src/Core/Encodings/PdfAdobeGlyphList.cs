/*
 * Declares one part of a partial class holding a static string-to-char dictionary, and suppresses
 * missing-XML-comment warnings.
 */
#pragma warning disable CS1591

using System.Collections.Generic;
using System.ComponentModel;

namespace Mivoza.Pdf.Core.Encodings
{
    /// <summary>
    /// http://partners.adobe.com/public/developer/en/opentype/glyphlist.txt
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public partial class PdfAdobeGlyphList
    {
        /// <summary>
        /// Starts as null and, being static, is shared across the whole class rather than held per
        /// instance.
        /// </summary>
        private static Dictionary<string, char> lastVariable = null;
    }

}
