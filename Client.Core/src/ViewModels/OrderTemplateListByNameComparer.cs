using System.Collections;
using System.Collections.Generic;
using Client.Core.DataAccessLayer;
using Client.Core.ServiceAccessLayer;
using DrabeRia.Common.Contracts.Shared.Types;
using Mobile.Common.Enums;

namespace Client.Core.ViewModels
{
	/// <summary>
	/// Folders come first; items of the same kind compare by name with string.Compare, which is
	/// culture-sensitive and puts a null name first.
	/// </summary>
	internal class OrderTemplateListByNameComparer : IComparer<IListItem>
	{
		public int Compare(IListItem x, IListItem y)
		{
			//folders should always be put first and then regular templates should be ordered
			bool xIsFolder = x is FolderListViewModel;
			bool yIsFolder = y is FolderListViewModel;
			if (xIsFolder == yIsFolder)
			{
				return string.Compare(x?.Name, y?.Name);
			}
			if (xIsFolder) return -1;
			else return 1; 		
		}
	}
}
