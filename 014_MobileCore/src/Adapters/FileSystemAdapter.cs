using Mobile.Common.Enums;
using Mobile.Common.Interfaces;
using Client.Core.Helpers;
using Client.Core.ServiceAccessLayer;
using System;
using System.Threading.Tasks;

namespace Mobile.Core.Adapters
{
    public class FileSystemAdapter : IFileSystemAdapter
    {
        FileManager _fileManager => Services.Get<FileManager>();

        /// <summary>
        /// Only Documents and Cache have a path here. Logs throws, even though ToLegacyFileFolder
        /// maps it.
        /// </summary>
        public async Task<string> GetFolderPath( FileSystemFolder folder )
        {
            switch( folder )
            {
                case FileSystemFolder.Documents:
                    return await _fileManager.GetDirectoryPath( GfDirectory.Forms );
                case FileSystemFolder.Cache:
                    return await _fileManager.GetDirectoryPath( GfDirectory.CachedFiles );
                default:
                    throw new ArgumentException( $"Folder path not supported: {folder}" );
            }
        }

        /// <summary>
        /// Folders default to Documents, which is the legacy Forms directory. An unmapped folder
        /// throws before any file access.
        /// </summary>
        public async Task<bool> FileExists( string filename, FileSystemFolder folder = FileSystemFolder.Documents ) => await _fileManager.FileExists( filename, ConverterAdapter.ToLegacyFileFolder( folder ) );
        public async Task<string> SaveFile( byte[] fileBytes, string filename, FileSystemFolder folder = FileSystemFolder.Documents ) => await _fileManager.SaveLocalFile( fileBytes, filename, ConverterAdapter.ToLegacyFileFolder( folder ) );
        public async Task<byte[]> GetBytes( string filename, FileSystemFolder folder = FileSystemFolder.Documents ) => await _fileManager.GetFileBytes( filename, ConverterAdapter.ToLegacyFileFolder( folder ) );
        public async Task DeleteFile( string filespec, FileSystemFolder folder = FileSystemFolder.Documents ) => await _fileManager.DeleteFile( filespec, ConverterAdapter.ToLegacyFileFolder( folder ) );
        /// <summary>
        /// Removes the legacy file directories themselves, not one folder's contents.
        /// </summary>
        public async Task DeleteAllLocalFiles() => await _fileManager.DeleteFileDirectories();
    }
}
