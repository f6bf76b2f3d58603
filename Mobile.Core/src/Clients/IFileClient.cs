using System;
using System.Threading;
using System.Threading.Tasks;
using Mobile.Common.Dbos;
using Mobile.Core.Data;

namespace Mobile.Core.Clients;

public interface IFileClient
{
    /// <summary>
    /// Downloads a file from the server and saves it to the local file system.
    /// The file is saved to the file system using the GetServerFilename of the returned SaveLocalFileResult.
    /// </summary>
    /// <param name="fileId">The id of the file to download</param>
    /// <returns>SaveLocalFileResult</returns>
    Task<SaveLocalFileResult> DownloadIfNotExists(Guid fileId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Downloads a file from the server and saves it to the local file system.
    /// The file is saved to the file system using the provided localFilename as-is with no prefix or other manipulation.
    /// Therefore, the return GetServerFilename is always null.
    /// </summary>
    Task<SaveLocalFileResult> DownloadIfNotExists(Guid fileId, string localFilename, CancellationToken cancellationToken = default);

    /// <summary>
    /// isFileAttachment and originalFileName are optional extras for attachment uploads.
    /// </summary>
    Task<Uri> UploadFileToBlob(FileDbo file, string filename, byte[] content, CancellationToken cancellationToken, bool isFileAttachment = false, string originalFileName = null);
    /// <summary>
    /// Upload for file-management files, where the file object alone supplies the data.
    /// </summary>
    Task<Uri> UploadFileToBlob(FileManagementFileDbo file, CancellationToken cancellationToken);
}
