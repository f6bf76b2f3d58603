/*
 * A disposable PDF form whose pages are fetched by index or created, then saved to a stream or
 * byte array.
 */
using System;
using System.IO;

namespace DrabeRia.Common.PdfGenerator.Core.Interfaces
{
    public interface IPdfGeneratorForm : IDisposable
    {
        CorePdfGeneratorPage GetPage(int pageIndex);
        CorePdfGeneratorPage CreatePage();
        void Save(Stream targetStream);

        byte[] ToByteArray();
    }
}
