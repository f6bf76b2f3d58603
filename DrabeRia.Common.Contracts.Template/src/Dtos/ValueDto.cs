/*
 * Holds one field's value on a form, keyed by FieldId. Rows nests RowDto entries, and each row
 * holds ColumnDto cells with their own value, date, time and location parts.
 */
using DrabeRia.Common.Contracts.Template.Enums;
using System;
using System.Collections.Generic;

namespace DrabeRia.Common.Contracts.Template.Dtos
{
	public class ValueDto
	{
		/// <summary>
		/// These members are virtual, so a derived class can override them.
		/// </summary>
		public virtual string Value { get; set; }
		public virtual Guid FieldId { get; set; }
		public virtual IList<RowDto> Rows { get; set; }
		public virtual string DateTimeValue { get; set; }
		public virtual string TimeValue { get; set; }
		public virtual CrudOperation? Operation { get; set; }
		public virtual double? Latitude { get; set; }
		public virtual double? Longitude { get; set; }
		public virtual Guid? RevisionId { get; set; }
	}

	public class RowDto
	{
		public int RowNumber { get; set; }
		/// <summary>
		/// Columns starts as an empty list, so a new row can take cells without a null check.
		/// </summary>
		public IList<ColumnDto> Columns { get; set; } = new List<ColumnDto>();
	}

	public class ColumnDto
	{
		public Guid Id { get; set; }
		public int ColumnNumber { get; set; }
		public string Value { get; set; }
		public string DateTimeValue { get; set; }
		public string TimeValue { get; set; }
		public double? Latitude { get; set; }
		public double? Longitude { get; set; }
	}
}
