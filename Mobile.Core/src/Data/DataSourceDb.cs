/*
 * Keeps each data source in its own SQLite file, named after its id, inside the database folder,
 * and serializes all access to one file through a per-id async lock. Initialize must run first,
 * because every path is built from the folder it loads. Connections are opened per call inside the
 * lock and disposed before the lock is released. Deletion and enumeration work from the filenames
 * found in that folder.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Mobile.Common.Dbos;
using Mobile.Common.Enums;
using Microsoft.Extensions.Logging;
using Mobile.Core.Clients;
using SQLite;

namespace Mobile.Core.Data
{
    public class DataSourceDb : IDataSourceDb
    {
        private readonly IFileSystemClient _fileSystemClient;
        /// <summary>
        /// One lock per data source id, created on first use and never removed. The sync and async
        /// wrappers share it, so callers of both kinds exclude each other.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, NeoSmart.AsyncLock.AsyncLock> _locks;
        private string _dbFolderPath;

        public DataSourceDb(IFileSystemClient fileSystemClient)
        {
            _fileSystemClient = fileSystemClient;
            _locks = new ConcurrentDictionary<Guid, NeoSmart.AsyncLock.AsyncLock>();
        }

        public async Task Initialize() => _dbFolderPath = await _fileSystemClient.GetFolderPath(FileSystemFolder.Database);

        public async Task WithLockAsync(Guid id, Func<Task> func, CancellationToken cancellationToken = default)
        {
            var locker = GetLocker(id);
            using (await locker.LockAsync(cancellationToken))
            {
                await func.Invoke();
            }
        }

        public async Task<T> WithLockAsync<T>(Guid id, Func<Task<T>> func, CancellationToken cancellationToken = default)
        {
            var locker = GetLocker(id);
            using (await locker.LockAsync(cancellationToken))
            {
                return await func.Invoke();
            }
        }

        public void WithLock(Guid id, Action action, CancellationToken cancellationToken = default)
        {
            var locker = GetLocker(id);
            using (locker.Lock(cancellationToken))
            {
                action.Invoke();
            }
        }

        public T WithLock<T>(Guid id, Func<T> func, CancellationToken cancellationToken = default)
        {
            var locker = GetLocker(id);
            using (locker.Lock(cancellationToken))
            {
                return func.Invoke();
            }
        }

        /// <summary>
        /// Opens with Create, so the file is made if it is absent. The generic overload below opens
        /// with ReadWrite only, so it needs the file to exist already.
        /// </summary>
        public void WithConnection(Guid id, Action<SQLiteConnection> action, CancellationToken cancellationToken = default)
        {
            WithLock(id, () =>
            {
                using (var cnx = new SQLiteConnection(GetDbFilespec(id), SQLiteOpenFlags.Create | SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.FullMutex))
                    action.Invoke(cnx);
            }, cancellationToken);
        }

        public T WithConnection<T>(Guid id, Func<SQLiteConnection, T> func, CancellationToken cancellationToken = default) where T : class
        {
            return WithLock(id, () =>
            {
                using (var cnx = new SQLiteConnection(GetDbFilespec(id), SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.FullMutex, true))
                    return func.Invoke(cnx);
            }, cancellationToken);    
        }

        /// <summary>
        /// For an id X the path is the database folder combined with X.db3. Until Initialize has
        /// set the folder, Path.Combine receives null and throws.
        /// </summary>
        public string GetDbFilespec(Guid dataSourceId) => Path.Combine(_dbFolderPath, $"{dataSourceId}.db3");

        /// <summary>
        /// Uses the Create-capable overload, so it works on a fresh file, and puts both the data
        /// source table and the row table into that data source's own database.
        /// </summary>
        public void InitializeTablesAfterDownload(Guid dataSourceId) =>
            WithConnection(dataSourceId, cnx =>
            {
                cnx.CreateTable<DataSourceDbo>();
                cnx.CreateTable<DataSourceRowDbo>();
            });

        public async Task<bool> DatabaseExists(Guid dataSourceId) => await _fileSystemClient.FileExists(GetDbFilespec(dataSourceId), FileSystemFolder.Files);

        /// <summary>
        /// The path is computed before locking. Both deletes run under the id's lock, so no
        /// WithConnection call on the same id can run in between, and the SQLite journal file next
        /// to the database is removed too.
        /// </summary>
        public async Task DeleteDataSource(Guid dataSourceId)
        {
            var fileSpec = GetDbFilespec(dataSourceId);
            await WithLockAsync(dataSourceId, async () =>
            {
                await _fileSystemClient.DeleteFile(fileSpec, FileSystemFolder.Database);
                await _fileSystemClient.DeleteFile(fileSpec + "-journal", FileSystemFolder.Database);
            });
        }

        public async Task DeleteAllDataSources()
        {
            var filenames = await _fileSystemClient.GetAllFilenames(FileSystemFolder.Database);
            foreach(var filename in filenames)
            {
                var shortName = Path.GetFileNameWithoutExtension(filename);
                // A file whose base name is database, in any letter case, is skipped, and only
                // names that parse as a Guid are treated as data sources.
                if (shortName.ToLower() == "database")
                    continue;
                if (Guid.TryParse(shortName, out var id))
                    await DeleteDataSource(id);
            }
        }
        
        public async Task<IEnumerable<Guid>> GetAllDatasourceIds()
        {
            var result = new List<Guid>();
            var filenames = await _fileSystemClient.GetAllFilenames(FileSystemFolder.Database);
            foreach (var filename in filenames)
            {
                var shortName = Path.GetFileNameWithoutExtension(filename);
                if (shortName.ToLower() == "database")
                    continue;
                if (Guid.TryParse(shortName, out var id))
                {
                    result.Add(id);
                }
            }

            return result;
        }
        
        /// <summary>
        /// Two threads can both pass the check, but TryAdd keeps only the first lock stored, and
        /// the indexer returns that same lock to both.
        /// </summary>
        private NeoSmart.AsyncLock.AsyncLock GetLocker(Guid id)
        {
            if (!_locks.ContainsKey(id))
                _locks.TryAdd(id, new NeoSmart.AsyncLock.AsyncLock());

            return _locks[id];
        }
    }
}
