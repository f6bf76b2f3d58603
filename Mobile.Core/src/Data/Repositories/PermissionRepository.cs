using Microsoft.Extensions.Logging;
using Mobile.Common.Dbos;
using Mobile.Core.Adapters;
using Mobile.Core.Data.Repositories.Sql;

namespace Mobile.Core.Data.Repositories;

public class PermissionRepository : RepositoryBase, IPermissionRepository
{
    public PermissionRepository(ILogger<PermissionRepository> logger, IDatabaseAdapter dbAdapter) : base(logger, dbAdapter)
    {
    }

    /// <summary>
    /// One value per key; GetPermission reads it back and treats a missing key as false.
    /// </summary>
    public void SavePermission(string key, bool value) => Execute(PermissionSql.Upsert, new { Key = key, Value = value });

    /// <summary>
    /// A permission that was never saved counts as not granted.
    /// </summary>
    public bool GetPermission(string key) => GetOne<PermissionDbo>(PermissionSql.GetByKey, new { Key = key })?.Value ?? false;
}
