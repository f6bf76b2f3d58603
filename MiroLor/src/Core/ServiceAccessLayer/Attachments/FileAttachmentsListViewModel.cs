using System.Collections.Generic;
using Client.Core.ServiceAccessLayer.Files.FileManagementModels;

namespace MiroLor.Core.ServiceAccessLayer.Attachments
{
    /// <summary>
    /// A form's attachments as FormAttachmentsActivity lists them; IsEditable shows the add button.
    /// </summary>
    public class FileAttachmentsListViewModel
    {
        public string FormId { get; set; }
        public List<FileModel> Attachments { get; set; } = new List<FileModel>();
        public bool IsEditable { get; set; }
    }
}
