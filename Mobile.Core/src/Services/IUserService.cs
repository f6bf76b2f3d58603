/*
 * Handles users: saving one or many, deleting by id, and storing the current user's group ids and
 * permissions. It also looks users up by user name and uploads the current user.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Mobile.Common.Dbos;
using Mobile.Common.Enums;
using User = Mobile.Common.Dbos.UserDbo;

namespace Mobile.Core.Services;

public interface IUserService
{
    void Save(IEnumerable<UserDbo> users);
    void Save(UserDbo user);
    void Delete(IEnumerable<Guid> userIds);
    void SaveUserGroupIds(IEnumerable<Guid> groupIds);
    Task SavePermissions(IDictionary<string, bool> persmissions);
    /// <summary>
    /// User is an alias for UserDbo, so this returns the same type that Save accepts.
    /// </summary>
    User GetByUserName(string userName);
    Task UploadCurrentUser(CancellationToken cancellationToken);
}
