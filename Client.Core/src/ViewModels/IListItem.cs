/*
 * Contract for list items, requiring a Name string that can be read and set.
 */
namespace Client.Core.ViewModels;

public interface IListItem
{
	public string Name { get; set; }
}
