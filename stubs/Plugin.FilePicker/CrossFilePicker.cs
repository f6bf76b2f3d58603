// Stand-in for the Xamarin.Plugin.FilePicker package (no registry serves it): the platform's file
// picker, whose user picks the file the host names in PickedFile, or cancels when it names none.
using System;
using System.IO;
using System.Threading.Tasks;

namespace Plugin.FilePicker
{
    public class FileData
    {
        public FileData(string filePath)
        {
            FilePath = filePath;
        }

        public string FilePath { get; }

        public string FileName => Path.GetFileName(FilePath);

        public byte[] DataArray => File.ReadAllBytes(FilePath);

        public Stream GetStream() => File.OpenRead(FilePath);
    }

    public class CrossFilePicker
    {
        public static CrossFilePicker Current { get; } = new CrossFilePicker();

        /// <summary>The file the user picks; null: the user cancels.</summary>
        internal static string PickedFile { get; set; }

        public Task<FileData> PickFile(string[] allowedTypes = null)
        {
            return Task.FromResult(PickedFile == null ? null : new FileData(PickedFile));
        }
    }
}
