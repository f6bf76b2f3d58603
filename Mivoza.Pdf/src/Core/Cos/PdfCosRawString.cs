/*
 * Holds the text of a COS String object and rejects null or empty values on assignment. Save hands
 * the text unchanged to ConnectPage, with no escaping step like the one PdfCosName applies.
 */
using System;
using Mivoza.Pdf.NetStandard;

namespace Mivoza.Pdf.Core.Cos
{
	/// <summary>
	/// Does not override ViewAssistant, so the base version returns this same instance rather than
	/// a copy.
	/// </summary>
	internal class PdfCosRawString : PdfCosObject
	{
		internal PdfCosRawString() : base()
		{
			this.wrapperInstance = PdfCosObjectType.String;
		}

		internal PdfCosRawString(string value) : this()
		{
			this.Value = value;
		}

		internal string Value
		{
			get { return this.value; }

			set
			{
				if (value == null || value.Length == 0)
				{
					throw new ArgumentNullException("Value property cannot be null or empty.");
				}

				this.value = value;
			}
		}

		public override string ToString()
		{
			return this.value;
		}

		internal override void Save(PdfSaveContext saveContext, long objectNumber)
		{
			PdfTokenWriter.ConnectPage(saveContext.Stream, this.ToString());
		}

		protected internal override bool IsLogicalMatch(PdfCosObject objectToMatch)
		{
			PdfCosRawString otherString = objectToMatch as PdfCosRawString;
			if (otherString == null) return false;
			return (otherString.Value == this.Value);
		}

		private string value;
	}
}
