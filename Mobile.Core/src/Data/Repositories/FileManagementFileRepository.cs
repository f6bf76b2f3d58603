using Microsoft.Extensions.Logging;
using Mobile.Common.Dbos;
using Mobile.Core.Adapters;
using Mobile.Core.Data.Repositories.Sql;

namespace Mobile.Core.Data.Repositories;

/// <summary>
/// The form id goes into the pattern in its default Guid text, hyphenated, so a model that stores
/// the id in another form is not matched.
/// </summary>
public class FileManagementFileRepository : RepositoryBase, IFileManagementFileRepository
{
    public FileManagementFileRepository(ILogger<FileManagementFileRepository> logger, IDatabaseAdapter dbAdapter) : base(logger, dbAdapter)
    {
    }

    /// <summary>
    /// The form id is looked for anywhere in the serialized model.
    /// </summary>
    public IEnumerable<FileManagementFileDbo> GetFilesToUpload(Guid formId) =>
        GetMany<FileManagementFileDbo>(FileManagementFileSql.GetFilesToUpload, new { ContainsFormId = $"%{formId}%" });

    public void SetAsUploaded(Guid id, string serializableModel) =>
        Execute(FileManagementFileSql.SetAsUploaded, new { Id = id, SerializedModel = serializableModel });
}
