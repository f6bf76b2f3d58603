/*
 * Defines one field and, in TableColumnDef, one column of a table field; FieldPositionDef and
 * DataLayoutPositionDef point at a field through FieldId, and FieldDef.Columns holds its
 * TableColumnDef entries. Both classes pair short wire names with EmitDefaultValue false so unset
 * options are left out of the serialized form. Many string getters turn an empty string into null,
 * and the MultiSelect getters turn false into null, so those values are dropped the same way and
 * read back as null. Some properties present in both classes use different wire names in each.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace DrabeRia.Common.Contracts.Shared.Types
{
    [DataContract]
    public class FieldDef : IFormula, DefModel
    {
        /// <summary>
        /// Id is written under its own name and even when it is Guid.Empty.
        /// </summary>
        [DataMember]
        public virtual Guid Id { get; set; }

        [DataMember(Name="n", EmitDefaultValue=false)]
        public virtual string Name { get; set; }

        /// <summary>
        /// The backing field keeps whatever was set, including an empty string; only the
        /// Description getter turns empty into null, so the serializer, reading through the getter,
        /// omits it and a later read yields null.
        /// </summary>
        private string _desc;
        [DataMember(Name="d", EmitDefaultValue = false)]
        public virtual string Description { get { return String.IsNullOrEmpty(_desc) ? null : _desc; } set { _desc = value; } }

        [DataMember(Name="it", EmitDefaultValue=false)]
        public virtual List<ItemDef> Items { get; set; }

        /// <summary>
        /// MultiSelect stores true, false or null, but the getter returns null for both false and
        /// null, so only true is ever written; e.g. setting false then reading gives null, and a
        /// deserialized object without ms also gives null.
        /// </summary>
        private bool? _multiselect;
        [DataMember(Name="ms", EmitDefaultValue = false)]
        public virtual bool? MultiSelect
        {
            get
            {
                return _multiselect.HasValue && _multiselect.Value ? _multiselect : null;
            }
            set
            {
                _multiselect = value;
            }
        }


        /// <summary>
        /// Type has no EmitDefaultValue false, so the field type is always written, even when it is
        /// the enum's default value; the Align getter below also reads it.
        /// </summary>
        [DataMember(Name="t")]
        public virtual FieldType Type { get; set; }

        /// <summary>
        /// Not marked Obsolete here, unlike the ict member on DataLayoutPositionDef.
        /// </summary>
        [DataMember(Name="ict", EmitDefaultValue = false)]
        public virtual Guid? ItemCollectionTemplateId { get; set; }

        /// <summary>
        /// RowHeight and Rows are marked Obsolete but keep their DataMember, so they are still read
        /// and written; Obsolete only raises compiler warnings. FieldPositionDef has members with
        /// the same names and wire names.
        /// </summary>
        [Obsolete]
        [DataMember(Name="rh", EmitDefaultValue = false)]
        public virtual double? RowHeight { get; set; }

        [Obsolete]
        [DataMember(Name = "rs", EmitDefaultValue = false)]
        public virtual List<RowPropsDef> Rows { get; set; }

        /// <summary>
        /// Columns holds TableColumnDef entries, each with its own Id and a FieldId.
        /// </summary>
        [DataMember(Name = "c", EmitDefaultValue = false)]
        public virtual List<TableColumnDef> Columns { get; set; }

        /// <summary>
        /// DefaultValue follows the empty-to-null rule, so an empty default is not serialized.
        /// </summary>
        private string _defaultValue;
        [DataMember(Name = "dv", EmitDefaultValue = false)]
        public virtual string DefaultValue 
        { 
            get { return String.IsNullOrEmpty(_defaultValue) ? null : _defaultValue; } 
            set { _defaultValue = value; }
        }

        [DataMember(Name = "lk", EmitDefaultValue = false)]
        public virtual bool? Locked { get; set; }

        [DataMember(Name = "lfv", EmitDefaultValue = false)]
        public virtual bool? LockFirstValue { get; set; }

        [DataMember(Name="uc", EmitDefaultValue = false)]
        public virtual bool? UseCurrent { get; set; }

        [DataMember(Name="r", EmitDefaultValue = false)]
        public virtual bool? Required { get; set; }

        [DataMember(Name="ao", EmitDefaultValue = false)]
        public virtual bool? AuthorOnly { get; set; }

        /// <summary>
        /// RetainImageAsAttachment is a string, not a bool, and follows the empty-to-null rule;
        /// ImageQuality below does not, so an empty ImageQuality is written as an empty string.
        /// </summary>
        private string _retainImageAsAttachment;
        [DataMember(Name = "ri", EmitDefaultValue = false)]
        public virtual string RetainImageAsAttachment
        {
            get { return String.IsNullOrEmpty(_retainImageAsAttachment) ? null : _retainImageAsAttachment; }
            set { _retainImageAsAttachment = value; }
        }

        [DataMember(Name = "iq", EmitDefaultValue = false)]
        public virtual string ImageQuality { get; set; }

        [DataMember(Name = "alo", EmitDefaultValue = false)]
        public virtual bool? AllowOther { get; set; }

        [DataMember(Name = "ovr", EmitDefaultValue = false)]
        public virtual bool? AllowOverride { get; set; }

        [DataMember(Name = "rc", EmitDefaultValue = false)]
        public virtual int? RowCount { get; set; }

        /// <summary>
        /// Keyboard uses wire name k here but kb on TableColumnDef.
        /// </summary>
        private string _keyboard;
        [DataMember(Name="k", EmitDefaultValue = false)]
        public virtual string Keyboard { get { return String.IsNullOrEmpty(_keyboard) ? null : _keyboard; } set { _keyboard = value; } }

        /// <summary>
        /// Formatting uses wire name f here, while on TableColumnDef f is FieldId and Formatting is
        /// fm; DataLayoutPositionDef also uses f for FieldId.
        /// </summary>
        private string _formatting;
        [DataMember(Name="f", EmitDefaultValue = false)]
        public virtual string Formatting { get { return String.IsNullOrEmpty(_formatting) ? null : _formatting; } set { _formatting = value; } }
        
        private string _datasource;
        [DataMember(Name="ds", EmitDefaultValue = false)]
        public virtual string DataSource { get { return String.IsNullOrEmpty(_datasource) ? null : _datasource; } set { _datasource = value; } }

        private string _displaycolumn;
        [DataMember(Name="dc", EmitDefaultValue = false)]
        public virtual string DisplayColumn { get { return String.IsNullOrEmpty(_displaycolumn) ? null : _displaycolumn; } set { _displaycolumn = value; } }

        /// <summary>
        /// Filter is a single string here, while TableColumnDef.Filters is a string array.
        /// </summary>
        private string _filter;
        [DataMember(Name="fl", EmitDefaultValue = false)]
        public virtual string Filter { get { return String.IsNullOrEmpty(_filter) ? null : _filter; } set { _filter = value; } }


        [DataMember(Name="s", EmitDefaultValue = false)]
        public virtual long? Seed { get; set; }

        /// <summary>
        /// Key is a plain DataMember, so a null Key is still written under the name Key.
        /// </summary>
        [DataMember]
        public virtual string Key { get; set; }

        /// <summary>
        /// Max and Min are nullable longs and are left out when null.
        /// </summary>
        [DataMember(Name="max", EmitDefaultValue = false)]
        public virtual long? Max { get; set; }

        [DataMember(Name="min", EmitDefaultValue = false)]
        public virtual long? Min { get; set; }

        [DataMember(Name="mc", EmitDefaultValue = false)]
        public virtual bool? MaskOnComplete { get; set; }

        [DataMember(Name="sm", EmitDefaultValue = false)]
        public virtual int? SigningMethod { get; set; }

        [DataMember(Name="dtst", EmitDefaultValue = false)]
        public virtual bool? DateStamp { get; set; }

        [DataMember(Name="cofc", EmitDefaultValue = false)]
        public virtual bool? ClearOnFieldChange { get; set; }

        [DataMember(Name="rmi", EmitDefaultValue = false)]
        public virtual bool? RequireMapImage { get; set; }

        [DataMember(Name="fd", EmitDefaultValue = false)]
        public virtual BackgroundCropDimensionDef BackgroundCropDimensions { get; set; }

        private string _color;

        [DataMember(Name="cl", EmitDefaultValue = false)]
        public virtual string Color
        {
            get { return String.IsNullOrEmpty(_color) ? null : _color; }
            set { _color = value; }
        }

        private string _font;
        [DataMember(Name="fn", EmitDefaultValue = false)]
        public virtual string FontName
        {
            get { return String.IsNullOrEmpty(_font) ? null : _font; }
            set { _font = value; }
        }

        [DataMember(Name="fs", EmitDefaultValue = false)]
        public virtual int? FontSize { get; set; }

        /// <summary>
        /// ExtraProperties has no DataMember, so DataContractSerializer does not write or read it;
        /// the same holds for Unused below.
        /// </summary>
        public virtual string ExtraProperties { get; set; }

        /// <summary>
        /// Align never returns null or empty: an unset or empty value falls back by Type, so a
        /// Sketch field reads "Top Left" and any other reads "Left". Because the getter always
        /// yields a string, EmitDefaultValue false never drops it and the fallback is written out;
        /// setting "" still reads back as the fallback.
        /// </summary>
        private string _align;
        [DataMember(Name="a", EmitDefaultValue = false)]
        public virtual string Align {
            get {
                // backwards compatability
                if (String.IsNullOrEmpty(_align))
                {
                    return Type == FieldType.Sketch ? "Top Left" : "Left";
                }
                return _align; 
            }
            set { _align = value; } 
        }

        public virtual bool Unused { get; set; }

        [DataMember(Name = "form", EmitDefaultValue = false)]
        public virtual FormulaBag Formulas { get; set; }

        /// <summary>
        /// Shared is a plain bool with no EmitDefaultValue false, so false is written too.
        /// </summary>
        [DataMember]
        public virtual bool Shared { get; set; }

        /// <summary>
        /// Did not add [DataMember(EmitDefaultValue = false)] so that it defaults ot localized short date pattern, which can differ by device type.
        /// </summary>
        [DataMember]
        public string DateTimeFormat { get; set; }

        /// <summary>
        /// CharacterLimit through AllowedFileTypes, and SyncToMobile, are plain DataMembers: nulls
        /// and false are written, not omitted.
        /// </summary>
        [DataMember]
        public int? CharacterLimit { get; set; }

        [DataMember]
        public int? MaxFileSize { get; set; }

        [DataMember]
        public int? MaxFileCount { get; set; }

        [DataMember]
        public int? MaxLength { get; set; }
        [DataMember]
        public string AllowedFileTypes { get; set; }

        [DataMember]
        public bool SyncToMobile { get; set; }
    }

    /// <summary>
    /// Defines one table column with its own Id, a FieldId and per-column copies of many field
    /// options; several members are marked Obsolete but keep their DataMember, so they are still
    /// serialized, and ColumnPositionDef has members with several of the same names.
    /// </summary>
    [DataContract]
    public class TableColumnDef : DefModel
    {
        [DataMember]
        public virtual Guid Id { get; set; }

        [DataMember(Name = "n", EmitDefaultValue = false)]
        public virtual string Name { get; set; }

        /// <summary>
        /// Description is a plain DataMember without the empty-to-null getter FieldDef uses, so
        /// null and empty strings are both written.
        /// </summary>
        [DataMember]
        public virtual string Description { get; set; }

        /// <summary>
        /// SortOrder, ColumnNumber and Type have no EmitDefaultValue false, so zero values are
        /// written; Type is an int here, not FieldType.
        /// </summary>
        [DataMember(Name = "so")]
        public virtual int SortOrder { get; set; }

        [DataMember(Name = "cn")]
        public virtual int ColumnNumber { get; set; }

        [DataMember(Name = "t")]
        public virtual int Type { get; set; }

        [Obsolete]
        [DataMember]
        public virtual int X { get; set; }

        /// <summary>
        /// Hidden is an int? here, while ColumnPositionDef.Hidden is a bool?.
        /// </summary>
        [Obsolete]
        [DataMember(Name = "h", EmitDefaultValue = false)]
        public virtual int? Hidden { get; set; }

        [Obsolete]
        [DataMember(Name = "tr", EmitDefaultValue = false)]
        public virtual bool? Transparent { get; set; }

        /// <summary>
        /// DefaultValues is a list of strings, unlike FieldDef's single DefaultValue, and an empty
        /// list is still written since only null is skipped.
        /// </summary>
        [DataMember(Name = "d", EmitDefaultValue = false)]
        public virtual List<string> DefaultValues { get; set; }

        /// <summary>
        /// Same getter as FieldDef.MultiSelect: false and null both read as null, so only true is
        /// written.
        /// </summary>
        private bool? _multiselect;
        [DataMember(Name = "ms", EmitDefaultValue = false)]
        public virtual bool? MultiSelect
        {
            get
            {
                return _multiselect.HasValue && _multiselect.Value ? _multiselect : null;
            }
            set
            {
                _multiselect = value;
            }
        }

        [DataMember(Name = "it", EmitDefaultValue = false)]
        public virtual List<ItemDef> Items { get; set; }


        [DataMember(Name = "ict", EmitDefaultValue = false)]
        public virtual Guid? ItemCollectionTemplateId { get; set; }


        /// <summary>
        /// FieldId uses wire name f and is dropped when Guid.Empty, which reads back as Guid.Empty
        /// anyway.
        /// </summary>
        [DataMember(Name = "f", EmitDefaultValue = false)]
        public virtual Guid FieldId { get; set; }

        private string _formatting;
        [DataMember(Name = "fm", EmitDefaultValue = false)]
        public virtual string Formatting
        {
            get { return String.IsNullOrEmpty(_formatting) ? null : _formatting; }
            set { _formatting = value; }
        }
        [Obsolete]
        private string _align; // backwards compatibility
        [Obsolete]
        [DataMember(Name = "a", EmitDefaultValue = false)]
        public virtual string Align
        {
            get { return String.IsNullOrEmpty(_align) ? null : _align; }
            set { _align = value; }
        }

        // needed to add for backwards compatibility
        private string _datasource;
        [DataMember(Name = "ds", EmitDefaultValue = false)]
        public virtual string DataSource
        {
            get { return String.IsNullOrEmpty(_datasource) ? null : _datasource; }
            set { _datasource = value; }
        }

        private string _displaycolumn;
        [DataMember(Name = "dc", EmitDefaultValue = false)]
        public virtual string DisplayColumn
        {
            get { return String.IsNullOrEmpty(_displaycolumn) ? null : _displaycolumn; }
            set { _displaycolumn = value; }
        }

        /// <summary>
        /// Filters reads as null for both a null and a zero-length array, so e.g. new string[0] is
        /// not written and deserializes as null.
        /// </summary>
        private string[] _filters; // set to string[] since this is what FSS expects
        [DataMember(Name = "fl", EmitDefaultValue = false)]
        public virtual string[] Filters
        {
            get { return _filters == null || _filters.Length == 0 ? null : _filters; }
            set { _filters = value; }
        }

        /// <summary>
        /// This was moved to the columnMapping object
        /// </summary>
        [Obsolete]
        [DataMember(Name = "p", EmitDefaultValue = false)]
        public virtual int? Padding { get; set; }

        [Obsolete]
        [DataMember(Name = "mx", EmitDefaultValue = false)]
        public virtual int? MaxSize { get; set; }

        [DataMember(Name = "ao", EmitDefaultValue = false)]
        public virtual bool? AuthorOnly { get; set; }

        private string _retainImageAsAttachment;
        [DataMember(Name = "ri", EmitDefaultValue = false)]
        public virtual string RetainImageAsAttachment
        {
            get { return String.IsNullOrEmpty(_retainImageAsAttachment) ? null : _retainImageAsAttachment; }
            set { _retainImageAsAttachment = value; }
        }

        [DataMember(Name = "iq", EmitDefaultValue = false)]
        public virtual string ImageQuality { get; set; }

        [DataMember(Name = "alo", EmitDefaultValue = false)]
        public virtual bool? AllowOther { get; set; }

        [DataMember(Name = "ovr", EmitDefaultValue = false)]
        public virtual bool? AllowOverride { get; set; }

        [Obsolete]
        [DataMember(Name = "dt", EmitDefaultValue = false)]
        public virtual int? DisplayType { get; set; }

        private string _keyboard;
        [DataMember(Name = "kb", EmitDefaultValue = false)]
        public virtual string Keyboard { get { return String.IsNullOrEmpty(_keyboard) ? null : _keyboard; } set { _keyboard = value; } }

        [DataMember(Name = "lk", EmitDefaultValue = false)]
        public virtual bool? Locked { get; set; }

        [DataMember(Name = "lfv", EmitDefaultValue = false)]
        public virtual bool? LockFirstValue { get; set; }

        [DataMember(Name = "uc", EmitDefaultValue = false)]
        public virtual bool? UseCurrent { get; set; }

        [Obsolete]
        [DataMember(Name = "lh", EmitDefaultValue = false)]
        public virtual int? LineHeight { get; set; }

        [DataMember(Name = "cofc", EmitDefaultValue = false)]
        public virtual bool? ClearOnFieldChange { get; set; }

        [DataMember(Name = "dtst", EmitDefaultValue = false)]
        public virtual bool? DateStamp { get; set; }

        [DataMember(Name = "rmi", EmitDefaultValue = false)]
        public virtual bool? RequireMapImage { get; set; }

        [Obsolete]
        private string _color;
        [Obsolete]
        [DataMember(Name = "cl", EmitDefaultValue = false)]
        public virtual string Color
        {
            get { return String.IsNullOrEmpty(_color) ? null : _color; }
            set { _color = value; }
        }


        [Obsolete]
        private string _font;
        [Obsolete]
        [DataMember(Name = "fn", EmitDefaultValue = false)]
        public virtual string FontName
        {
            get { return String.IsNullOrEmpty(_font) ? null : _font; }
            set { _font = value; }
        }

        [Obsolete]
        [DataMember(Name = "fs", EmitDefaultValue = false)]
        public virtual int? FontSize { get; set; }

        /// <summary>
        /// Not a DataMember, so it is not part of the serialized contract.
        /// </summary>
        public virtual string ExtraProperties { get; set; }

        /// <summary>
        /// Did not add [DataMember(EmitDefaultValue = false)] so that it defaults ot localized short date pattern, which can differ by device type.
        /// </summary>
        [DataMember]
        public string DateTimeFormat { get; set; }

        /// <summary>
        /// CharacterLimit and SigningMethod are plain DataMembers here, so nulls are written,
        /// whereas FieldDef.SigningMethod is omitted when null.
        /// </summary>
        [DataMember]
        public int? CharacterLimit { get; set; }

        [DataMember]
        public int? SigningMethod { get; set; }
    }
}
