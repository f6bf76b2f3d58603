namespace Mivoza.Pdf.Graphics
{
	/**
	 * <summary>
	 * Represents Deutshce Post Identcode barcode.
	 * </summary>
	 */
	public class PdfIdentcodeBarcode : PdfCode25InterleavedBarcode
  {
    /// <summary>
		/// Initializes a new instance of the <see cref="PdfIdentcodeBarcode" /> class.
		/// </summary>
		public PdfIdentcodeBarcode() : base()
		{
		}

    /// <summary>
		/// Initializes a new instance of the <see cref="PdfIdentcodeBarcode" /> class.
		/// </summary>
		public PdfIdentcodeBarcode(string data) : base(data)
		{
		}

		protected override void Initialize()
		{
			base.Initialize();

			requiredLength = new int[] { 11 };
			showCheckSum = true;
		}

		/// <summary>
		/// Digits are weighted 4 and 9 alternately from the left. Example: "56310243031" gives 171,
		/// so (10 - 1) % 10 = 9.
		/// </summary>
		protected internal override char[] GetCheckSumSymbols()
		{
			char[] cs = new char[1];

			int s = 0;
			int[] m = new int[] { 4,9 };
			for (int i = 0; i < data.Length; i++)
			{
				s = s + (data[i] - '0') * m[i % 2];
			}
			s = s % 10;
			s = (10 - s) % 10;
			cs[0] = (char)('0' + s);

			return cs;
		}

		/// <summary>
		/// Formats the 12 characters (11 data digits plus the check digit) as "NN.NNN NNN.NNN C";
		/// any other length makes Substring throw.
		/// </summary>
		protected override string GetBarcodeText()
		{
			string s = base.GetBarcodeText();

			s=s.Substring(0,2)+"."+s.Substring(2,3)+" "

				+s.Substring(5,3)+"."+s.Substring(8,3)+" "
				+s.Substring(11,1);

			return s;
		}
	}
}
