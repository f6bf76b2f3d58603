/*
 * Saves a batch of groups or deletes groups by id.
 */
using System;
using System.Collections.Generic;
using Mobile.Common.Dbos;

namespace Mobile.Core.Services;

public interface IGroupService
{
    void Save(IEnumerable<GroupDbo> groups);
    void Delete(IEnumerable<Guid> groupIds);
}
