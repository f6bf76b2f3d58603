using System;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.NetStandard;

namespace Mivoza.Pdf.LogicalStructure
{
	/// <summary>
	/// List PdfStandardListAttribute (ISO 32000-1:2008, Section 14.8.5.4).
	/// </summary>
	public class PdfStandardListAttribute : PdfStructureElementAttribute
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="PdfStandardListAttribute"/> class.
		/// </summary>
		public PdfStandardListAttribute()
		{
			// Every attribute object written by this class identifies itself as the List owner
			// before any other key is added.
			CosDictionary[PdfNames.O] = PdfNames.List; //required
		}

		/// <summary>
		/// Gets or sets the list numbering.
		/// </summary>
		/// <value>
		/// The list numbering.
		/// </value>
		public PdfStandardListNumbering ListNumbering
		{
			get
			{
				return EnumHelper.ParseEnum(CosDictionary.GetKeyValueAsString(PdfNames.ListNumbering, String.Empty), PdfStandardListNumbering.None);
			}
			set
			{
				CosDictionary[PdfNames.ListNumbering] = new PdfCosName("/" + value.ToString());
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether this instance is continued list.
		/// </summary>
		/// <value>
		/// <c>true</c> if this instance is continued list; otherwise, <c>false</c>.
		/// </value>
		public bool IsContinuedList
		{
			get
			{
				return CosDictionary.GetKeyValueAsBool(PdfNames.ContinuedList, false);
			}
			set
			{
				CosDictionary[PdfNames.ContinuedList] = new PdfCosBoolean(value);
			}
		}

		/// <summary>
		/// Gets or sets the continued from.
		/// </summary>
		/// <value>
		/// The continued from.
		/// </value>
		public string ContinuedFrom
		{
			get
			{
				// Null is returned when the key is absent, so callers must handle null.
				return CosDictionary.GetKeyValueAsString(PdfNames.ContinuedFrom, null);
			}
			set
			{
				// Assigning null stores null under the key instead of writing an empty string.
				CosDictionary[PdfNames.ContinuedFrom] = value != null ? new PdfCosString(value) : null;
			}
		}
	}
}
