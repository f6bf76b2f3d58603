/*
 * Declares user storage: batch save, delete by id, lookup by id or user name, and marking a user
 * as uploaded.
 */
using Mobile.Common.Dbos;
using System;
using System.Collections.Generic;

namespace Mobile.Core.Data.Repositories;

public interface IUserRepository : IRepository
{
    void Save(IEnumerable<UserDbo> users);
    void Delete(IEnumerable<Guid> userIds);
    UserDbo Get(Guid id);
    UserDbo GetByUserName(string userName);
    void SetAsUploaded(UserDbo user);
}
