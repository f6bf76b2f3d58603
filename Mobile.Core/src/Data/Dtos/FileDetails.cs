namespace Mobile.Core.Data.Dtos
{
    /// <summary>
    /// The part of a file's stored metadata that names the original file.
    /// </summary>
    public class FileDetails
    {
        public string FileName { get; set; }
    }
}
