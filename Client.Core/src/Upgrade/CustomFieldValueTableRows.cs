using SQLite;

namespace Client.Core.Upgrade
{
	/// <summary>
	/// Row of the old CustomFieldValueTableRows table: one table row of a field value, with up to
	/// 25 columns.
	/// </summary>
	public class CustomFieldValueTableRows
	{
		/// <summary>
		/// sqlite-net takes the table name from the class and each column name from its property.
		/// Renaming either stops this type from reading the old table. The string key identifies
		/// the row.
		/// </summary>
		[PrimaryKey]
		public string CustomFieldValueTableRowId { get; set; }
		public string CustomFieldValueId { get; set; }
		public int RowNumber { get; set; }
		public string Column1 { get; set; }
		public string Column2 { get; set; }
		public string Column3 { get; set; }
		public string Column4 { get; set; }
		public string Column5 { get; set; }
		public string Column6 { get; set; }
		public string Column7 { get; set; }
		public string Column8 { get; set; }
		public string Column9 { get; set; }
		public string Column10 { get; set; }
		public string Column11 { get; set; }
		public string Column12 { get; set; }
		public string Column13 { get; set; }
		public string Column14 { get; set; }
		public string Column15 { get; set; }
		public string Column16 { get; set; }
		public string Column17 { get; set; }
		public string Column18 { get; set; }
		public string Column19 { get; set; }
		public string Column20 { get; set; }
		public string Column21 { get; set; }
		public string Column22 { get; set; }
		public string Column23 { get; set; }
		public string Column24 { get; set; }
		public string Column25 { get; set; }
	}
}
