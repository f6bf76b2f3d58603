/*
 * Supplies the PDF generator with readable streams for stored files and images, resolving every
 * file through FileManager. Plain file requests fetch or download the file, build a path that
 * depends on the platform and open it read-only through local storage. Image requests look the
 * file up by file id or attachment id, resolve its full path and ask FileManager for a bitmap
 * stream in the mapped image format.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Client.Core.Helpers;
using DrabeRia.Common.PdfGenerator.Core.Interfaces;

namespace Client.Core.ServiceAccessLayer.PDF;

public class FileStreamGetter : IFileStreamGetter
{
    /// <summary>
    /// Being virtual, a subclass can override this to change which path branch GetFilePath takes
    /// instead of reading it from DeviceManager.
    /// </summary>
    public virtual Platform Platform => Services.Get<DeviceManager>().Platform;

    public async Task<Stream> GetStreamForFile(Guid fileId)
    {
        var filePath = await GetFilePath(fileId);
        return await GetStream(filePath);
    }

    public async Task<Stream> GetImageStreamForFile(Guid fileId, DrabeRia.Common.PdfGenerator.Core.Enums.FileExtension fileExtension)
    {
        // The two empty strings are passed as they are to GetOrDownloadFile; if no file comes
        // back, GetImageStream returns null.
        var file = await Services.Get<FileManager>().GetOrDownloadFile(fileId, "", "");
        return await GetImageStream(file, fileExtension);
    }

    public async Task<Stream> GetImageStreamForAttachment(Guid attachmentId, DrabeRia.Common.PdfGenerator.Core.Enums.FileExtension fileExtension)
    {
        var file = await Services.Get<FileManager>().GetFileByAttachmentId(attachmentId.ToString());
        return await GetImageStream(file, fileExtension);
    }

    private async Task<Stream> GetImageStream(DataAccessLayer.File file, DrabeRia.Common.PdfGenerator.Core.Enums.FileExtension fileExtension)
    {
        // A missing file yields a null stream rather than an exception, so callers of both image
        // methods must handle null.
        if (file == null)
        {
            return null;
        }

        var fileManager = Services.Get<FileManager>();
        var filePath = await fileManager.GetFullFilePath(file.Location, GfDirectory.Files);

        return await fileManager.GetBitmapStream(filePath, ConvertExtension(fileExtension));
    }

    /// <summary>
    /// Maps the PDF generator's extension enum onto the client's own FileExtension; any value other
    /// than Png or Jpeg becomes Unknown.
    /// </summary>
    private FileExtension ConvertExtension(DrabeRia.Common.PdfGenerator.Core.Enums.FileExtension fileExtension) =>
        fileExtension switch
        {
            DrabeRia.Common.PdfGenerator.Core.Enums.FileExtension.Png => FileExtension.Png,
            DrabeRia.Common.PdfGenerator.Core.Enums.FileExtension.Jpeg => FileExtension.Jpeg,
            _ => FileExtension.Unknown
        };

    private async Task<string> GetFilePath(Guid fileId)
    {
        var fileManager = Services.Get<FileManager>();
        var file = await fileManager.GetOrDownloadFile(fileId, "", "");

        // Mobile platforms ask FileManager for the full path; elsewhere the path is the Files
        // directory name joined to the stored location with a backslash separator.
        if (Platform == Platform.iOS || Platform == Platform.Android)
        {
            return await fileManager.GetFullFilePath(file.Location, GfDirectory.Files);
        }

        return fileManager.GetDirName(GfDirectory.Files) + "\\" + file.Location;
    }

    private async Task<Stream> GetStream(string path)
    {
        // The file is opened through the LocalStorage abstraction with read access only.
        var file = await Services.Get<FileManager>().LocalStorage.GetFileAsync(path);
        return await file.OpenAsync(StandardStorage.FileAccess.Read);
    }
}
