/*
 * Declares async file operations within FileSystemFolder locations: resolving folder and file
 * paths, listing filenames, checking existence, saving, reading and deleting files, plus a
 * synchronous stream opener.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Mobile.Common.Enums;

namespace Mobile.Core.Clients;

public interface IFileSystemClient
{
    /// <summary>
    /// Files default to the Files folder when none is given.
    /// </summary>
    Task<string> GetFolderPath(FileSystemFolder folder);
    Task<string> GetFilePath(FileSystemFolder folder, string filename);
    Task<IEnumerable<string>> GetAllFilenames(FileSystemFolder folder);
    Task<bool> FileExists(string filename, FileSystemFolder folder = FileSystemFolder.Files);
    Task<string> SaveFile(byte[] fileBytes, string filename, FileSystemFolder folder = FileSystemFolder.Files);
    Task<byte[]> GetBytes(string filename, FileSystemFolder folder = FileSystemFolder.Files);
    /// <summary>
    /// Unlike IFileSystemAdapter.DeleteFile, this returns a bool result.
    /// </summary>
    Task<bool> DeleteFile(string filespec, FileSystemFolder folder = FileSystemFolder.Files);
    Task DeleteFiles(IEnumerable<string> filespecs, FileSystemFolder folder = FileSystemFolder.Files);
    Task DeleteAllLocalFiles();
    /// <summary>
    /// Synchronous and folder-less: it takes a filespec and a FileMode, and the caller disposes the
    /// returned Stream.
    /// </summary>
    Stream GetFileStream(string filespec, FileMode mode);
}
