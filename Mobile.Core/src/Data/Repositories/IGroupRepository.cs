/*
 * Declares group record storage: saving many groups and deleting groups by id.
 */
using System;
using System.Collections.Generic;
using Mobile.Common.Dbos;

namespace Mobile.Core.Data.Repositories;

public interface IGroupRepository : IRepository
{
    void Save(IEnumerable<GroupDbo> groups);
    void Delete(IEnumerable<Guid> groupIds);
}
