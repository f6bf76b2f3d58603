using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.Standards
{
    /// <summary>
    /// Represents abstract PDF standard formatter.
    /// </summary>
    public abstract class PdfStandardFormatter
    {
        /// <summary>
        /// Initializes a new instance of the PdfStandardFormatter class.
        /// </summary>
        protected PdfStandardFormatter()
        {

        }

        /// <summary>
        /// The base implementations do nothing, so a derived formatter only overrides the steps it
        /// needs.
        /// </summary>
        internal virtual void PrepareDocument(PdfFixedDocument document, bool option)
        {

        }

        /// <summary>
        /// Called by derived formatters before saving. The base version leaves the metadata
        /// unchanged.
        /// </summary>
        internal virtual void ApplyMetadata(PdfFixedDocument document)
        {

        }
    }
}
