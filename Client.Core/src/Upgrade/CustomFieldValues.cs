/*
 * Row type for a SQLite table of custom field values, keyed by CustomFieldValueId, that links a
 * CustomFieldId to an EntityId. Its dates are stored as strings, and typed columns (bool, date,
 * time, decimal and coordinates) sit beside the text Value.
 */
using SQLite;

namespace Client.Core.Upgrade
{
	public class CustomFieldValues
	{
		[PrimaryKey]
		public string CustomFieldValueId { get; set; }

		public string CustomFieldId { get; set; }

		public string EntityId { get; set; }

		public string Value { get; set; }

		public string DeletedDate { get; set; }

		public string LastUpdatedBy { get; set; }

		public string LastUpdatedDate { get; set; }

		public string ClientId { get; set; }

		public string CreatedBy { get; set; }

		public string CreatedDate { get; set; }

		public double Latitude { get; set; }

		public double Longitude { get; set; }
		public bool BoolValue { get; set; }
		public string DateTimeValue { get; set; }
		public string DateValue { get; set; }
		public string TimeValue { get; set; }
		public double DecimalValue { get; set; }
	}
}
