/*
 * Declares access to one database per data source id: work runs under a lock keyed by that id,
 * synchronously or asynchronously, with SQLite connections handed to callbacks, plus file
 * location, existence checks and deletion.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using SQLite;

namespace Mobile.Core.Data;

public interface IDataSourceDb
{
    Task Initialize();
    void WithLock(Guid id, Action action, CancellationToken cancellationToken = default);
    T WithLock<T>(Guid id, Func<T> func, CancellationToken cancellationToken = default);
    Task WithLockAsync(Guid id, Func<Task> func, CancellationToken cancellationToken = default);
    Task<T> WithLockAsync<T>(Guid id, Func<Task<T>> func, CancellationToken cancellationToken = default);
    void WithConnection(Guid id, Action<SQLiteConnection> action, CancellationToken cancellationToken = default);
    /// <summary>
    /// This overload constrains T to a reference type, unlike the lock-only overloads.
    /// </summary>
    T WithConnection<T>(Guid id, Func<SQLiteConnection, T> func, CancellationToken cancellationToken = default) where T : class;
    string GetDbFilespec(Guid dataSourceId);
    /// <summary>
    /// Takes only an id, to prepare tables in a database file that has already been downloaded.
    /// </summary>
    void InitializeTablesAfterDownload(Guid dataSourceId);
    Task<bool> DatabaseExists(Guid dataSourceId);
    Task DeleteDataSource(Guid dataSourceId);
    Task DeleteAllDataSources();
    Task<IEnumerable<Guid>> GetAllDatasourceIds();
}
