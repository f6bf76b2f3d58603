using Microsoft.Extensions.Logging;
using Mobile.Common.Dbos;
using Mobile.Core.Adapters;
using Mobile.Core.Data.Repositories.Sql;

namespace Mobile.Core.Data.Repositories;

public class DataSourceRowRepository : RepositoryBase, IDataSourceRowRepository
{
    public DataSourceRowRepository(ILogger<DataSourceRowRepository> logger, IDatabaseAdapter dbAdapter) : base(logger, dbAdapter)
    {
    }

    public void DeleteAllRowsForDataSources(IEnumerable<Guid> dataSourceIds)
    {
        foreach (var id in dataSourceIds)
        {
            // One delete per data source id; an empty list deletes nothing.
            Execute(DataSourceRowSql.DeleteAllRowsForDataSource, new { DataSourceId = id });
        }
    }

    public void SaveDataSourceRows(IEnumerable<DataSourceRowDbo> rows)
    {
        foreach (var row in rows)
        {
            // One upsert per row, in the order given; an empty list writes nothing.
            Execute(DataSourceRowSql.Upsert, row);
        }
    }

    public void DeleteDataSourceRows(IEnumerable<Guid> rowIds)
    {
        foreach (var id in rowIds)
        {
            Execute(DataSourceRowSql.Delete, new { Id = id });
        }
    }

    public DataSourceRowDbo GetLatestRow(Guid dataSourceId) => GetOne<DataSourceRowDbo>(DataSourceRowSql.GetLatestRow, new { DataSourceId = dataSourceId });
}
