using System;

namespace Mivoza.Pdf.Forms
{
    /// <summary>
    /// Field flags (/Ff).
    /// </summary>
    [Flags]
    public enum PdfFieldOptions
    {
        ReadOnly = 1,
        Required = 2,
        /// <summary>
        /// Values are /Ff bit positions, so Combo is 1 &lt;&lt; 17.
        /// </summary>
        Combo = 131072,
        Edit = 262144,
        Sort = 524288,
        DoNotSpellCheck = 4194304,
        CommitOnSelectionChange = 67108864
    }
}
