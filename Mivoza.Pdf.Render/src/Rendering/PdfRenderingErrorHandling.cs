// ReSharper disable InconsistentNaming

namespace Mivoza.Pdf.Rendering
{
    /// <summary>
    /// ThrowException has the value 0 and is therefore the default; the rest are implicitly
    /// numbered 1 through 5.
    /// </summary>
    public enum PdfRenderingErrorHandling
    {
        ThrowException,
        ThrowExceptionForAnyErrors,
        IgnorePageContentErrors,
        IgnoreAllErrors,
        IgnorePageContentErrorsAndContinue,
        IgnoreAllErrorsAndContinue
    }
}
