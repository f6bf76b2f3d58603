namespace Mivoza.Pdf.Graphics
{
	/// <summary>
	/// Represents JAN-13 barcode symbology.
	/// </summary>
	public class PdfJan13Barcode : PdfEanBarcode
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="PdfJan13Barcode"/> class.
		/// </summary>
		public PdfJan13Barcode()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="PdfJan13Barcode"/> class.
		/// </summary>
		/// <param name="data">Barcode data.</param>
		public PdfJan13Barcode(string data)
			: base(data)
		{
		}

		/// <summary>
		/// Initializes barcode fields.
		/// </summary>
		protected override void Initialize()
		{
			// The base class must run first so the fields set below replace its defaults.
			base.Initialize();
			this.separateCheckDigit = false;
			this.splitData = true;
			// Ten digits are supplied; with the two digit prefix from GetDataPrefix this gives the
			// twelve data digits before the check digit.
			this.requiredLength = new int[] { 10 };
			this.groupEncodeCount = 6;
			this.groupDisplayCount = 6;
		}

		/// <summary>
		/// Get data prefix.
		/// </summary>
		/// <returns>Data prefix value if any othervise null.</returns>
		protected override string GetDataPrefix()
		{
			// Prepended to the user data, so callers pass only the digits that follow it.
			return "49";
		}
	}
}
