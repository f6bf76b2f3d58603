/*
 * Turns a comma-separated list of allowed categories into file extensions, and handles a picked
 * file on a worker thread. The picked file is passed to FileManager, a FileAttachment is appended
 * to the field's attachment list and written back, and an upload event is tracked, all while a
 * waiting overlay is shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Client.Core.Helpers;
using Client.Core.ServiceAccessLayer;
using Client.Core.ServiceAccessLayer.Files.FileManagementModels;
using Client.Core.ViewModels;
using Client.Core.ViewModels.ControlFieldValues;
using Newtonsoft.Json;

namespace Client.Core.BusinessLayer.Helpers
{
    public class FileAttachmentHelper
    {
        /// <summary>
        /// Extensions added for the "documents", "images" and "spreadsheets" categories. They
        /// include the leading dot so they can be compared directly with custom entries.
        /// </summary>
        static readonly string[] documentTypes = (new[] { ".doc", ".docx", ".pdf", ".pptx", ".rtf", ".txt" });
        static readonly string[] imageTypes = (new[] { ".ai", ".bmp", ".gif", ".ico", ".heif", ".jpeg", ".jpg", ".png", ".ps", ".svg", ".tif", ".tiff" });
        static readonly string[] spreadsheetTypes = (new[] { ".xls", ".xlsx", ".csv" });

        /// <summary>
        /// Null input gives an empty list. Category names are found with Contains on the whole
        /// string, and any comma-separated token starting with "." is added as a custom extension
        /// unless already present. For example, "images,.dwg" yields the image extensions plus
        /// ".dwg". Tokens are not trimmed, so " .dwg" with a leading space is ignored.
        /// </summary>
        public static List<string> GetAllowedFileTypes(string allowedFileCategories)
        {
            var allFileCategories = allowedFileCategories != null ? allowedFileCategories.Split(',').ToList() : new List<string>();
            var allowedFileTypes = new List<string>();
            if (allowedFileCategories != null && allowedFileCategories.Contains("documents"))
                allowedFileTypes.AddRange(documentTypes);
            if (allowedFileCategories != null && allowedFileCategories.Contains("images"))
                allowedFileTypes.AddRange(imageTypes);
            if (allowedFileCategories != null && allowedFileCategories.Contains("spreadsheets"))
                allowedFileTypes.AddRange(spreadsheetTypes);

            // Any left over file types are custom file types
            foreach (var fileType in allFileCategories)
            {
                if (fileType.StartsWith(".") && !allowedFileTypes.Contains(fileType))
                {
                    allowedFileTypes.Add(fileType);
                }
            }

            return allowedFileTypes;
        }


        public static void TrackEvent(UserTrackingEvent formEvent, Dictionary<string, object> properties = null)
        {
            Services.Get<UserTrackingManager>().TrackEvent(formEvent, properties);
        }

        /// <summary>
        /// Returns at once, because the selection work runs later on a worker thread, and the
        /// overlay is hidden in the finally block even if a step throws.
        /// </summary>
        public static void OnSelectFile(FieldValueViewModel fieldValue, FileFromPicker file)
        {
            Threads.InvokeToWorkerThread(async () =>
            {
                Services.Get<DeviceManager>().ShowOverlayWaitingIndicator();
                try
                {
                var fileRecord = await Services.Get<FileManager>().HandleFileSelection(file, fieldValue);

                // A null record from HandleFileSelection leaves the field value unchanged and
                // tracks nothing.
                if (fileRecord != null)
                {
                    // The record's metadata JSON must hold a "size" entry that parses as an int.
                    // Otherwise an exception ends the work here, before any attachment is stored.
                    var metaDict = JsonConvert.DeserializeObject<Dictionary<string, string>>(fileRecord.Metadata);
                    // The new attachment's Index is the existing count, so with two attachments
                    // already stored the new one gets Index 2. Name joins FileName and Extension,
                    // so FileName is expected to exclude the extension.
                    var attachments = fieldValue.GetFileAttachmentValue() ?? new List<FileAttachment>();


                    var newFileAttachment = new FileAttachment
                    {
                        Index = attachments.Count,
                        Name = file.FileName + file.Extension,
                        Type = FileTypeHelper.GetContentType(file.Extension),
                        Size = int.Parse(metaDict["size"]),
                        TimeStamp = DateTime.UtcNow,
                        FileId = Guid.Parse(fileRecord.Id)
                    };

                    attachments.Add(newFileAttachment);
                    // The updated list is written back through SetFileAttachmentValue and awaited
                    // before the event is tracked.
                    await fieldValue.SetFileAttachmentValue(attachments);

                    TrackEvent(UserTrackingEvent.FileAttachmentUploaded, new Dictionary<string, object>
                    {
                        { "view", Services.Get<FormManager>().CurrentForm.CurrentView == FormManager.FormViewType.ListView ? "List View" : "Form View" },
                        { "templateId", fieldValue.ParentForm.TemplateId },
                        { "templateName", fieldValue.ParentForm.Template.Name },
                        { "formId", fieldValue.ParentForm.Id },
                        { "formName", fieldValue.ParentForm.Name },
                        { "fieldId", fieldValue.FieldId },
                        { "fieldName", fieldValue.Name },
                        {"fileName", newFileAttachment.Name},
                        {"fileType", newFileAttachment.Type},
                        {"fileSize", newFileAttachment.Size}
                    });
                }

                }
                finally
                {
                    Services.Get<DeviceManager>().HideOverlayWaitingIndicator();
                }
            });
        }
    }
}
