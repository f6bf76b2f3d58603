/*
 * Folder list entry: a name, a selection flag and nested child list items.
 */
using Client.Core.Helpers;

namespace Client.Core.ViewModels
{
	public class FolderListViewModel : IListItem
	{
		public string Name { get; set; }
		public ObservableRangeCollection<IListItem> Items { get; set; }
		public bool IsSelected { get; set; }

		public FolderListViewModel ()
		{
		}
	}
}
