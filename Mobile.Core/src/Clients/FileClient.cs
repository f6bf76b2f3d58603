/*
 * Moves file contents between the device's Files folder and blob storage. Each transfer gets the
 * files signature from the SAS client, builds a per-file blob URI from it and the file id, and
 * asks the provider for a blob client for that URI. Downloads are skipped when the local file
 * already exists, and uploads are skipped when it does not. Uploads tag the blob with the
 * session's user id and optional flags and, when a name is known, set content headers. A failed
 * transfer becomes NetworkLostException if the connection client reports no connection at that
 * moment.
 */
using DrabeRia.Azure.Storage.Blob;
using DrabeRia.Common.Utilities;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.Extensions.Logging;
using Mobile.Common.Dbos;
using Mobile.Common.Enums;
using Mobile.Common.Helpers;
using Mobile.Common.Services;
using Mobile.Core.Data;
using Mobile.Core.Exceptions;
using Mobile.Core.Helpers;
using System.Net;

namespace Mobile.Core.Clients;

/// <summary>
/// Client for executing file options
/// </summary>
public class FileClient : IFileClient
{
    /// <summary>
    /// Content-Disposition templates; {0} receives the sanitized, URL-encoded original file name.
    /// </summary>
    private const string AttachmentBlobContentDisposition = "attachment; filename={0}";
    private const string AudioBlobContentDisposition = "audio; filename={0}";

    private readonly ILogger _logger;
    private readonly ISasClient _sasClient;
    private readonly IFileSystemClient _fileSystemClient;
    private readonly ISessionManager _sessionManager;
    private readonly ICustomBlobClientProvider _blobClientProvider;
    private readonly IConnectionClient _connectionClient;

    public FileClient(ILogger<FileClient> logger,
        ISasClient sasClient,
        ICustomBlobClientProvider blobClientProvider,
        IFileSystemClient fileSystemClient,
        ISessionManager sessionManager,
        IConnectionClient connectionClient)
    {
        _logger = logger;
        _sasClient = sasClient;
        _fileSystemClient = fileSystemClient;
        _sessionManager = sessionManager;
        _blobClientProvider = blobClientProvider;
        _connectionClient = connectionClient;
    }

    /// <summary>
    /// Uses the id's default Guid string as the local filename, so the device copy is named after
    /// the blob id.
    /// </summary>
    public async Task<SaveLocalFileResult> DownloadIfNotExists(Guid fileId, CancellationToken cancellationToken = default)
    {
        return await DownloadIfNotExists(fileId, fileId.ToString(), cancellationToken);
    }

    public async Task<SaveLocalFileResult> DownloadIfNotExists(Guid fileId, string localFilename, CancellationToken cancellationToken = default)
    {
        // Returns null rather than a result when the file is already on the device, so callers
        // must read null as "already present", not as an error.
        var exists = await _fileSystemClient.FileExists(localFilename, FileSystemFolder.Files);
        if (exists)
        {
            // If file already exists, don't download from blob.
            return null;
        }

        var sas = await _sasClient.GetFilesSas(cancellationToken);
        // The id is the blob name under the storage prefix, and the signature is appended directly
        // after it with no separator.
        var blobUri = new Uri($"{sas.ContainerUrl}/{sas.FileStoragePrefix}/{fileId}{sas.Signature}");
        var blobClient = _blobClientProvider.GetBlobUriClient(blobUri);
        try
        {
            var result = await blobClient.ReadBytes(cancellationToken: cancellationToken);
            // Save the file to device.
            var savedFilename = await _fileSystemClient.SaveFile(result, localFilename, FileSystemFolder.Files);
            return new SaveLocalFileResult { FileContent = result, SavedFilename = savedFilename };
        }
        catch (Exception e)
        {
            // Connectivity is checked only after a failure, so any exception raised while offline
            // is reported as NetworkLostException. Otherwise the original exception is rethrown
            // with its stack intact.
            if (_connectionClient.IsConnected() == false)
            {
                throw new NetworkLostException(e.Message, e);
            }
            throw;
        }
    }

    public async Task<Uri> UploadFileToBlob(FileDbo file, string filename, byte[] content, CancellationToken cancellationToken, bool isFileAttachment = false, string originalFileName = null)
    {
        // Only existence is checked here; the uploaded bytes come from the content argument, not
        // from the file on disk.
        var exists = await _fileSystemClient.FileExists(filename, FileSystemFolder.Files);
        if (!exists)
        {
            _logger.LogWarning($"Not uploading form file - file does not exist on device: {file.Id}");
            return null;
        }

        // When no original name is given, the local filename supplies the name used in the
        // headers.
        return await UploadFileToBlob(file.Id, content, isFileAttachment, cancellationToken, originalFileName ?? filename);
    }

    public async Task<Uri> UploadFileToBlob(FileManagementFileDbo file, CancellationToken cancellationToken)
    {
        var exists = await _fileSystemClient.FileExists(file.LocalPath, FileSystemFolder.Files);
        if (!exists)
        {
            _logger.LogWarning($"Not uploading form file - file does not exist on device: {file.Id}");
            return null;
        }
        // Passes no name, so uploads from this path set no Content-Disposition or Content-Type
        // headers.
        var fileContents = await _fileSystemClient.GetBytes(file.LocalPath, FileSystemFolder.Files);
        return await UploadFileToBlob(file.Id, fileContents, false, cancellationToken);
    }

    private async Task<Uri> UploadFileToBlob(Guid fileId, byte[] content, bool isFileAttachment, CancellationToken cancellationToken, string originalFileName = null)
    {
        var sas = await _sasClient.GetFilesSas(cancellationToken);
        var blobUri = new Uri($"{sas.ContainerUrl}/{sas.FileStoragePrefix}/{fileId}{sas.Signature}");
        var blobClient = _blobClientProvider.GetBlobUriClient(blobUri);

        var sessionInfo = await _sessionManager.GetSessionInfo();

        // UserId is always written, while the other two keys are added with the value "true" only
        // when their condition holds and are otherwise absent.
        var meta = new Dictionary<string, string> { { "UserId", sessionInfo.UserId.ToString() } };
        if (sessionInfo.IsSpecialAccess)
        {
            meta.Add("SpecialAccess", "true");
        }
        if (isFileAttachment)
        {
            meta.Add("isFileAttachment", "true");
        }

        var blobHeaders = new Azure.Storage.Blobs.Models.BlobHttpHeaders();
        if (!string.IsNullOrWhiteSpace(originalFileName))
        {
            // WebUtility.UrlEncode turns a space into '+', so "my file.pdf" becomes "my+file.pdf"
            // if GetSafeFilePath leaves the name unchanged.
            var fileName = WebUtility.UrlEncode(FileHelper.GetSafeFilePath(originalFileName));
            if (isFileAttachment)
            {
                blobHeaders.ContentDisposition = string.Format(AttachmentBlobContentDisposition, fileName);
            }
            var fileExtension = Path.GetExtension(originalFileName);
            // The extension match is case-sensitive, so "clip.MP3" is not treated as audio. For
            // "clip.mp3", the audio disposition replaces any attachment disposition set just
            // above.
            var isAudio = fileExtension == ".mp3";
            if (isAudio)
            {
                blobHeaders.ContentDisposition = string.Format(AudioBlobContentDisposition, fileName);
                blobHeaders.ContentType = "audio/mp3";
            }

            var provider = new FileExtensionContentTypeProvider();
            // The assignment below runs for every named upload and replaces the audio/mp3 value
            // set above with the provider's lookup. The octet-stream fallback applies only when
            // the lookup fails for a name that does not end in .mp3.
            if (!provider.TryGetContentType(originalFileName, out var contentType) && !isAudio)
            {
                contentType = "application/octet-stream";
            }
            blobHeaders.ContentType = contentType;
        }

        try
        {
            await blobClient.WriteBytes(content, meta, blobHeaders, cancellationToken: cancellationToken);
            // The returned URI is the one written to, signature included.
            return blobUri;
        }
        catch (Exception e)
        {
            if (_connectionClient.IsConnected() == false)
            {
                throw new NetworkLostException(e.Message, e);
            }
            throw;
        }
    }
}
