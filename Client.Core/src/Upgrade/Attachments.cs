/*
 * Row type for a SQLite table of attachments, keyed by AttachmentId.
 */
using SQLite;

namespace Client.Core.Upgrade
{
	public class Attachments
	{
		[PrimaryKey]
		public string AttachmentId { get; set; }
		public string FileId { get; set; }
		public int SyncStatus { get; set; }
	}
}
