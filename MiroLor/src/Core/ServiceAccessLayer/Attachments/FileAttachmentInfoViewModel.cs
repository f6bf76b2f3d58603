using Client.Core.ServiceAccessLayer.Files.FileManagementModels;

namespace MiroLor.Core.ServiceAccessLayer.Attachments
{
    /// <summary>
    /// One attachment as FormAttachmentInfoActivity shows and edits it. IsNew is set right after the file was added.
    /// </summary>
    public class FileAttachmentInfoViewModel
    {
        public FileModel Attachment { get; set; }
        public string FormId { get; set; }
        public bool IsNew { get; set; }
        public bool IsEditable { get; set; }
        public string PageTitleText => Attachment?.Name;
        public string EXTAndDateString => FileManagementServiceAttachments.FileExtensionAndDate(Attachment);
        public AttachmentFileDetails FileDetails { get; set; } = new AttachmentFileDetails();
    }

    /// <summary>
    /// What the device knows of the file itself: its size, and an image's dimensions.
    /// </summary>
    public class AttachmentFileDetails
    {
        public string Size { get; set; }
        public string Dimensions { get; set; }
        public bool IsEmpty => string.IsNullOrWhiteSpace(Size) && string.IsNullOrWhiteSpace(Dimensions);
    }
}
