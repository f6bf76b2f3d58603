/*
 * Declares folder record storage: saving many, deleting by id, or deleting all.
 */
using System;
using System.Collections.Generic;
using Mobile.Common.Dbos;

namespace Mobile.Core.Data.Repositories;

public interface IFolderRepository : IRepository
{
    void Save(IEnumerable<FolderDbo> folders);
    void Delete(IEnumerable<Guid> folderIds);
    void DeleteAll();
}
