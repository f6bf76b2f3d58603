/*
 * Empty column view model with no state or behaviour beyond its constructor.
 */
namespace Client.Core.ViewModels
{
	public class TableColumnViewModel
	{
		public TableColumnViewModel() {}
	}
}
