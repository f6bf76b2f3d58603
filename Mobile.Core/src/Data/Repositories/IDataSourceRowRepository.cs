/*
 * Declares data source row storage: bulk saves, deletes by row id or by data source, and fetching
 * a source's latest row.
 */
using System;
using System.Collections.Generic;
using Mobile.Common.Dbos;

namespace Mobile.Core.Data.Repositories;

public interface IDataSourceRowRepository : IRepository
{
    void DeleteAllRowsForDataSources(IEnumerable<Guid> dataSourceIds);
    void SaveDataSourceRows(IEnumerable<DataSourceRowDbo> rows);
    void DeleteDataSourceRows(IEnumerable<Guid> rowIds);
    DataSourceRowDbo GetLatestRow(Guid dataSourceId);
}
