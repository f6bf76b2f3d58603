namespace Mivoza.Pdf.NetStandard
{
	/// <summary>
	/// The single-byte PDFDocEncoding, the encoding of text strings outside content streams.
	/// </summary>
	internal class PdfDocEncoding : SingleByteEncoding
	{
		// The characters of codes 0 to 255; codes the encoding leaves undefined stand for the
		// character with the same number.
		private const string Characters =
			"\u0000\u0001\u0002\u0003\u0004\u0005\u0006\u0007\u0008\u0009\u000A\u000B\u000C\u000D\u000E\u000F"
			+ "\u0010\u0011\u0012\u0013\u0014\u0015\u0016\u0017\u02D8\u02C7\u02C6\u02D9\u02DD\u02DB\u02DA\u02DC"
			+ " !\u0022#$%&'()*+,-./"
			+ "0123456789:;<=>?"
			+ "@ABCDEFGHIJKLMNO"
			+ "PQRSTUVWXYZ[\u005C]^_"
			+ "`abcdefghijklmno"
			+ "pqrstuvwxyz{|}~\u007F"
			+ "\u2022\u2020\u2021\u2026\u2014\u2013\u0192\u2044\u2039\u203A\u2212\u2030\u201E\u201C\u201D\u2018"
			+ "\u2019\u201A\u2122\uFB01\uFB02\u0141\u0152\u0160\u0178\u017D\u0131\u0142\u0153\u0161\u017E\u009F"
			+ "\u20AC\u00A1\u00A2\u00A3\u00A4\u00A5\u00A6\u00A7\u00A8\u00A9\u00AA\u00AB\u00AC\u00AD\u00AE\u00AF"
			+ "\u00B0\u00B1\u00B2\u00B3\u00B4\u00B5\u00B6\u00B7\u00B8\u00B9\u00BA\u00BB\u00BC\u00BD\u00BE\u00BF"
			+ "\u00C0\u00C1\u00C2\u00C3\u00C4\u00C5\u00C6\u00C7\u00C8\u00C9\u00CA\u00CB\u00CC\u00CD\u00CE\u00CF"
			+ "\u00D0\u00D1\u00D2\u00D3\u00D4\u00D5\u00D6\u00D7\u00D8\u00D9\u00DA\u00DB\u00DC\u00DD\u00DE\u00DF"
			+ "\u00E0\u00E1\u00E2\u00E3\u00E4\u00E5\u00E6\u00E7\u00E8\u00E9\u00EA\u00EB\u00EC\u00ED\u00EE\u00EF"
			+ "\u00F0\u00F1\u00F2\u00F3\u00F4\u00F5\u00F6\u00F7\u00F8\u00F9\u00FA\u00FB\u00FC\u00FD\u00FE\u00FF";

		private static PdfDocEncoding instance;

		internal PdfDocEncoding()
		{
			this.activeOptions = Characters;
			for (int i = 0; i < 0x100; i++)
			{
				this.timerAvailable[i] = (byte)i;
			}
		}

		/// <summary>
		/// The shared instance, for encoding and decoding without Differences.
		/// </summary>
		internal static PdfDocEncoding DeployMenuItem
		{
			get
			{
				if (instance == null)
				{
					instance = new PdfDocEncoding();
				}
				return instance;
			}
		}
	}
}
