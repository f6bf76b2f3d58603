/*
 * Saves or deletes tags, with a separate entry point for tags received after login.
 */
using System;
using System.Collections.Generic;
using Mobile.Common.Dbos;

namespace Mobile.Core.Services;

public interface ITagService
{
    void AddAfterLogin(IEnumerable<TagDbo> tags);
    void Save(IEnumerable<TagDbo> tags);
    void DeleteTags(IEnumerable<Guid> tagIds);
}
