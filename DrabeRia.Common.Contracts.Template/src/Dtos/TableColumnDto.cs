/*
 * Describes one table column of a field, linked back by FieldId, with its own items, default
 * values and input options. As in FieldDto, string getters return null for null or empty values,
 * and MultiSelect reads as null unless it is true. Filters does the same for an empty list.
 * Several layout and styling members are marked obsolete, while TableColumnPositionDto carries
 * comparable per-column settings.
 */
using DrabeRia.Common.Contracts.Template.Enums;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DrabeRia.Common.Contracts.Template.Dtos
{
	public class TableColumnDto : IHasId
	{
		private bool? _multiselect;
		private string _formatting;
		private string _align;
		private string _datasource;
		private string _displaycolumn;
		private IList<string> _filters;
		private string _retainImageAsAttachment;
		private string _keyboard;
		private string _color;
		private string _fontName;

		public Guid Id { get; set; }
		public string Name { get; set; }
		public string Description { get; set; }
		public int SortOrder { get; set; }
		public int ColumnNumber { get; set; }
		/// <summary>
		/// This is a plain int, unlike FieldDto.Type, which uses the FieldType enum.
		/// </summary>
		public int Type { get; set; }
		[Obsolete]
		public int X { get; set; }
		[Obsolete]
		public int? Hidden { get; set; }
		[Obsolete]
		public bool? Transparent { get; set; }
		public IList<string> DefaultValues { get; set; }
		public bool? MultiSelect
		{
			// For example, setting false reads back as null, while setting true reads back as
			// true.
			get { return _multiselect == true ? _multiselect : null; }
			set { _multiselect = value; }
		}
		public IList<ItemDto> Items { get; set; }
		public Guid? ItemCollectionTemplateId { get; set; }
		public Guid FieldId { get; set; }
		public string Formatting
		{
			get { return !string.IsNullOrEmpty(_formatting) ? _formatting : null; }
			set { _formatting = value; }
		}
		/// <summary>
		/// The obsolete Align, Color and FontName still turn an empty string into null on read. The
		/// obsolete X, Hidden, Transparent, Padding, MaxSize, DisplayType, LineHeight and FontSize
		/// are plain stored values.
		/// </summary>
		[Obsolete]
		public string Align
		{
			get { return !string.IsNullOrEmpty(_align) ? _align : null; }
			set { _align = value; }
		}
		public string DataSource
		{
			get { return !string.IsNullOrEmpty(_datasource) ? _datasource : null; }
			set { _datasource = value; }
		}
		public string DisplayColumn
		{
			get { return !string.IsNullOrEmpty(_displaycolumn) ? _displaycolumn : null; }
			set { _displaycolumn = value; }
		}
		public IList<string> Filters
		{
			// A null list and an empty list both read as null. A list with one or more entries is
			// returned as the same instance, so changes made through it reach the stored list.
			get { return _filters != null && _filters.Count() > 0 ? _filters : null; }
			set { _filters = value; }
		}
		[Obsolete]
		public int? Padding { get; set; }
		[Obsolete]
		public int? MaxSize { get; set; }
		public bool? AuthorOnly { get; set; }
		public string RetainImageAsAttachment
		{
			get { return !string.IsNullOrEmpty(_retainImageAsAttachment) ? _retainImageAsAttachment : null; }
			set { _retainImageAsAttachment = value; }
		}
		public string ImageQuality { get; set; }
		public bool? AllowOther { get; set; }
		public bool? AllowOverride { get; set; }
		[Obsolete]
		public int? DisplayType { get; set; }
		public string Keyboard
		{
			get { return !string.IsNullOrEmpty(_keyboard) ? _keyboard : null; }
			set { _keyboard = value; }
		}
		public bool? Locked { get; set; }
		public bool? LockFirstValue { get; set; }
		public bool? UseCurrent { get; set; }
		[Obsolete]
		public int? LineHeight { get; set; }
		public bool? ClearOnFieldChange { get; set; }
		public bool? DateStamp { get; set; }
		public bool? RequireMapImage { get; set; }
		[Obsolete]
		public string Color
		{
			get { return !string.IsNullOrEmpty(_color) ? _color : null; }
			set { _color = value; }
		}
		[Obsolete]
		public string FontName
		{
			get { return !string.IsNullOrEmpty(_fontName) ? _fontName : null; }
			set { _fontName = value; }
		}
		[Obsolete]
		public int? FontSize { get; set; }
		public string DateTimeFormat { get; set; }
		public int? CharacterLimit { get; set; }
		public SigningMethod? SigningMethod { get; set; }
	}
}
