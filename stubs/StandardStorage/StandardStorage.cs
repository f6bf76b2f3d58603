// Stand-in for the StandardStorage package (a PCLStorage fork; no registry serves it): files and
// folders on System.IO, with only the members Client.Core and its front ends call.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace StandardStorage
{
    public enum FileAccess { Read, ReadAndWrite, ReadWrite = ReadAndWrite }

    public enum CreationCollisionOption { GenerateUniqueName, ReplaceExisting, FailIfExists, OpenIfExists }

    public enum NameCollisionOption { GenerateUniqueName, ReplaceExisting, FailIfExists }

    public enum ExistenceCheckResult { NotFound, FileExists, FolderExists }

    public interface IFile
    {
        string Name { get; }
        string Path { get; }
        Task<Stream> OpenAsync(FileAccess fileAccess);
        Task DeleteAsync();
        Task MoveAsync(string newPath, NameCollisionOption collisionOption = NameCollisionOption.ReplaceExisting);
    }

    public interface IFolder
    {
        string Name { get; }
        string Path { get; }
        Task<IFile> GetFileAsync(string name);
        Task<IList<IFile>> GetFilesAsync();
        Task<IFolder> GetFolderAsync(string name);
        Task<IList<IFolder>> GetFoldersAsync();
        Task<IFile> CreateFileAsync(string desiredName, CreationCollisionOption option);
        Task<IFolder> CreateFolderAsync(string desiredName, CreationCollisionOption option);
        Task<ExistenceCheckResult> CheckExistsAsync(string name);
        Task DeleteAsync();
    }

    public interface IFileSystem
    {
        IFolder LocalStorage { get; }
        Task<IFile> GetFileFromPathAsync(string path);
    }

    public class FileSystem : IFileSystem
    {
        public static IFileSystem Current { get; } = new FileSystem();

        public IFolder LocalStorage => new Folder(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create));

        public Task<IFile> GetFileFromPathAsync(string path)
        {
            return Task.FromResult<IFile>(System.IO.File.Exists(path) ? new File(path) : null);
        }
    }

    public class File : IFile
    {
        public File(string path)
        {
            Path = path;
        }

        public string Name => System.IO.Path.GetFileName(Path);

        public string Path { get; private set; }

        public Task<Stream> OpenAsync(FileAccess fileAccess)
        {
            Stream stream = fileAccess == FileAccess.Read
                ? new FileStream(Path, FileMode.Open, System.IO.FileAccess.Read, FileShare.ReadWrite)
                : new FileStream(Path, FileMode.OpenOrCreate, System.IO.FileAccess.ReadWrite, FileShare.Read);
            return Task.FromResult(stream);
        }

        public Task DeleteAsync()
        {
            if (!System.IO.File.Exists(Path))
                throw new FileNotFoundException("File not found", Path);
            System.IO.File.Delete(Path);
            return Task.CompletedTask;
        }

        public Task MoveAsync(string newPath, NameCollisionOption collisionOption = NameCollisionOption.ReplaceExisting)
        {
            var target = newPath;
            if (System.IO.File.Exists(target)) {
                if (collisionOption == NameCollisionOption.FailIfExists)
                    throw new IOException("File already exists: " + target);
                if (collisionOption == NameCollisionOption.GenerateUniqueName)
                    target = Folder.UniqueName(System.IO.Path.GetDirectoryName(newPath), System.IO.Path.GetFileName(newPath));
            }
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(target));
            System.IO.File.Move(Path, target, true);
            Path = target;
            return Task.CompletedTask;
        }
    }

    public class Folder : IFolder
    {
        public Folder(string path)
        {
            Path = path;
        }

        public string Name => System.IO.Path.GetFileName(Path.TrimEnd(System.IO.Path.DirectorySeparatorChar));

        public string Path { get; }

        public Task<IFile> GetFileAsync(string name)
        {
            var path = System.IO.Path.Combine(Path, name);
            if (!System.IO.File.Exists(path))
                throw new FileNotFoundException("File not found", path);
            return Task.FromResult<IFile>(new File(path));
        }

        public Task<IList<IFile>> GetFilesAsync()
        {
            return Task.FromResult<IList<IFile>>(Directory.GetFiles(Path).Select(f => (IFile)new File(f)).ToList());
        }

        public Task<IFolder> GetFolderAsync(string name)
        {
            var path = System.IO.Path.Combine(Path, name);
            if (!Directory.Exists(path))
                throw new DirectoryNotFoundException("Folder not found: " + path);
            return Task.FromResult<IFolder>(new Folder(path));
        }

        public Task<IList<IFolder>> GetFoldersAsync()
        {
            return Task.FromResult<IList<IFolder>>(Directory.GetDirectories(Path).Select(f => (IFolder)new Folder(f)).ToList());
        }

        public Task<IFile> CreateFileAsync(string desiredName, CreationCollisionOption option)
        {
            var path = System.IO.Path.Combine(Path, desiredName);
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path));
            if (System.IO.File.Exists(path)) {
                switch (option) {
                    case CreationCollisionOption.FailIfExists:
                        throw new IOException("File already exists: " + path);
                    case CreationCollisionOption.GenerateUniqueName:
                        path = UniqueName(System.IO.Path.GetDirectoryName(path), desiredName);
                        break;
                    case CreationCollisionOption.ReplaceExisting:
                        System.IO.File.Delete(path);
                        break;
                    case CreationCollisionOption.OpenIfExists:
                        return Task.FromResult<IFile>(new File(path));
                }
            }
            using (System.IO.File.Create(path)) { }
            return Task.FromResult<IFile>(new File(path));
        }

        public Task<IFolder> CreateFolderAsync(string desiredName, CreationCollisionOption option)
        {
            var path = System.IO.Path.Combine(Path, desiredName);
            if (Directory.Exists(path)) {
                switch (option) {
                    case CreationCollisionOption.FailIfExists:
                        throw new IOException("Folder already exists: " + path);
                    case CreationCollisionOption.GenerateUniqueName:
                        path = UniqueName(Path, desiredName);
                        break;
                    case CreationCollisionOption.ReplaceExisting:
                        Directory.Delete(path, true);
                        break;
                }
            }
            Directory.CreateDirectory(path);
            return Task.FromResult<IFolder>(new Folder(path));
        }

        public Task<ExistenceCheckResult> CheckExistsAsync(string name)
        {
            var path = System.IO.Path.Combine(Path, name);
            if (System.IO.File.Exists(path))
                return Task.FromResult(ExistenceCheckResult.FileExists);
            if (Directory.Exists(path))
                return Task.FromResult(ExistenceCheckResult.FolderExists);
            return Task.FromResult(ExistenceCheckResult.NotFound);
        }

        public Task DeleteAsync()
        {
            Directory.Delete(Path, true);
            return Task.CompletedTask;
        }

        internal static string UniqueName(string folder, string name)
        {
            var stem = System.IO.Path.GetFileNameWithoutExtension(name);
            var ext = System.IO.Path.GetExtension(name);
            for (var i = 2; ; i++) {
                var candidate = System.IO.Path.Combine(folder, $"{stem} ({i}){ext}");
                if (!System.IO.File.Exists(candidate) && !Directory.Exists(candidate))
                    return candidate;
            }
        }
    }
}
