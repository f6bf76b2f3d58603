using DrabeRia.Common.PdfGenerator.Core.Interfaces;
using Microsoft.Extensions.Logging;
using Mivoza.Pdf;
using Mivoza.Pdf.Core;
using System.IO;

namespace DrabeRia.Common.PdfGenerator.Mivoza
{
    /// <summary>
    /// Builds the form document on Mivoza.Pdf: the first page of each background PDF, in the order
    /// given, so page index i is stream i.
    /// </summary>
    public class PdfGeneratorFormFactory : IPdfGeneratorFormFactory
    {
        public IPdfGeneratorForm CreateForm(Stream[] sourcePDFFileStream, string metadata, ILogger logger)
        {
            PdfFixedDocument document = new PdfFixedDocument();

            foreach (var stream in sourcePDFFileStream)
            {
                // The caller disposes the streams as soon as this returns, so each page is
                // extracted with its contents and resources copied in, not left to be read later.
                PdfPage page = new PdfFile(stream).ExtractPage(0);
                document.Pages.Add(page);
            }

            // An empty string means no XMP packet was asked for.
            if (!string.IsNullOrEmpty(metadata))
            {
                document.XmpMetadata = new PdfXmpMetadata() { Metadata = metadata };
            }

            return new PdfGeneratorForm(document);
        }
    }
}
