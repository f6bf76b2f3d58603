using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Client.Core.BusinessLayer;
using Client.Core.Helpers;
using Client.Core.ServiceAccessLayer;
using Client.Core.ServiceAccessLayer.Files;
using Client.Core.ServiceAccessLayer.Files.FileManagementModels;
using Mobile.Common.Enums;
using Newtonsoft.Json;
using Plugin.FilePicker;

namespace MiroLor.Core.ServiceAccessLayer.Attachments
{
    /// <summary>
    /// The form-attachment calls 003's attachment screens make on Client.Core's FileManagementService: list, add (through the
    /// platform's file picker), update, delete. They work on the FileManagementFile rows the service syncs: an added or changed
    /// file is uploaded by the next sync, a deleted one is marked so and no longer listed.
    /// </summary>
    public static class FileManagementServiceAttachments
    {
        static Action<FileAttachmentsListViewModel> attachedFilesListReceived;

        extension(FileManagementService service)
        {
            /// <summary>
            /// Raised by GetFileAttachmentsListViewModel with the list it built.
            /// </summary>
            public Action<FileAttachmentsListViewModel> OnAttachedFilesListReceived
            {
                get => attachedFilesListReceived;
                set => attachedFilesListReceived = value;
            }

            public void GetFileAttachmentsListViewModel(string formId)
            {
                attachedFilesListReceived?.Invoke(new FileAttachmentsListViewModel
                {
                    FormId = formId,
                    Attachments = service.GetFileAttachmentsFromDB(formId),
                    IsEditable = IsFormEditable(service, formId)
                });
            }

            /// <summary>
            /// Asks the user for a file, keeps a copy on the device as a new attachment of the form and opens it for its
            /// details. Nothing happens when the user cancels.
            /// </summary>
            public async Task AddNewAttachment(string formId)
            {
                try
                {
                    var picked = await CrossFilePicker.Current.PickFile();
                    if (picked == null)
                    {
                        return;
                    }

                    var model = new FileModel
                    {
                        Id = Guid.NewGuid(),
                        Type = FileType.Attachment,
                        Name = picked.FileName,
                        CreatedDate = DateTime.UtcNow,
                        FormIds = new List<Guid> { Guid.Parse(formId) }
                    };
                    var localPath = await Services.Get<FileManager>().SaveLocalFile(picked.DataArray, model.Id.ToString("N") + Path.GetExtension(picked.FileName));
                    service.Database.CreateAttachmentFile(model, DatabaseOperation.Add, localPath);

                    Services.Get<NavigationManager>().NavigateToFormAttachmentsInfo(formId, model.Id.ToString(), true);
                }
                catch (Exception e)
                {
                    EncapsulatedSingleton<Alert>.SingletonInstance.ShowError(JargonManager.FORM_ATTACHMENTS_ERROR_TITLE, JargonManager.FORM_ATTACHMENTS_ADD_ERROR_MESSAGE, e.ToString());
                }
            }

            public FileAttachmentInfoViewModel GetAttachmentViewModel(string attachmentId, string formId, bool isNew)
            {
                var file = service.Database.GetFileManagementFile(attachmentId);
                var viewModel = new FileAttachmentInfoViewModel
                {
                    Attachment = JsonConvert.DeserializeObject<FileModel>(file.SerializedModel),
                    FormId = formId,
                    IsNew = isNew,
                    IsEditable = IsFormEditable(service, formId)
                };
                // LocalPath names the file in the app's files folder.
                var localPath = string.IsNullOrEmpty(file.LocalPath) ? null : Path.Combine(Services.Get<FileManager>().GetPathForDirectory(GfDirectory.Files), file.LocalPath);
                if (localPath != null && File.Exists(localPath))
                {
                    viewModel.FileDetails.Size = $"{Math.Ceiling(new FileInfo(localPath).Length / 1024.0)} KB";
                }
                return viewModel;
            }

            /// <summary>
            /// Keeps the edited name, description and tags; a file not yet uploaded stays an addition. The form's attachment
            /// list, which shows again as the attachment's screen closes and may have been read before, gets the new one.
            /// </summary>
            public void UpdateAttachment(Guid id, FileModel attachment)
            {
                var file = service.Database.GetFileManagementFile(id.ToString());
                if (file == null || file.Operation == (int)DatabaseOperation.Delete)
                {
                    return;
                }

                file.SerializedModel = JsonConvert.SerializeObject(attachment);
                if (file.Operation == (int)DatabaseOperation.None)
                {
                    file.Operation = (int)DatabaseOperation.Update;
                }
                service.Database.InsertOrUpdateFile(file);
                if (attachment.FormIds?.Count > 0)
                {
                    service.GetFileAttachmentsListViewModel(attachment.FormIds[0].ToString());
                }
            }

            /// <summary>
            /// Asks before deleting; on yes the attachment goes and the form's attachment list shows again.
            /// </summary>
            public void DeleteAttachmentAlert(string attachmentId, string formId)
            {
                EncapsulatedSingleton<Alert>.SingletonInstance.Show(JargonManager.FORM_ATTACHMENTS_DELETE_TITLE, JargonManager.FORM_ATTACHMENTS_DELETE_MSG,
                    JargonManager.FORM_ATTACHMENTS_DELETE_PRIMARYBTN, () => Threads.InvokeToWorkerThread(async () =>
                    {
                        var file = service.Database.GetFileManagementFile(attachmentId);
                        if (file?.Operation == (int)DatabaseOperation.Add)
                        {
                            // Never uploaded: nothing to tell the server.
                            await service.DeleteFileFromDevice(attachmentId);
                        }
                        else if (file != null)
                        {
                            file.Operation = (int)DatabaseOperation.Delete;
                            service.Database.InsertOrUpdateFile(file);
                        }
                        Services.Get<NavigationManager>().GoToPreviousScreen();
                    }),
                    JargonManager.FORM_ATTACHMENTS_DELETE_SECONDARYBTN);
            }
        }

        /// <summary>
        /// The second line of an attachment's row: its extension and the day it was added, e.g. "PDF, 13/12/2026".
        /// </summary>
        public static string FileExtensionAndDate(FileModel attachment)
        {
            var extension = Path.GetExtension(attachment?.Name ?? "").TrimStart('.').ToUpperInvariant();
            return $"{extension}, {attachment?.CreatedDate.ToLocalTime():d}";
        }

        /// <summary>
        /// Attachments of a form can change while the form is open for editing: not completed, and the user may edit forms.
        /// </summary>
        static bool IsFormEditable(FileManagementService service, string formId)
        {
            var form = service.Database.GetFormById(formId);
            return form != null && string.IsNullOrEmpty(form.CompletedDate) && Services.Get<PermissionManager>().HasPermission(Permissions.FormEdit);
        }
    }
}
