/*
 * Exposes device file operations over named folders, forwarding most calls to the platform
 * file-system adapter. Listing and deletion add their own logic on top. Listing gets the folder
 * path from the adapter and enumerates that folder directly, and deletion confirms its result by
 * checking again whether the file exists.
 */
using Microsoft.Extensions.Logging;
using Mobile.Common.Enums;
using Mobile.Core.Adapters;

namespace Mobile.Core.Clients;

/// <summary>
/// Platform Agnostic client for device file system options
/// </summary>
public class FileSystemClient : IFileSystemClient
{
    private readonly ILogger _logger;
    private readonly IFileSystemAdapter _adapter;

    public FileSystemClient(ILogger<FileSystemClient> logger, IFileSystemAdapter adapter)
    {
        _logger = logger;
        _adapter = adapter;
    }

    public async Task<string> GetFolderPath(FileSystemFolder folder)
    {
        return await _adapter.GetFolderPath(folder);
    }

    public async Task<string> GetFilePath(FileSystemFolder folder, string filename)
    {
        // Combines the adapter's folder path with the name; the file does not need to exist.
        string folderPath = await GetFolderPath(folder);
        return Path.Combine(folderPath, filename);
    }

    public async Task<IEnumerable<string>> GetAllFilenames(FileSystemFolder folder)
    {
        var folderPath = await _adapter.GetFolderPath(folder);
        var result = new List<string>();
        // Lists only files directly in the folder, not in subfolders, and returns bare names
        // without paths.
        foreach (string file in Directory.EnumerateFiles(folderPath))
        {
            result.Add(Path.GetFileName(file));
        }
        return result;
    }

    public async Task<bool> FileExists(string filename, FileSystemFolder folder = FileSystemFolder.Files)
    {
        return await _adapter.FileExists(filename, folder);
    }

    public async Task<byte[]> GetBytes(string filename, FileSystemFolder folder = FileSystemFolder.Files)
    {
        return await _adapter.GetBytes(filename, folder);
    }

    /// <summary>
    /// Saves file data to device file system.  The files path is returned on success. Failure result as exception.
    /// </summary>
    /// <param name="filename">filename of saved file.</param>
    public async Task<string> SaveFile(byte[] fileBytes, string filename, FileSystemFolder folder = FileSystemFolder.Files)
    {
        return await _adapter.SaveFile(fileBytes, filename, folder);
    }

    public async Task<bool> DeleteFile(string filespec, FileSystemFolder folder = FileSystemFolder.Files)
    {
        // Success is judged by checking existence again after the adapter call, so the result is
        // also true when the file was absent to begin with.
        await _adapter.DeleteFile(filespec, folder);
        var exists = await FileExists(filespec, folder);
        return !exists;
    }

    public async Task DeleteFiles(IEnumerable<string> filespecs, FileSystemFolder folder = FileSystemFolder.Files)
    {
        foreach (var filespec in filespecs)
        {
            try
            {
                // Each file's exception is logged and skipped so one failure does not stop the
                // rest. The true/false result of each delete is discarded.
                await DeleteFile(filespec, folder);
            }
            catch (Exception e)
            {
                _logger.LogWrappedError("Error deleting file from file system", $"File = {folder}/{filespec}", e);
            }
        }
    }

    public async Task DeleteAllLocalFiles()
    {
        await _adapter.DeleteAllLocalFiles();
    }

    public Stream GetFileStream(string filespec, FileMode mode)
    {
        // Opens the path exactly as given, not resolved against any folder; the caller owns the
        // returned stream and must dispose it.
        return new FileStream(filespec, mode);
    }
}
