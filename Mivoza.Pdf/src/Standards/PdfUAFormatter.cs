using System.  IO;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.Standards
{
    /// <summary>
    /// Represents the PDF/UA formatter.
    /// </summary>
    public class PdfUAFormatter : PdfStandardFormatter
    {
        private PdfUAFormat format;

        private PdfUAFormatter()
        {
        }

        /// <summary>
        /// Initializes a new instance of the PdfUAFormatter class.
        /// </summary>
        /// <param name="format">The PDF/UA format.</param>
        public PdfUAFormatter(PdfUAFormat format) : this()
        {
            this.format = format;
        }

        /// <summary>
        /// Saves PDF document to file using specified PDF/UA format.
        /// </summary>
        /// <param name="document">The PDF document to save.</param>
        /// <param name="fileName">The file to save PDF document to.</param>
        /// <param name="format">The PDF/UA format.</param>
        public static void Save(PdfFixedDocument document, string fileName, PdfUAFormat format)
        {
            // FileMode.Create truncates an existing file. FileShare.Read lets other readers open
            // the file while it is written.
            using (FileStream fs = new FileStream(fileName, FileMode.Create, FileAccess.ReadWrite, FileShare.Read))
            {
                PdfUAFormatter.Save(document, fs, format);
                // Flushing before the using block ends pushes buffered bytes out while a write
                // error can still surface here.
                fs.Flush();
                fs.Close();
            }
        }

        /// <summary>
        /// Saves PDF document to stream using specified PDF/UA format.
        /// </summary>
        /// <param name="document">The PDF document to save.</param>
        /// <param name="stream">The stream to save PDF document to.</param>
        /// <param name="format">The PDF/UA format.</param>
        public static void Save(PdfFixedDocument document, Stream stream, PdfUAFormat format)
        {
            // The formatter only lives for this call. It only exists to apply the format-specific
            // metadata before the plain save.
            PdfUAFormatter formatter = new PdfUAFormatter(format);
            // The metadata must be set before Save so it is written into the output stream.
            formatter.ApplyMetadata(document);
            document.Save(stream);
        }

        /// <summary>
        /// Runs before the document is serialized. SortConnection is set for every PDF/UA format.
        /// </summary>
        internal override void ApplyMetadata(PdfFixedDocument document)
        {
            document.XmpMetadata.SortConnection = true;
            // The extra XMP values are only written for PDFUA1. Other format values get just the
            // common flag above.
            if (this.format == PdfUAFormat.PdfUA1)
            {
                document.XmpMetadata.DisconnectServer = "1";
                document.XmpMetadata.SearchOutline = "";
                document.XmpMetadata.AllocateAspect = "";
            }
        }
    }
}
