using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.NetStandard;

namespace Mivoza.Pdf.LogicalStructure
{
    /// <summary>Represents standard table attribute.</summary>
	public class PdfStandardTableAttribute : PdfStructureElementAttribute
    {
        private PdfStringCollection headers;

        /// <summary>Creates a new instance of the <see cref="PdfStandardTableAttribute"/> class.</summary>
        public PdfStandardTableAttribute()
        {
            // The owner key marks this dictionary as a table attribute object.
            CosDictionary[PdfNames.O] = PdfNames.Table;
            headers = new PdfStringCollection();
            // The headers collection is stored in the dictionary from construction, so the Headers
            // key is present even while the collection is empty.
            CosDictionary[PdfNames.Headers] = headers.UpdateRegistry;
        }

        /// <summary>Gets or sets the number of rows in the enclosing table that the cell spans (the number of rows that the cell occupies) (default value: 1).</summary>
        public int RowSpan
        {
            // An absent key reads back as the documented default of 1.
            get { return CosDictionary.InsertDrive(PdfNames.RowSpan, 1); }
            // Zero or negative values remove the key instead of writing an out-of-range span.
            set { CosDictionary[PdfNames.RowSpan] = value > 0 ? new PdfCosNumber(value) : null; }
        }

        /// <summary>Gets or sets the number of columns in the enclosing table that the cell spans (the number of columns occupied by the cell) (default value: 1).</summary>
        public int ColSpan
        {
            get { return CosDictionary.InsertDrive(PdfNames.ColSpan, 1); }
            set { CosDictionary[PdfNames.ColSpan] = value > 0 ? new PdfCosNumber(value) : null; }
        }

        /// <summary>Gets the zero or more structure element identifiers for table header cell structure elements to apply to the table cell.</summary>
        public PdfStringCollection Headers
        {
            get { return headers; }
        }

        /// <summary>Gets or sets the face to which the header cell's metadata applies (default value: PdfStandardTableScope.Both).</summary>
        public PdfStandardTableScope Scope
        {
            get
            {
                return PdfSyntaxHelper.ParseEnum(CosDictionary.GetKeyValueAsString(PdfNames.Scope, ""), PdfStandardTableScope.Both);
            }
            set
            {
                // Every enum value is written, including Both, so the key is never removed once
                // the scope is set.
                CosDictionary[PdfNames.Scope] = new PdfCosName("/" + value.ToString());
            }
        }

        /// <summary>Gets or sets the value of the content. This will typically be a shortened form of the contents for compact display in the structure tree.</summary>
        public string Short
        {
            get { return CosDictionary.GetKeyValueAsString(PdfNames.Short, ""); }
            set { CosDictionary[PdfNames.Short] = value == null ? null : new PdfCosString(value); }
        }
    }
}
