/*
 * Describes a template field and its options, together with its ItemDto choices and a
 * BackgroundCropDimension. Many string properties sit over private backing fields and return null
 * whenever the stored value is null or empty, so callers need only a null check. MultiSelect
 * likewise reads as null unless it holds true. Align is the one getter that supplies a default
 * instead, and it chooses that default from the field Type. Columns lists TableColumnDto entries
 * for the field.
 */
using DrabeRia.Common.Contracts.Template.Enums;
using System;
using System.Collections.Generic;

namespace DrabeRia.Common.Contracts.Template.Dtos
{
	public class FieldDto : IHasId
	{
		/// <summary>
		/// The backing fields keep exactly what was set, including empty strings; only the getters
		/// below change what is read.
		/// </summary>
		private string _desc;
		private bool? _multiselect;
		private string _defaultValue;
		private string _retainImageAsAttachment;
		private string _keyboard;
		private string _formatting;
		private string _datasource;
		private string _dataSourceOrigin;
		private string _displaycolumn;
		private string _filter;
		private string _color;
		private string _font;
		private string _align;

		public Guid Id { get; set; }
		public string Name { get; set; }
		public string Description
		{
			// For example, a value set to "" reads as null, while a value set to "Notes" reads
			// back as "Notes".
			get { return !string.IsNullOrEmpty(_desc) ? _desc : null; }
			set { _desc = value; }
		}
		public IList<ItemDto> Items { get; set; }
		public bool? MultiSelect
		{
			// Only true survives. A stored false and a stored null both read as null, so a reader
			// cannot tell an explicit false from an unset value.
			get { return _multiselect == true ? _multiselect : null; }
			set { _multiselect = value; }
		}
		public FieldType Type { get; set; }
		public SignatureType? SignatureType { get; set; }
		public SigningMethod? SigningMethod { get; set; }
		public int? MaxFileCount { get; set; }
		public int? MaxFileSize { get; set; }
		public int? MaxLength { get; set; }
		public string AllowedFileTypes { get; set; }
		public bool SyncToMobile { get; set; }
		public Guid? ItemCollectionTemplateId { get; set; }

		/// <summary>
		/// Marked obsolete together with Rows. FieldPositionDto also carries RowHeight and a Rows
		/// list of the same types.
		/// </summary>
		[Obsolete]
		public double? RowHeight { get; set; }
		[Obsolete]
		public IList<TableRowPositionDto> Rows { get; set; }
		public IList<TableColumnDto> Columns { get; set; }

		public string DefaultValue
		{
			get { return !string.IsNullOrEmpty(_defaultValue) ? _defaultValue : null; }
			set { _defaultValue = value; }
		}
		public bool? Locked { get; set; }
		public bool? LockFirstValue { get; set; }
		public bool? UseCurrent { get; set; }
		public bool? Required { get; set; }
		public bool? AuthorOnly { get; set; }
		public string RetainImageAsAttachment
		{
			get { return !string.IsNullOrEmpty(_retainImageAsAttachment) ? _retainImageAsAttachment : null; }
			set { _retainImageAsAttachment = value; }
		}
		public string ImageQuality { get; set; }
		public bool? AllowOther { get; set; }
		public bool? AllowOverride { get; set; }
		public int? RowCount { get; set; }

		public string Keyboard
		{
			get { return !string.IsNullOrEmpty(_keyboard) ? _keyboard : null; }
			set { _keyboard = value; }
		}
		public string Formatting
		{
			get { return !string.IsNullOrEmpty(_formatting) ? _formatting : null; }
			set { _formatting = value; }
		}
		public string DataSource
		{
			get { return !string.IsNullOrEmpty(_datasource) ? _datasource : null; }
			set { _datasource = value; }
		}
		public string DataSourceOrigin
		{
			get { return !string.IsNullOrEmpty(_dataSourceOrigin) ? _dataSourceOrigin : null; }
			set { _dataSourceOrigin = value; }
		}
		public string DisplayColumn
		{
			get { return !string.IsNullOrEmpty(_displaycolumn) ? _displaycolumn : null; }
			set { _displaycolumn = value; }
		}
		public string Filter
		{
			get { return !string.IsNullOrEmpty(_filter) ? _filter : null; }
			set { _filter = value; }
		}
		public int? Seed { get; set; }
		public string Key { get; set; }
		public long? Max { get; set; }
		public long? Min { get; set; }
		public bool? MaskOnComplete { get; set; }
		public bool? DateStamp { get; set; }
		public bool? ClearOnFieldChange { get; set; }
		public bool? RequireMapImage { get; set; }
		public BackgroundCropDimension BackgroundCropDimensions { get; set; }

		public string Color
		{
			get { return !string.IsNullOrEmpty(_color) ? _color : null; }
			set { _color = value; }
		}
		public string FontName
		{
			get { return !string.IsNullOrEmpty(_font) ? _font : null; }
			set { _font = value; }
		}
		public int? FontSize { get; set; }
		public string Align
		{
			// With no stored alignment, the default depends on Type: a Sketch field reads "Top
			// Left" and any other type reads "Left". A non-empty stored value such as "Right" is
			// returned as is, so unlike the other getters this one never returns null.
			get { return string.IsNullOrEmpty(_align) ? Type == FieldType.Sketch ? "Top Left" : "Left" : _align; }
			set { _align = value; }
		}
		public FormulaBag Formulas { get; set; }
		public bool Shared { get; set; }
		public string DateTimeFormat { get; set; }
		public int? CharacterLimit { get; set; }
	}

	/// <summary>
	/// An item as listed in FieldDto.Items, TableColumnDto.Items and ItemCollectionDto.Items.
	/// FieldId, ColumnId, ItemTemplateId, IsDefault and SortNumber are all optional.
	/// </summary>
	public class ItemDto : IHasId
	{
		public Guid Id { get; set; }
		public string DisplayName { get; set; }
		public string Value { get; set; }
		public Guid? FieldId { get; set; }
		public Guid? ColumnId { get; set; }
		public bool? IsDefault { get; set; }
		public Guid? ItemTemplateId { get; set; }
		public int? SortNumber { get; set; }
	}

	/// <summary>
	/// X, Y, W and H are all nullable, while PageNumber is a plain int that defaults to 0.
	/// </summary>
	public class BackgroundCropDimension
	{
		public int? X { get; set; }
		public int? Y { get; set; }
		public int? W { get; set; }
		public int? H { get; set; }
		public int PageNumber { get; set; }
	}
}
