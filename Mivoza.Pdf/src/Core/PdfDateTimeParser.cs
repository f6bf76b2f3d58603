using System;
using System.Globalization;
using Mivoza.Pdf.NetStandard;

namespace Mivoza.Pdf.Core
{
	/// <summary>
	/// Shows PDF dates (D:YYYYMMDDHHmmSSOHH'mm') as text.
	/// </summary>
	internal static class PdfDateTimeParser
	{
		/// <summary>
		/// The date as a line of a signature appearance, in local time; text that is no PDF
		/// date is shown as it is.
		/// </summary>
		internal static string Format(string pdfDate)
		{
			DateTime value = PdfValueConverter.ParsePdfDate(pdfDate);
			if (value == DateTime.MinValue)
			{
				return pdfDate;
			}
			return "Date: " + value.ToString("yyyy.MM.dd HH:mm:ss zzz", CultureInfo.InvariantCulture);
		}
	}
}
