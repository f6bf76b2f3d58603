namespace Mivoza.Pdf.Graphics
{
	/**
	 * <summary>
	 * Represents ISM barcode.
	 * </summary>
	 */
	public class PdfIsmnBarcode : PdfEanBarcode
  {
    /// <summary>
		/// Initializes a new instance of the <see cref="PdfIsmnBarcode" /> class.
		/// </summary>
		public PdfIsmnBarcode() : base()
		{
		}

    /// <summary>
		/// Initializes a new instance of the <see cref="PdfIsmnBarcode" /> class.
		/// </summary>
		public PdfIsmnBarcode(string data) : base(data)
		{
		}

		protected override void Initialize()
		{
			base.Initialize();

			separateCheckDigit = false;
			splitData = true;
			requiredLength = new int[] { 9 };
			groupEncodeCount = 6;
			groupDisplayCount = 6;
		}

		/// <summary>
		/// The prefix is shown and encoded before the nine data digits, and is part of the check
		/// digit calculation.
		/// </summary>
		protected override string GetDataPrefix()
		{
			return "979";
		}
	}
}
