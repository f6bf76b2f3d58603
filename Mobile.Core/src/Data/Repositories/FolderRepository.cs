using Microsoft.Extensions.Logging;
using Mobile.Common.Dbos;
using Mobile.Core.Adapters;
using Mobile.Core.Data.Repositories.Sql;

namespace Mobile.Core.Data.Repositories;

public class FolderRepository : RepositoryBase, IFolderRepository
{
    public FolderRepository(ILogger<FolderRepository> logger, IDatabaseAdapter dbAdapter) : base(logger, dbAdapter)
    {
    }

    public void Save(IEnumerable<FolderDbo> folders)
    {
        foreach (var folder in folders)
        {
            // Insert the id first so UpdateFolder has a row to write, for new and existing folders
            // alike.
            Execute(FolderSql.UpsertId, folder);
            Execute(FolderSql.UpdateFolder, folder);
        }
    }

    public void Delete(IEnumerable<Guid> folderIds)
    {
        foreach (var id in folderIds)
        {
            Execute(FolderSql.Delete, new { Id = id });
        }
    }

    /// <summary>
    /// Removes every stored folder in one statement.
    /// </summary>
    public void DeleteAll() => Execute(FolderSql.DeleteAll);
}
