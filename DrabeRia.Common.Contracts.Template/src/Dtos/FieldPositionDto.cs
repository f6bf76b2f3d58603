/*
 * Links a field to a page. FieldPositionDto pairs a FieldId with a PageId, required integer X, Y,
 * W and H values, and optional display overrides. It can also carry per-row and per-column table
 * settings through TableRowPositionDto and TableColumnPositionDto. Its color, font name and
 * alignment getters return null when the stored string is null or empty.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace DrabeRia.Common.Contracts.Template.Dtos
{
	public class FieldPositionDto : IHasId
	{
		/// <summary>
		/// These fields keep the raw value as set; only the getters below turn an empty string into
		/// null.
		/// </summary>
		private string _backgroundColor;
		private string _color;
		private string _focusColor;
		private string _fontName;
		private string _align;

		public Guid Id { get; set; }
		public int X { get; set; }
		public int Y { get; set; }
		public int W { get; set; }
		public int H { get; set; }
		public Guid FieldId { get; set; }
		public Guid PageId { get; set; }
		public string BackgroundColor
		{
			get { return !string.IsNullOrEmpty(_backgroundColor) ? _backgroundColor : null; }
			set { _backgroundColor = value; }
		}
		public string Color
		{
			get { return !string.IsNullOrEmpty(_color) ? _color : null; }
			set { _color = value; }
		}
		public string FocusColor
		{
			get { return !string.IsNullOrEmpty(_focusColor) ? _focusColor : null; }
			set { _focusColor = value; }
		}
		public string FontName
		{
			get { return !string.IsNullOrEmpty(_fontName) ? _fontName : null; }
			set { _fontName = value; }
		}
		public int? FontSize { get; set; }
		public int? DisplayType { get; set; }
		public string Align
		{
			// Unlike FieldDto.Align, there is no default here: an empty or null alignment reads as
			// null.
			get { return !string.IsNullOrEmpty(_align) ? _align : null; }
			set { _align = value; }
		}
		public double? RowHeight { get; set; }
		public IList<TableRowPositionDto> Rows { get; set; }
		public IList<TableColumnPositionDto> Columns { get; set; }
		public int? Padding { get; set; }
		public double? LineHeight { get; set; }
		public int? TabIndex { get; set; }
		public Guid? ItemId { get; set; }
		public FormulaBag Formulas { get; set; }
		public bool? Visible { get; set; }
		public bool? WrapText { get; set; }
		public int? MaxSize { get; set; }
		public int? StartingRow { get; set; }
		public int? NumberOfRows { get; set; }
		public bool? UseDefaultDisplaySettings { get; set; }
		public string BorderColor { get; set; }
	}

	public class TableRowPositionDto
	{
		public int RowNumber { get; set; }
		public double? H { get; set; }
	}

	/// <summary>
	/// Column-level settings keyed by ColumnId. W and most flags are nullable, but X is a required
	/// int that defaults to 0.
	/// </summary>
	public class TableColumnPositionDto
	{
		public Guid ColumnId { get; set; }
		public int X { get; set; }
		public int? W { get; set; }
		public bool? Hidden { get; set; }
		public bool? Transparent { get; set; }
		public string Align { get; set; }
		public int? Padding { get; set; }
		public int? MaxSize { get; set; }
		public int? DisplayType { get; set; }
		public int? LineHeight { get; set; }
		public bool? WrapText { get; set; }
		public int? SchemaVersion { get; set; }
	}
}
