/*
 * Maps the mobile file system interface onto the legacy FileManager, translating each
 * FileSystemFolder into a legacy directory before delegating. GetFolderPath uses its own switch
 * and error message. The file operations all share ConverterAdapter.ToLegacyFileFolder, so a
 * folder it cannot map fails before any file is touched.
 */
using Mobile.Common.Enums;
using Client.Core.Helpers;
using Client.Core.ServiceAccessLayer;
using System;
using System.Threading.Tasks;

namespace Mobile.Core.Adapters
{
    public class FileSystemAdapter : IFileSystemAdapter
    {
        FileManager _fileManager => Client.Core.Helpers.Services.Get<FileManager>();

        /// <summary>
        /// Only Files, Database and Temp have a path here; Logs throws.
        /// </summary>
        public async Task<string> GetFolderPath( FileSystemFolder folder )
        {
            switch( folder )
            {
                case FileSystemFolder.Files:
                    return await _fileManager.GetDirectoryPath( GfDirectory.Files );
                case FileSystemFolder.Database:
                    return await _fileManager.GetDirectoryPath( GfDirectory.Database );
                case FileSystemFolder.Temp:
                    return await _fileManager.GetDirectoryPath( GfDirectory.Temp );
                default:
                    // The message names the folder, for example "Folder path not supported: Logs".
                    throw new ArgumentException( $"Folder path not supported: {folder}" );
            }
        }

        /// <summary>
        /// Folders default to Files, which is the legacy Files directory. An unmapped folder
        /// throws before any file access.
        /// </summary>
        public async Task<bool> FileExists( string filename, FileSystemFolder folder = FileSystemFolder.Files ) => await _fileManager.FileExists( filename, ConverterAdapter.ToLegacyFileFolder( folder ) );
        /// <summary>
        /// Returns the string that SaveLocalFile gives back for the stored file.
        /// </summary>
        public async Task<string> SaveFile( byte[] fileBytes, string filename, FileSystemFolder folder = FileSystemFolder.Files ) => await _fileManager.SaveLocalFile( fileBytes, filename, ConverterAdapter.ToLegacyFileFolder( folder ) );
        public async Task<byte[]> GetBytes( string filename, FileSystemFolder folder = FileSystemFolder.Files ) => await _fileManager.GetFileBytes( filename, ConverterAdapter.ToLegacyFileFolder( folder ) );
        public async Task DeleteFile( string filespec, FileSystemFolder folder = FileSystemFolder.Files ) => await _fileManager.DeleteFile( filespec, ConverterAdapter.ToLegacyFileFolder( folder ) );
        /// <summary>
        /// Takes no folder, so no folder mapping happens and no folder-based exception can arise
        /// here.
        /// </summary>
        public async Task DeleteAllLocalFiles() => await _fileManager.DeleteFileDirectories();
    }
}
