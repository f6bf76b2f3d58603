using System;

namespace Mivoza.Pdf
{
    /// <summary>
    /// Options for handling page content.
    /// </summary>
    [Flags]
    public enum PdfPageFlags
    {
        None = 0,
        AnalyzeTokens = 1,
        ApplyToolbarValues = 2
    }
}
