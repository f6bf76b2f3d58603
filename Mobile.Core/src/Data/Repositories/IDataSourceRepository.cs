/*
 * Declares storage of data source records: full and minimal saves, deletion by id, and tracking
 * which sources and rows still need downloading.
 */
using System;
using System.Collections.Generic;
using Mobile.Common.Dbos;
using Mobile.Core.Models;

namespace Mobile.Core.Data.Repositories;

public interface IDataSourceRepository : IRepository
{
    void Save(IEnumerable<DataSourceDbo> dataSources);
    void SaveMinimal(IEnumerable<DataSourceDbo> dataSources);
    void Delete(IEnumerable<Guid> dataSourceIds);
    void SetToRowsNeedDownloading(IEnumerable<DataSourceDbo> dataSources);
    IEnumerable<DataSourceDbo> GetDataSourcesToDownload();
    IEnumerable<DataSourceRowsSyncDate> GetDataSourcesToDownloadRowsFor();
    void SetAsRowsDownloaded(Guid dataSourceId);
}
