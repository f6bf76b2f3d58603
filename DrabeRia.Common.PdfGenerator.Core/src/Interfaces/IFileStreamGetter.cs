/*
 * Supplies streams for stored files by Guid; image elements call GetImageStreamForFile with a
 * format and dispose the returned stream after loading it.
 */
using DrabeRia.Common.PdfGenerator.Core.Enums;
using System;
using System.IO;
using System.Threading.Tasks;

namespace DrabeRia.Common.PdfGenerator.Core.Interfaces
{
    public interface IFileStreamGetter
    {
        Task<Stream> GetStreamForFile(Guid fileId);

        Task<Stream> GetImageStreamForFile(Guid fileId, FileExtension fileExtension);

        [Obsolete("Use GetImageStreamForFile instead")]
        Task<Stream> GetImageStreamForAttachment(Guid attachmentId, FileExtension fileExtension);
    }
}
