using System;
using Mivoza.Pdf.Core.Exceptions;

namespace Mivoza.Pdf.Graphics
{

	/// <summary>
	/// Represents a PDF barcode exception.
	/// </summary>
	public class PdfBarcodeException : PdfException
	{
		/// <summary>
		/// Create new instance of the PdfBarcodeException class.
		/// </summary>
		/// <param name="message">Specifies a message string.</param>
		public PdfBarcodeException(String message) : base(message) { }
	}
}
