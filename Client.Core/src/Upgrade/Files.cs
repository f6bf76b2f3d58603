using SQLite;

namespace Client.Core.Upgrade
{
	/// <summary>
	/// Row of the old Files table. Data holds either an image data URI or the path of the file.
	/// </summary>
	public class Files
	{
		[PrimaryKey]
		public string FileId { get; set; }
		public string Data { get; set; }
		public int Height { get; set; }
		public int Width { get; set; }
		public int SyncStatus { get; set; }
	}
}
