/*
 * Places one field on one page: FieldId and PageId link to a FieldDef and a PageDef, X, Y, W and H
 * give its box, and the rest sets how it is drawn, including table rows and columns through
 * RowPropsDef and ColumnPositionDef lists. Id, the box, the two ids, Formulas, StartingRow and
 * NumberOfRows are always written, even at zero, Guid.Empty or null; the other DataMembers are
 * left out when null, and the color, font and align strings turn an empty value into null first so
 * it is dropped too.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace DrabeRia.Common.Contracts.Shared.Types
{
    [DataContract]
    public class FieldPositionDef : IFormula, DefModel
    {
        [DataMember]
        public virtual Guid Id { get; set; }

        [DataMember]
        public virtual int X { get; set; }

        [DataMember]
        public virtual int Y { get; set; }

        [DataMember]
        public virtual int W { get; set; }

        [DataMember]
        public virtual int H { get; set; }

        [DataMember(Name="f")]
        public virtual Guid FieldId { get; set; }

        [DataMember(Name="p")]
        public virtual Guid PageId { get; set; }

        /// <summary>
        /// Like Color, FocusColor, FontName and Align below, this stores the raw value but reads an
        /// empty string back as null, so with EmitDefaultValue false an empty color is not written
        /// and deserializes as null.
        /// </summary>
        private string _backgroundColor;
        [DataMember(Name="bc", EmitDefaultValue = false)]
        public virtual string BackgroundColor
        {
            get { return String.IsNullOrEmpty(_backgroundColor) ? null : _backgroundColor; }
            set { _backgroundColor = value; }
        }

        private string _color;

        [DataMember(Name="c", EmitDefaultValue = false)]
        public virtual string Color
        {
            get { return String.IsNullOrEmpty(_color) ? null : _color; }
            set { _color = value; }
        }

        private string _focusColor;
        [DataMember(Name="fc", EmitDefaultValue = false)]
        public virtual string FocusColor
        {
            get { return String.IsNullOrEmpty(_focusColor) ? null : _focusColor; }
            set { _focusColor = value; }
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

        [DataMember(Name="dt", EmitDefaultValue = false)]
        public virtual int? DisplayType { get; set; }

        private string _align;
        [DataMember(Name="a", EmitDefaultValue = false)]
        public virtual string Align {
            get { return String.IsNullOrEmpty(_align) ? null : _align; }
            set { _align = value; }
        }

        /// <summary>
        /// FieldDef has members with these names and wire names rh and rs, marked Obsolete there.
        /// </summary>
        [DataMember(Name = "rh", EmitDefaultValue = false)]
        public virtual double? RowHeight { get; set; }

        [DataMember(Name= "rs", EmitDefaultValue = false)]
        public virtual List<RowPropsDef> Rows { get; set; }

        [DataMember(Name = "cl", EmitDefaultValue = false)]
        public virtual List<ColumnPositionDef> Columns { get; set; }

        [DataMember(Name = "pa", EmitDefaultValue = false)]
        public virtual int? Padding { get; set; }

        [DataMember(Name = "lh", EmitDefaultValue = false)]
        public virtual double? LineHeight { get; set; }

        [DataMember(Name = "ti", EmitDefaultValue = false)]
        public virtual int? TabIndex { get; set; }

        /// <summary>
        /// Has no DataMember, so DataContractSerializer leaves it out of the contract.
        /// </summary>
        public virtual string ExtraProperties { get; set; }

        [DataMember(Name = "i", EmitDefaultValue = false)]
        public virtual Guid? ItemId { get; set; }

        /// <summary>
        /// Unlike the other optional members, Formulas has no EmitDefaultValue false, so a null bag
        /// is written out explicitly.
        /// </summary>
        [DataMember(Name = "form")]
        public virtual FormulaBag Formulas { get; set; }

        [DataMember(Name = "vis", EmitDefaultValue = false)]
        public virtual bool? Visible { get; set; }

        [DataMember(Name = "wt", EmitDefaultValue = false)]
        public virtual bool? WrapText { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public virtual int? MaxSize { get; set; }

        /// <summary>
        /// StartingRow and NumberOfRows are plain DataMembers, so null values are written rather
        /// than omitted.
        /// </summary>
        [DataMember]
        public int? StartingRow { get; set; }

        [DataMember]
        public int? NumberOfRows { get; set; }
    }
}
