/*
 * Passes folder changes to the folder repository, and each method returns without touching storage
 * when given an empty sequence.
 */
using Mobile.Common.Dbos;
using Mobile.Core.Data.Repositories;

namespace Mobile.Core.Services;

public class FolderService : IFolderService
{
	private readonly IFolderRepository _folderRepository;

	public FolderService( IFolderRepository folderRepository )
	{
		_folderRepository = folderRepository;
	}

	/// <summary>
	/// Replaces the whole stored set with the new folders. An empty login result returns early, so
	/// existing folders are kept rather than wiped.
	/// </summary>
	public void AddAfterLogin( IEnumerable<FolderDbo> folders )
	{
		if ( !folders.Any() )
		{
			return;
		}

		_folderRepository.DeleteAll();
		_folderRepository.BulkInsert( folders );
	}

	public void SaveFolders( IEnumerable<FolderDbo> folders )
	{
		if ( !folders.Any() )
		{
			return;
		}

		_folderRepository.Save( folders );
	}

	public void DeleteFolders( IEnumerable<Guid> folderIds )
	{
		if ( !folderIds.Any() )
		{
			return;
		}

		_folderRepository.Delete( folderIds );
	}
}
