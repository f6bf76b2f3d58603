namespace Client.Core.ServiceAccessLayer.Files.FileManagementModels
{
    /// <summary>
    /// A file the user picked or took: either a path on the device or the bytes read from a
    /// picker. FileName holds the name without its extension; Extension keeps the dot (".jpg").
    /// </summary>
    public class FileFromPicker
    {
        public FileFromPicker(string path)
        {
            Path = path;
            FileName = System.IO.Path.GetFileNameWithoutExtension(path);
            Extension = System.IO.Path.GetExtension(path);
        }

        public FileFromPicker(string fileName, byte[] data)
        {
            FileName = System.IO.Path.GetFileNameWithoutExtension(fileName);
            Extension = System.IO.Path.GetExtension(fileName);
            Data = data;
        }

        public string FileName { get; set; }
        public string Extension { get; set; }
        public string Path { get; set; }
        public byte[] Data { get; set; }
    }
}
