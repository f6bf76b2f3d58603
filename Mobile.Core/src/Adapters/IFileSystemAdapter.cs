/*
 * Declares async file operations scoped to a FileSystemFolder: resolving folder paths, checking
 * existence, saving, reading bytes, deleting files and wiping local files.
 */
using System.Threading.Tasks;
using Mobile.Common.Enums;

namespace Mobile.Core.Adapters;

public interface IFileSystemAdapter
{
    /// <summary>
    /// Files default to the Files folder unless another is given.
    /// </summary>
    Task<string> GetFolderPath(FileSystemFolder folder);
    Task<bool> FileExists(string filename, FileSystemFolder folder = FileSystemFolder.Files);
    Task<string> SaveFile(byte[] fileBytes, string filename, FileSystemFolder folder = FileSystemFolder.Files);
    Task<byte[]> GetBytes(string filename, FileSystemFolder folder = FileSystemFolder.Files);
    Task DeleteFile(string filespec, FileSystemFolder folder = FileSystemFolder.Files);
    /// <summary>
    /// DeleteAllLocalFiles takes no folder argument, so it is not limited to one FileSystemFolder.
    /// </summary>
    Task DeleteAllLocalFiles();
}
