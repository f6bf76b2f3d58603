namespace Mobile.Core.Data
{
    /// <summary>
    /// A template and the file its thumbnail is made from.
    /// </summary>
    public class TemplateFile
    {
        public Guid TemplateId { get; set; }
        public Guid FileId { get; set; }
    }
}
