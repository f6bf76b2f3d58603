/*
 * Static lookup tables for eight built-in CJK font families, read by PdfNetStandardFont when it
 * builds a font dictionary. FontNames holds four style variants per family in the order plain,
 * Bold, Italic, BoldItalic, so a face index selects a name directly and face index / 4 selects the
 * row in every other table. All the eight-entry tables must stay in the same family order as
 * FontNames.
 */
using System;

namespace Mivoza.Pdf.NetStandard
{
	internal class PdfCjkFontData
	{
		internal static string[] FontNames = new string[]
		{
			"/HeiseiKakuGo-W5", "/HeiseiKakuGo-W5,Bold", "/HeiseiKakuGo-W5,Italic", "/HeiseiKakuGo-W5,BoldItalic",
			"/HeiseiMin-W3", "/HeiseiMin-W3,Bold", "/HeiseiMin-W3,Italic", "/HeiseiMin-W3,BoldItalic",
			"/KozMinPr6N-Regular", "/KozMinPr6N-Regular,Bold", "/KozMinPr6N-Regular,Italic", "/KozMinPr6N-Regular,BoldItalic",
			"/HYGoThic-Medium", "/HYGoThic-Medium,Bold", "/HYGoThic-Medium,Italic", "/HYGoThic-Medium,BoldItalic",
			"/HYSMyeongJo-Medium", "/HYSMyeongJo-Medium,Bold", "/HYSMyeongJo-Medium,Italic", "/HYSMyeongJo-Medium,BoldItalic",
			"/MHei-Medium", "/MHei-Medium,Bold", "/MHei-Medium,Italic", "/MHei-Medium,BoldItalic",
			"/MSung-Light", "/MSung-Light,Bold", "/MSung-Light,Italic", "/MSung-Light,BoldItalic",
			"/STSong-Light", "/STSong-Light,Bold", "/STSong-Light,Italic", "/STSong-Light,BoldItalic"
		};

		/// <summary>
		/// Each row gives Registry, Ordering and Supplement for the CIDSystemInfo dictionary; the
		/// fourth element is stored under Panose in the descriptor's Style dictionary.
		/// </summary>
		internal static string[][] CidSystemInfo = new string[][]
		{
			new string[] { "Adobe", "Japan1", "2", "" },
			new string[] { "Adobe", "Japan1", "2", "" },
			new string[] { "Adobe", "Japan1", "5", "" },
			new string[] { "Adobe", "Korea1", "1", "" },
			new string[] { "Adobe", "Korea1", "1", "" },
			new string[] { "Adobe", "CNS1", "0", "" },
			new string[] { "Adobe", "CNS1", "0", "" },
			new string[] { "Adobe", "GB1", "2", "" }
		};

		internal static string[] Encodings = new string[]
		{
			"/UniJIS-UCS2-H", "/UniJIS-UCS2-H", "/UniJIS-UTF16-H", "/UniKS-UCS2-H",
			"/UniKS-UCS2-H", "/UniCNS-UCS2-H", "/UniCNS-UCS2-H", "/UniGB-UCS2-H"
		};

		/// <summary>
		/// Strings in PDF W array syntax, written out verbatim: a run 'first last width' such as '1
		/// 95 500' sets CIDs 1 to 95 to 500, and 'cid [width]' sets a single CID.
		/// </summary>
		internal static string[] Widths = new string[]
		{
			"[ 1 95 500 231 632 500 ]",
			"[ 1 95 500 231 632 500 ]",
			"[ 1 95 500 231 632 500 ]",
			"[ 1 95 500 8094 8190 500 ]",
			"[ 1 95 500 8094 8190 500 ]",
			"[ 1 95 500 13648 13742 500 ]",
			"[ 1 95 500 13648 13742 500 ]",
			"[ 1 95 500 814 939 500 7712 [ 500 ] 7716 [ 500 ] ]"
		};

		internal static int[] Flags = new int[] { 4, 6, 34, 4, 6, 4, 6, 6 };

		internal static string[] FontBBoxes = new string[]
		{
			"[-92 -250 1010 922]",
			"[-123 -257 1001 910]",
			"[-437 -340 1144 1317]",
			"[-6 -145 1003 880]",
			"[0 -148 1001 880]",
			"[-45 -250 1015 887]",
			"[-160 -249 1015 888]",
			"[-25 -254 1000 880]"
		};

		/// <summary>
		/// Each row holds, in order, ItalicAngle, Ascent, Descent, Leading, CapHeight, XHeight,
		/// StemV, StemH, AvgWidth, MaxWidth and MissingWidth, the order in which GetFontDictionary
		/// reads them.
		/// </summary>
		internal static double[][] Metrics = new double[][]
		{
			new double[] { 0.0, 875.0, -125.0, 250.0, 718.0, 500.0, 93.0, 93.0, 689.0, 1000.0, 500.0 },
			new double[] { 0.0, 857.0, -143.0, 250.0, 718.0, 500.0, 93.0, 93.0, 702.0, 1000.0, 500.0 },
			new double[] { 0.0, 1317.0, -340.0, 250.0, 742.0, 501.0, 80.0, 0.0, 500.0, 1000.0, 500.0 },
			new double[] { 0.0, 880.0, -120.0, 250.0, 880.0, 616.0, 93.0, 93.0, 1000.0, 1000.0, 500.0 },
			new double[] { 0.0, 880.0, -120.0, 250.0, 880.0, 616.0, 93.0, 93.0, 1000.0, 1000.0, 500.0 },
			new double[] { 0.0, 880.0, -120.0, 250.0, 880.0, 616.0, 93.0, 93.0, 1000.0, 1000.0, 500.0 },
			new double[] { 0.0, 880.0, -120.0, 250.0, 880.0, 616.0, 93.0, 93.0, 1000.0, 1000.0, 500.0 },
			new double[] { 0.0, 880.0, -120.0, 250.0, 880.0, 616.0, 93.0, 93.0, 1000.0, 1000.0, 500.0 }
		};
	}
}
