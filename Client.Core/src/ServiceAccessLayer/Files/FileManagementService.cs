using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Client.Core.DataAccessLayer;
using Client.Core.DataLayer;
using Client.Core.Helpers;
using Client.Core.ServiceAccessLayer.Files.FileManagementModels;
using Client.Core.ServiceAccessLayer.WebServices;
using DrabeRia.Common.Contracts.Shared;
using DrabeRia.Common.Contracts.Shared.Types;
using Microsoft.AspNetCore.StaticFiles;
using Mobile.Common.Enums;
using Newtonsoft.Json;

namespace Client.Core.ServiceAccessLayer.Files
{
    /// <summary>
    /// Moves the files that are not field values (form attachments and the retained originals of
    /// field images) and the embedded images between the device and the file storage: bytes go
    /// straight to storage under a signature the gateway hands out, and the gateway then records
    /// the file.
    /// </summary>
    public class FileManagementService
    {
        private const int UPLOAD_TIMEOUT_MILLISECONDS = 60000;

        private WebService webService => Services.Get<WebService>();
        private FileManager fileManager => Services.Get<FileManager>();
        public Database Database => Services.Get<Database>();

        private SharedAccessSignature _fileUploadSas;

        /// <summary>
        /// A signature for the files container, reused until it comes within an hour of expiring.
        /// Null when the gateway can't be reached.
        /// </summary>
        public async Task<SharedAccessSignature> GetFileUploadSas()
        {
            if (_fileUploadSas == null || _fileUploadSas.Expiration < DateTimeOffset.UtcNow.AddHours(1))
            {
                var result = await webService.GetFileUploadUrl(Guid.NewGuid().ToString());
                if (result.ReturnStatus != WSResult.Success || result.ExtraInformation == null)
                {
                    return null;
                }

                // The upload address is the container's file-storage folder.
                var baseUrl = result.ExtraInformation.BaseUrl.TrimEnd('/');
                var prefix = "/" + FileManager.CLIENT_BLOB_PREFIX;
                _fileUploadSas = new SharedAccessSignature
                {
                    ContainerUrl = baseUrl.EndsWith(prefix) ? baseUrl.Substring(0, baseUrl.Length - prefix.Length) : baseUrl,
                    FileStoragePrefix = FileManager.CLIENT_BLOB_PREFIX,
                    Signature = result.ExtraInformation.QueryString,
                    Expiration = new DateTimeOffset(DateTime.SpecifyKind(result.ExtraInformation.ExpirationDate, DateTimeKind.Utc))
                };
            }
            return _fileUploadSas;
        }

        /// <summary>
        /// Keeps the untouched original of a field image as an attachment of the form when the
        /// field asks for it. Returns the original's file id, or null when none is kept.
        /// </summary>
        public async Task<string> SaveRetainedImage(RetainedImageModel retainedImage)
        {
            if (!bool.TryParse(retainedImage.RetainImageAsAttachment, out var retain) || !retain)
            {
                return null;
            }

            var fileId = Guid.NewGuid();
            var localPath = await fileManager.SaveImageFromPicker(fileId.ToString(), retainedImage.Image);
            var model = new FileModel
            {
                Id = fileId,
                Type = FileType.Original,
                Name = retainedImage.Image.FileName + retainedImage.Image.Extension,
                FormIds = Guid.TryParse(retainedImage.FormId, out var formId) ? new List<Guid> { formId } : new List<Guid>()
            };
            return Database.CreateAttachmentFile(model, DatabaseOperation.Add, localPath);
        }

        /// <summary>
        /// Sends added and changed files to storage and records them at the gateway; files deleted
        /// on the device are removed. A file that fails stays queued for the next sync.
        /// </summary>
        public async Task SyncAttachmentsToGateway(List<FileManagementFile> files)
        {
            foreach (var file in files)
            {
                try
                {
                    if (file.Operation == (int)DatabaseOperation.Delete)
                    {
                        await DeleteFileFromDevice(file.Id);
                        continue;
                    }

                    var model = JsonConvert.DeserializeObject<FileModel>(file.SerializedModel);
                    var contentType = GetContentType(model.Name ?? file.LocalPath);
                    var url = await UploadToStorage(file.Id, await fileManager.GetFileBytes(file.LocalPath), contentType);
                    if (url == null)
                    {
                        continue;
                    }

                    var saved = await webService.SaveFiles(new List<FileDef>
                    {
                        new FileDef { Id = model.Id, FileStorageUrl = url, ContentType = contentType, FormId = model.FormIds?.Cast<Guid?>().FirstOrDefault() }
                    });
                    if (saved.Any(x => x.Entity == model.Id && x.Status == OperationResultStatus.Success))
                    {
                        file.Operation = (int)DatabaseOperation.None;
                        Database.InsertOrUpdateFile(file);
                    }
                }
                catch (Exception e)
                {
                    Logger.LogException("Unable to sync file " + file.Id, e);
                }
            }
        }

        /// <summary>
        /// Fetches the bytes of known attachments that are missing on the device, taking count
        /// attachments from position start.
        /// </summary>
        public async Task DownloadFileAttachmentsFromGateway(int start, int count)
        {
            try
            {
                var missing = new List<FileManagementFile>();
                foreach (var file in Database.GetAttachmentListForUI().Skip(start).Take(count))
                {
                    if (string.IsNullOrEmpty(file.LocalPath) || !await fileManager.FileExists(file.LocalPath))
                    {
                        missing.Add(file);
                    }
                }
                if (missing.Count == 0)
                {
                    return;
                }

                var details = await webService.GetFileDetailsByIds(missing.Select(x => x.Id).ToList());
                if (details.ReturnStatus != WSResult.Success || details.ExtraInformation == null)
                {
                    return;
                }

                foreach (var fileDef in details.ExtraInformation)
                {
                    var file = missing.FirstOrDefault(x => x.Id == fileDef.Id.ToString());
                    if (file == null || fileDef.Data == null)
                    {
                        continue;
                    }
                    // The file's download address comes as text in Data.
                    var url = System.Text.Encoding.UTF8.GetString(fileDef.Data);
                    var download = await webService.DownloadFile(url, fileDef.ContentType, false);
                    if (download.ReturnStatus == WSResult.Success && download.ExtraInformation != null)
                    {
                        var model = JsonConvert.DeserializeObject<FileModel>(file.SerializedModel);
                        file.LocalPath = await fileManager.SaveLocalFile(download.ExtraInformation, fileDef.Id.ToString("N") + Path.GetExtension(model?.Name ?? ""));
                        Database.InsertOrUpdateFile(file);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.LogException("Unable to download file attachments", e);
            }
        }

        /// <summary>
        /// Sends the bytes of images placed in forms to storage and records where they went; the
        /// form save then records them at the gateway.
        /// </summary>
        public async Task UploadEmbeddedImageFiles(List<DataAccessLayer.File> files)
        {
            foreach (var file in files)
            {
                try
                {
                    var fileDef = await file.ToDef(fileManager, true);
                    var url = await UploadToStorage(file.Id, fileDef.Data, fileDef.ContentType);
                    if (url != null)
                    {
                        file.FileStorageUrl = url;
                        Database.InsertOrUpdateFile(file);
                    }
                }
                catch (Exception e)
                {
                    Logger.LogException("Unable to upload file " + file.Id, e);
                }
            }
        }

        public List<FileModel> GetFileAttachmentsFromDB(string formId)
        {
            if (!Guid.TryParse(formId, out var id))
            {
                return new List<FileModel>();
            }
            return Database.GetAttachmentListForUI()
                .Select(x => JsonConvert.DeserializeObject<FileModel>(x.SerializedModel))
                .Where(x => x?.FormIds != null && x.FormIds.Contains(id))
                .ToList();
        }

        public async Task DeleteFileFromDevice(string fileId)
        {
            var file = Database.GetFileManagementFile(fileId);
            if (!string.IsNullOrEmpty(file?.LocalPath))
            {
                await fileManager.DeleteFile(file.LocalPath);
            }
            Database.DeleteFileManagementFile(fileId);
        }

        /// <summary>
        /// Returns the file's storage address without the signature, or null when the upload
        /// failed.
        /// </summary>
        private async Task<string> UploadToStorage(string fileId, byte[] data, string contentType)
        {
            var sas = await GetFileUploadSas();
            if (sas == null || data == null)
            {
                return null;
            }

            var url = $"{sas.ContainerUrl}/{sas.FileStoragePrefix}/{fileId}";
            var result = await webService.MakeFileUploadStreamRequest(url + sas.Signature, data, contentType, UPLOAD_TIMEOUT_MILLISECONDS);
            if (result.ReturnStatus == WSResult.Unauthorized)
            {
                // A refused signature is not reused.
                _fileUploadSas = null;
            }
            return result.ReturnStatus == WSResult.Success ? url : null;
        }

        private static string GetContentType(string fileName)
        {
            return fileName != null && new FileExtensionContentTypeProvider().TryGetContentType(fileName, out var contentType)
                ? contentType
                : "application/octet-stream";
        }
    }
}
