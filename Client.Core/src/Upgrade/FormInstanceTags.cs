/*
 * Row type for a SQLite table that links a form instance to a form tag, keyed by
 * FormInstanceTagId.
 */
using SQLite;

namespace Client.Core.Upgrade
{
	public class FormInstanceTags
	{
		[PrimaryKey]
		public string FormInstanceTagId { get; set; }
		public string FormInstanceId { get; set; }
		public string FormTagId { get; set; }
		public string DeletedDate { get; set; }
	}
}
