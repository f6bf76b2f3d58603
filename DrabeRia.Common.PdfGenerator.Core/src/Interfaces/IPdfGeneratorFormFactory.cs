/*
 * Builds a PDF form from an array of source PDF streams, a metadata string and a logger.
 */
using Microsoft.Extensions.Logging;
using System.IO;

namespace DrabeRia.Common.PdfGenerator.Core.Interfaces
{
    public interface IPdfGeneratorFormFactory
    {
        IPdfGeneratorForm CreateForm(Stream[] sourcePDFFileStream, string metadata, ILogger logger);
    }
}
