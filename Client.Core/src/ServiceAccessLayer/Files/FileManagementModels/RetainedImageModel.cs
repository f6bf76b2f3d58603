namespace Client.Core.ServiceAccessLayer.Files.FileManagementModels
{
    /// <summary>
    /// The original of an image taken into an image field, kept so it can be stored as an
    /// attachment of the form when the field says so (RetainImageAsAttachment).
    /// </summary>
    public class RetainedImageModel
    {
        public RetainedImageModel(FileFromPicker image, string retainImageAsAttachment, string formId, string fieldName)
        {
            Image = image;
            RetainImageAsAttachment = retainImageAsAttachment;
            FormId = formId;
            FieldName = fieldName;
        }

        public FileFromPicker Image { get; }
        public string RetainImageAsAttachment { get; }
        public string FormId { get; }
        public string FieldName { get; }
    }
}
