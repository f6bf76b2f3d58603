namespace Mivoza.Pdf.Graphics
{
	/// <summary>
	/// Represents Singapore Post barcode symbology (also known as SPOT or Singapore 4-state Barcode).
	/// </summary>
	public class PdfSingaporePostBarcode : PdfRm4sccBarcode
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="PdfSingaporePostBarcode"/> class.
		/// </summary>
		public PdfSingaporePostBarcode()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="PdfSingaporePostBarcode"/> class.
		/// </summary>
		/// <param name="data">Barcode data.</param>
		public PdfSingaporePostBarcode(string data)
			: base(data)
		{
		}
	}
}
