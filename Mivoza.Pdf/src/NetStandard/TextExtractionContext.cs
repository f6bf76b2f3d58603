using Mivoza.Pdf.Content;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Graphics.Operators;

namespace Mivoza.Pdf.NetStandard;

/// <summary>
/// Represents a text extraction context with two additional flags.
/// </summary>
internal class TextExtractionContext : ActivityList
{
    internal TextExtractionContext(Mivoza.Pdf.Core.Cos.PdfCosDictionary resources) : base(resources)
    {
    }

    /// <summary>
    /// Gets or sets the first flag. Default value is False.
    /// </summary>
    internal bool IncludeInvisibleText
    {
        get
        {
            return includeInvisibleText;
        }
        set
        {
            includeInvisibleText = value;
        }
    }

    /// <summary>
    /// Gets or sets the second flag. Default value is False.
    /// </summary>
    internal bool IncludeClippingText
    {
        get
        {
            return includeClippingText;
        }
        set
        {
            includeClippingText = value;
        }
    }

    private bool includeInvisibleText;
    private bool includeClippingText;
}
