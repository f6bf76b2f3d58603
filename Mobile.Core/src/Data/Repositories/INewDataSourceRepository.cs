/*
 * Declares data source storage over a main database and per-source databases: database existence
 * and deletion, lookups by id, row reads by id, key value or index search, and download-state
 * tracking for sources and their rows.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Mobile.Common.Dbos;
using Mobile.Core.Models;

namespace Mobile.Core.Data.Repositories;

public interface INewDataSourceRepository
{
    void InsertForMissingDataSource(DataSourceDbo dataSource);
    Task<bool> DatabaseExists(Guid dataSourceId);
    Task DeleteDataSourceDataBase(Guid id);
    Task DeleteAllDataSources();
    Task<DataSourceDbo> GetById(Guid id);
    DataSourceDbo GetMainDbDataSource(Guid id);
    DataSourceRowDbo GetRow(string dataSourceName, Guid rowId);
    DataSourceRowDbo GetRowByKeyValue(string dataSourceName, string keyValue);
    /// <summary>
    /// Searches a named data source's index by text, narrowed by an extra SQL filter and capped at
    /// limit keys.
    /// </summary>
    IEnumerable<string> GetRowKeys(string dataSourceName, string indexName, string searchText, string filterSql, int limit);
    IEnumerable<DataSourceDbo> GetDataSourcesToDownload();
    Task<IEnumerable<DataSourceRowsSyncDate>> GetDataSourcesToDownloadRowsFor();
    void SaveMinimalForFullSync(IEnumerable<DataSourceDbo> dataSources);
    void SetToNeedDownloadFromApim(DataSourceDbo dataSource);
    void SetToNotNeedDownloading(Guid id);
    /// <summary>
    /// The batch overload is async; the single-source overload is synchronous and also takes the
    /// rows sync date.
    /// </summary>
    Task SetToRowsNeedDownloading(IEnumerable<DataSourceDbo> dataSources);
    void SetToRowsNeedDownloading(Guid id, DateTime rowsSyncDate);
    DataSourceRowDbo GetLatestRow(Guid id);
    DateTime? GetLatestRowsDate(Guid id);
    void SetAfterDownloaded(DataSourceDbo dataSource);
    void SaveDataSourceRows(Guid dataSourceId, IEnumerable<DataSourceRowDbo> rows);
    void DeleteDataSourceRows(Guid dataSourceId, IEnumerable<Guid> rowIds);
    void SetAsRowsDownloaded(Guid dataSourceId);
}
