using Microsoft.Extensions.Logging;
using Mobile.Common.Dbos;
using Mobile.Core.Adapters;
using Mobile.Core.Data.Repositories.Sql;
using Mobile.Core.Models;

namespace Mobile.Core.Data.Repositories;

public class DataSourceRepository : RepositoryBase, IDataSourceRepository
{
    public DataSourceRepository(ILogger<DataSourceRepository> logger, IDatabaseAdapter dbAdapter) : base(logger, dbAdapter)
    {
    }

    public void Save(IEnumerable<DataSourceDbo> dataSources)
    {
        foreach (var dataSource in dataSources)
        {
            // UpsertId runs first so the row exists; the update alone would change nothing for a
            // data source not yet stored.
            Execute(DataSourceSql.UpsertId, dataSource);
            Execute(DataSourceSql.Update, dataSource);
        }
    }

    public void SaveMinimal(IEnumerable<DataSourceDbo> dataSources)
    {
        foreach (var dataSource in dataSources)
        {
            Execute(DataSourceSql.UpsertId, dataSource);
            // Same two-step write, but only the minimal fields are updated.
            Execute(DataSourceSql.UpdateMinimal, dataSource);
        }
    }

    public void Delete(IEnumerable<Guid> dataSourceIds)
    {
        foreach (var id in dataSourceIds)
        {
            Execute(DataSourceSql.Delete, new { Id = id });
        }
    }

    public void SetToRowsNeedDownloading(IEnumerable<DataSourceDbo> dataSources)
    {
        foreach (var dataSource in dataSources)
        {
            Execute(DataSourceSql.SetRowsToNeedDownloading, dataSource);
        }
    }

    public IEnumerable<DataSourceDbo> GetDataSourcesToDownload() => GetMany<DataSourceDbo>(DataSourceSql.GetDataSourcesToDownload);

    /// <summary>
    /// Only the id and rows sync date are passed on; ToList runs the query here and not on each
    /// enumeration.
    /// </summary>
    public IEnumerable<DataSourceRowsSyncDate> GetDataSourcesToDownloadRowsFor() =>
        GetMany<DataSourceDbo>(DataSourceSql.GetDataSourcesToDownloadRowsFor)
            .Select(x => new DataSourceRowsSyncDate { DataSourceId = x.Id, RowsSyncDate = x.RowsSyncDate })
            .ToList();

    public void SetAsRowsDownloaded(Guid dataSourceId) => Execute(DataSourceSql.SetAsRowsDownloaded, new { Id = dataSourceId });
}
