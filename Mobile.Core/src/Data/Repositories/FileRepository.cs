using Microsoft.Extensions.Logging;
using Mobile.Common.Dbos;
using Mobile.Core.Adapters;

namespace Mobile.Core.Data.Repositories;

/// <summary>
/// A file with a RevisionId is still to be uploaded.
/// </summary>
public class FileRepository : RepositoryBase, IFileRepository
{
    public FileRepository(ILogger<FileRepository> logger, IDatabaseAdapter dbAdapter) : base(logger, dbAdapter)
    {
    }

    /// <summary>
    /// Records where a file is on the device; the rest of an existing row is kept.
    /// </summary>
    public void Upsert(FileDbo file)
    {
        Execute("insert into File (Id) select @Id where not exists (select Id from File where Id = @Id)", file);
        Execute("update File set Location = @Location where Id = @Id", file);
    }

    public IEnumerable<FileDbo> GetFormFilesToUpload(Guid formId) =>
        GetMany<FileDbo>("select * from File where FormId = @FormId and RevisionId is not null and (Deleted is null or Deleted = 0)", new { FormId = formId });

    public IEnumerable<FileDbo> GetFilesToUpload() =>
        GetMany<FileDbo>("select * from File where RevisionId is not null and (Deleted is null or Deleted = 0)");

    /// <summary>
    /// False when a file changed again during its upload; that file keeps its revision.
    /// </summary>
    public bool SetAsUploaded(IEnumerable<FileDbo> files)
    {
        var cleared = 0;
        foreach (var file in files)
        {
            cleared += Execute("update File set RevisionId = null where Id = @Id and RevisionId = @RevisionId", file);
        }

        return cleared == files.Count();
    }

    public void HardDelete(IEnumerable<Guid> fileIds)
    {
        foreach (var id in fileIds)
        {
            Execute("delete from File where Id = @Id", new { Id = id });
        }
    }
}
