namespace Mivoza.Pdf.Graphics
{
	/// <summary>
	/// Represents KIX barcode symbology.
	/// </summary>
	public class PdfKixBarcode : PdfRm4sccBarcode
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="PdfKixBarcode"/> class.
		/// </summary>
		public PdfKixBarcode()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="PdfKixBarcode"/> class.
		/// </summary>
		/// <param name="data">Barcode data.</param>
		public PdfKixBarcode(string data)
			: base(data)
		{
		}

		/// <summary>
		/// Initializes barcode fields.
		/// </summary>
		protected override void Initialize()
		{
			base.Initialize();
			// Clearing both symbols means no start or stop bars are drawn around the data.
			this.startSymbol = '\0';
			this.stopSymbol = '\0';
		}

		/// <summary>
		/// Get checksum symbols to render.
		/// </summary>
		/// <returns>Checksum symbols if any, otherwise null.</returns>
		protected internal override char[] GetCheckSumSymbols()
		{
			// Returning null means no check character is appended after the data.
			return null;
		}
	}
}
