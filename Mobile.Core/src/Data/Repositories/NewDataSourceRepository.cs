using Microsoft.Extensions.Logging;
using Mobile.Common;
using Mobile.Common.Dbos;
using Mobile.Core.Adapters;
using Mobile.Core.Data.Repositories.Sql;
using Mobile.Core.Models;
using SQLite;

namespace Mobile.Core.Data.Repositories;

/// <summary>
/// The data source records stay in the main database; each data source's rows live in its own
/// database file, reached through IDataSourceDb.
/// </summary>
public class NewDataSourceRepository : RepositoryBase, INewDataSourceRepository
{
    private readonly IDataSourceDb _dataSourceDb;

    public NewDataSourceRepository(ILogger<NewDataSourceRepository> logger, IDatabaseAdapter dbAdapter, IDataSourceDb dataSourceDb) : base(logger, dbAdapter)
    {
        _dataSourceDb = dataSourceDb;
    }

    /// <summary>
    /// Creates the data source's own database with its record and no rows.
    /// </summary>
    public void InsertForMissingDataSource(DataSourceDbo dataSource)
    {
        _dataSourceDb.InitializeTablesAfterDownload(dataSource.Id);
        _dataSourceDb.WithConnection(dataSource.Id, cnx => cnx.InsertOrReplace(dataSource));
    }

    public async Task<bool> DatabaseExists(Guid dataSourceId) => await _dataSourceDb.DatabaseExists(dataSourceId);

    public async Task DeleteDataSourceDataBase(Guid id) => await _dataSourceDb.DeleteDataSource(id);

    public async Task DeleteAllDataSources() => await _dataSourceDb.DeleteAllDataSources();

    /// <summary>
    /// Reads the record kept in the data source's own database; null when there is none.
    /// </summary>
    public async Task<DataSourceDbo> GetById(Guid id)
    {
        if (!await DatabaseExists(id))
        {
            return null;
        }

        return _dataSourceDb.WithConnection(id, cnx => cnx.Query<DataSourceDbo>("select * from DataSource where Id = ?", id).FirstOrDefault());
    }

    public DataSourceDbo GetMainDbDataSource(Guid id) => GetOne<DataSourceDbo>("select * from DataSource where Id = @Id", new { Id = id });

    public DataSourceRowDbo GetRow(string dataSourceName, Guid rowId) =>
        WithDataSource(dataSourceName, cnx => cnx.Query<DataSourceRowDbo>("select * from DataSourceRow where Id = ?", rowId).FirstOrDefault());

    public DataSourceRowDbo GetRowByKeyValue(string dataSourceName, string keyValue) =>
        WithDataSource(dataSourceName, cnx => cnx.Query<DataSourceRowDbo>(
            "select * from DataSourceRow where (Deleted is null or Deleted = 0) and KeyColumn = ? limit 1", keyValue).FirstOrDefault());

    /// <summary>
    /// indexName names the column searched and filterSql is a condition on the row columns, both
    /// as the form's lookup field gives them; the search text is matched anywhere, ignoring case.
    /// </summary>
    public IEnumerable<string> GetRowKeys(string dataSourceName, string indexName, string searchText, string filterSql, int limit)
    {
        if (string.IsNullOrEmpty(filterSql))
            filterSql = "1 = 1";

        // The rows take the alias dsr, as in the main database's lookup, which the filter may use.
        var sql = $"select distinct dsr.{indexName} from DataSourceRow dsr where (dsr.Deleted is null or dsr.Deleted = 0) and {filterSql} and dsr.{indexName} like ? " +
                  $"order by dsr.{indexName} COLLATE NOCASE ASC limit ?";
        return WithDataSource(dataSourceName, cnx => cnx.QueryScalars<string>(sql, "%" + searchText + "%", limit)) ?? new List<string>();
    }

    public IEnumerable<DataSourceDbo> GetDataSourcesToDownload() => GetMany<DataSourceDbo>("select * from DataSource where DownloadRequired = 1");

    public async Task<IEnumerable<DataSourceRowsSyncDate>> GetDataSourcesToDownloadRowsFor()
    {
        var result = new List<DataSourceRowsSyncDate>();
        foreach (var dataSource in GetMany<DataSourceDbo>(DataSourceSql.GetDataSourcesToDownloadRowsFor))
        {
            // Rows can only be stored once the data source has a database of its own.
            if (!await DatabaseExists(dataSource.Id))
            {
                InsertForMissingDataSource(GetMainDbDataSource(dataSource.Id));
            }

            result.Add(new DataSourceRowsSyncDate { DataSourceId = dataSource.Id, RowsSyncDate = dataSource.RowsSyncDate });
        }

        return result;
    }

    /// <summary>
    /// Saves only the minimal record sent by a full sync, so a data source first seen here counts
    /// as newly copy-local when its definition is downloaded; rows are flagged when asked for.
    /// </summary>
    public void SaveMinimalForFullSync(IEnumerable<DataSourceDbo> dataSources)
    {
        foreach (var dataSource in dataSources)
        {
            Execute(DataSourceSql.UpsertId, dataSource);
            Execute(DataSourceSql.UpdateMinimal, dataSource);
            if (dataSource.DownloadRowsRequired)
            {
                Execute(DataSourceSql.SetRowsToNeedDownloading, dataSource);
            }
        }
    }

    /// <summary>
    /// Used when no blob could be had for the data source: it is then fetched through the API.
    /// </summary>
    public void SetToNeedDownloadFromApim(DataSourceDbo dataSource) =>
        Execute("update DataSource set DownloadRequired = 1, NewBlobAvailable = 0 where Id = @Id", dataSource);

    public void SetToNotNeedDownloading(Guid id) => Execute("update DataSource set DownloadRequired = 0 where Id = @Id", new { Id = id });

    public async Task SetToRowsNeedDownloading(IEnumerable<DataSourceDbo> dataSources)
    {
        foreach (var dataSource in dataSources)
        {
            if (!await DatabaseExists(dataSource.Id))
            {
                InsertForMissingDataSource(GetMainDbDataSource(dataSource.Id) ?? dataSource);
            }

            Execute(DataSourceSql.SetRowsToNeedDownloading, dataSource);
        }
    }

    public void SetToRowsNeedDownloading(Guid id, DateTime rowsSyncDate) =>
        Execute(DataSourceSql.SetRowsToNeedDownloading, new { Id = id, RowsSyncDate = rowsSyncDate.ToDbDate() });

    public DataSourceRowDbo GetLatestRow(Guid id) =>
        _dataSourceDb.WithConnection(id, cnx => cnx.Query<DataSourceRowDbo>(DataSourceRowSql.GetLatestRow, id).FirstOrDefault());

    public DateTime? GetLatestRowsDate(Guid id) =>
        DateTime.TryParse(GetLatestRow(id)?.LastUpdatedDate, out var date) ? date.ToUniversalTime() : null;

    /// <summary>
    /// Takes the record read from the downloaded database into the main one and marks it done.
    /// </summary>
    public void SetAfterDownloaded(DataSourceDbo dataSource)
    {
        Execute(DataSourceSql.UpsertId, dataSource);
        Execute(@"
            update DataSource set
                Name = @Name,
                ColumnNames = @ColumnNames,
                CopyLocal = @CopyLocal,
                LastUpdatedDate = @LastUpdatedDate,
                DownloadRequired = 0,
                NewBlobAvailable = 0,
                Downloaded = 1
            where Id = @Id", dataSource);
    }

    public void SaveDataSourceRows(Guid dataSourceId, IEnumerable<DataSourceRowDbo> rows) =>
        _dataSourceDb.WithConnection(dataSourceId, cnx => cnx.RunInTransaction(() =>
        {
            foreach (var row in rows)
            {
                // A table made here has no unique key for the replace to act on, so the old copy
                // is removed first.
                cnx.Execute(DataSourceRowSql.Delete, row.Id);
                cnx.Execute(DataSourceRowSql.Upsert, SqlParams.ToSqlParameters(row, DataSourceRowSql.Upsert));
            }
        }));

    public void DeleteDataSourceRows(Guid dataSourceId, IEnumerable<Guid> rowIds) =>
        _dataSourceDb.WithConnection(dataSourceId, cnx =>
        {
            foreach (var id in rowIds)
            {
                cnx.Execute(DataSourceRowSql.Delete, id);
            }
        });

    public void SetAsRowsDownloaded(Guid dataSourceId) => Execute(DataSourceSql.SetAsRowsDownloaded, new { Id = dataSourceId });

    /// <summary>
    /// Null when no data source of that name is stored.
    /// </summary>
    private T WithDataSource<T>(string dataSourceName, Func<SQLiteConnection, T> func) where T : class
    {
        var dataSource = GetOne<DataSourceDbo>("select * from DataSource where Name = @Name and (Deleted is null or Deleted = 0)", new { Name = dataSourceName });
        return dataSource == null ? null : _dataSourceDb.WithConnection(dataSource.Id, func);
    }
}
