/*
 * Saves or deletes folders, with a separate entry point for folders received after login.
 */
using System;
using System.Collections.Generic;
using Mobile.Common.Dbos;

namespace Mobile.Core.Services;

public interface IFolderService
{
    void AddAfterLogin(IEnumerable<FolderDbo> folders);
    void SaveFolders(IEnumerable<FolderDbo> folders);
    void DeleteFolders(IEnumerable<Guid> folderIds);
}
