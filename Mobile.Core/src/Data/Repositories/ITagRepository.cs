/*
 * Declares tag record storage: saving many, deleting by id, or deleting all.
 */
using System;
using System.Collections.Generic;
using Mobile.Common.Dbos;

namespace Mobile.Core.Data.Repositories;

public interface ITagRepository : IRepository
{
    void Save(IEnumerable<TagDbo> tags);
    void Delete(IEnumerable<Guid> tagIds);
    void DeleteAll();
}
