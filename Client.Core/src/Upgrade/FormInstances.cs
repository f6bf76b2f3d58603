using SQLite;

namespace Client.Core.Upgrade
{
	/// <summary>
	/// Row of the old FormInstances table. Dates are kept as strings; SyncStatus above zero
	/// marks a form not yet sent.
	/// </summary>
	public class FormInstances
	{
		[PrimaryKey]
		public string FormInstanceId { get; set; }
		public string FormId { get; set; }
		public string Name { get; set; }
		public string EmployeeId { get; set; }
		public string GroupId { get; set; }
		public string CreatedBy { get; set; }
		public string LastUpdatedDate { get; set; }
		public string CompletedDate { get; set; }
		public string DeletedDate { get; set; }
		public double? Latitude { get; set; }
		public double? Longitude { get; set; }
		public int SyncStatus { get; set; }
	}
}
