using System;

namespace Mivoza.Pdf.Content
{
    /// <summary>
    /// Text search options.
    /// </summary>
    [Flags]
    public enum PdfTextSearchOptions
    {
        /// <summary>
        /// This is zero, so it only means CaseSensitiveSearch is absent and cannot be tested as a
        /// flag.
        /// </summary>
        CaseInsensitiveSearch = 0,
        CaseSensitiveSearch = 1,
        WholeWordSearch = 2,
        RegExSearch = 4,
        IgnoreNewLineSpace = 8
    }
}
