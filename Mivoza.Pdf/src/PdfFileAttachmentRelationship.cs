namespace Mivoza.Pdf
{
    /// <summary>
    /// How an attached file relates to the document (/AFRelationship); each name is the PDF name it writes.
    /// </summary>
    public enum PdfFileAttachmentRelationship
    {
        Alternative = 0,
        Data = 1,
        Source = 2,
        Supplement = 3,
        Unspecified = 4
    }
}
