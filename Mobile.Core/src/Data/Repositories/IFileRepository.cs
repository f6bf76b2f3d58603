/*
 * Declares file record storage: upsert, listing files to upload overall or for one form, marking
 * uploaded with a bool result, and hard delete.
 */
using System;
using System.Collections.Generic;
using Mobile.Common.Dbos;

namespace Mobile.Core.Data.Repositories;

public interface IFileRepository : IRepository
{
    void Upsert(FileDbo file);
    IEnumerable<FileDbo> GetFormFilesToUpload(Guid formId);
    IEnumerable<FileDbo> GetFilesToUpload();
    bool SetAsUploaded(IEnumerable<FileDbo> files);
    void HardDelete(IEnumerable<Guid> fileIds);
}
