/*
 * Declares saving and reading boolean permissions by string key.
 */
using Mobile.Common.Dbos;

namespace Mobile.Core.Data.Repositories;

public interface IPermissionRepository : IRepository
{
    void SavePermission(string key, bool value);
    bool GetPermission(string key);
}
