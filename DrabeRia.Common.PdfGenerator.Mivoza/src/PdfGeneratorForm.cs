using DrabeRia.Common.PdfGenerator.Core;
using DrabeRia.Common.PdfGenerator.Core.Interfaces;
using Mivoza.Pdf;
using System.IO;

namespace DrabeRia.Common.PdfGenerator.Mivoza
{
    /// <summary>
    /// The form being built: the background pages first, then any pages the list view appends.
    /// </summary>
    public class PdfGeneratorForm : IPdfGeneratorForm
    {
        private PdfFixedDocument document;

        public PdfGeneratorForm(PdfFixedDocument document)
        {
            this.document = document;
        }

        public CorePdfGeneratorPage GetPage(int pageIndex)
        {
            return new PdfGeneratorPage(document.Pages[pageIndex]);
        }

        /// <summary>
        /// Appends a blank page of the library's default size, US Letter (612 x 792 points).
        /// </summary>
        public CorePdfGeneratorPage CreatePage()
        {
            return new PdfGeneratorPage(document.Pages.Add());
        }

        /// <summary>
        /// The target stream is left open.
        /// </summary>
        public void Save(Stream targetStream)
        {
            document.Save(targetStream);
        }

        public byte[] ToByteArray()
        {
            using (var stream = new MemoryStream())
            {
                Save(stream);
                return stream.ToArray();
            }
        }

        public void Dispose()
        {
            document = null;
        }
    }
}
