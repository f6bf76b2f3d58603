/*
 * Row type for a SQLite table of tag names, keyed by FormTagId.
 */
using SQLite;

namespace Client.Core.Upgrade
{
	public class FormTags
	{
		[PrimaryKey]
		public string FormTagId { get; set; }
		public string Name { get; set; }
	}
}
