/*
 * Contract for local data-source storage and sync: look up sources and rows by id, name or key,
 * save minimal records, flag and download sources and their rows, and remove rows, per-source
 * databases and UI cache entries.
 */
using Mobile.Common.Dbos;
using Mobile.Core.Models;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Mobile.Common.Services
{
    public interface IDataSourceService
    {
        bool UseNewDataSourceSync();

        DataSourceDbo GetMainDbDataSource(Guid id);

        string GetName(Guid id);

        DataSourceRowDbo GetRow(string dataSourceName, Guid rowId);

        DataSourceRowDbo GetRowByKeyValue(string dataSourceName, string keyValue);

        /// <summary>
        /// Returns row keys within a named index, narrowed by search text and a SQL filter string,
        /// and capped by limit.
        /// </summary>
        IEnumerable<string> GetRowKeys(string dataSourceName, string indexName, string searchText, string filterSql, int limit);

        void SaveMinimalForFullSync(IEnumerable<DataSourceDbo> dataSources);

        void SaveMinimalDataSources(IEnumerable<DataSourceDbo> dataSources);

        Task DeleteDataSources(IEnumerable<Guid> dataSourceIds);

        Task SetRowsToNeedDownloading(IEnumerable<DataSourceDbo> dataSources);

        IEnumerable<DataSourceDbo> GetDataSourcesToDownload();

        Task DownloadDataSources(CancellationToken cancellationToken = default);

        /// <summary>
        /// Each result pairs a source id with its last rows sync time, held as a string.
        /// </summary>
        Task<IEnumerable<DataSourceRowsSyncDate>> GetDataSourcesToDownloadRowsFor();

        Task<IEnumerable<Guid>> DownloadDataSourceRows(CancellationToken cancellationToken = default);

        void DeleteRows(IEnumerable<Guid> ids);

        void DeleteAllRowsForDataSources(IEnumerable<Guid> dataSourceIds);

        Task DeleteDataSourceDataBase(Guid id);

        Task DeleteDataSourceDataBases(IEnumerable<Guid> ids);

        Task DeleteAllDataSourceDatabases();

        void RemoveFromUiCache(Guid id);

        void RemoveFromUiCache(IEnumerable<Guid> ids);
    }
}
