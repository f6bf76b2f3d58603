/*
 * Declares listing a form's file-management files to upload and marking one uploaded with a
 * serialized model.
 */
using System;
using System.Collections.Generic;
using Mobile.Common.Dbos;

namespace Mobile.Core.Data.Repositories;

public interface IFileManagementFileRepository
{
    IEnumerable<FileManagementFileDbo> GetFilesToUpload(Guid formId);
    void SetAsUploaded(Guid id, string serializableModel);
}
