/*
 * Static lookup tables for CJK fonts. fontNames lists thirty-two entries, four style variants of
 * each of eight base fonts. The other five arrays each have eight rows, whose content follows
 * those base fonts in the same order; for example, row 2 is the only one with Japan1 supplement 5
 * and a UTF16 encoding, matching KozMinPr6N.
 */
namespace Mivoza.Pdf.NetStandard
{
	internal class SelectionInvoker
	{
		public SelectionInvoker()
		{
		}

		internal static string[] fontNames =
		{
			"/HeiseiKakuGo-W5",
			"/HeiseiKakuGo-W5,Bold",
			"/HeiseiKakuGo-W5,Italic",
			"/HeiseiKakuGo-W5,BoldItalic",
			"/HeiseiMin-W3",
			"/HeiseiMin-W3,Bold",
			"/HeiseiMin-W3,Italic",
			"/HeiseiMin-W3,BoldItalic",
			"/KozMinPr6N-Regular",
			"/KozMinPr6N-Regular,Bold",
			"/KozMinPr6N-Regular,Italic",
			"/KozMinPr6N-Regular,BoldItalic",
			"/HYGoThic-Medium",
			"/HYGoThic-Medium,Bold",
			"/HYGoThic-Medium,Italic",
			"/HYGoThic-Medium,BoldItalic",
			"/HYSMyeongJo-Medium",
			"/HYSMyeongJo-Medium,Bold",
			"/HYSMyeongJo-Medium,Italic",
			"/HYSMyeongJo-Medium,BoldItalic",
			"/MHei-Medium",
			"/MHei-Medium,Bold",
			"/MHei-Medium,Italic",
			"/MHei-Medium,BoldItalic",
			"/MSung-Light",
			"/MSung-Light,Bold",
			"/MSung-Light,Italic",
			"/MSung-Light,BoldItalic",
			"/STSong-Light",
			"/STSong-Light,Bold",
			"/STSong-Light,Italic",
			"/STSong-Light,BoldItalic"
		};

		/// <summary>
		/// Each row holds registry, ordering and supplement in the order of a PDF CIDSystemInfo
		/// entry, plus an empty fourth string.
		/// </summary>
		internal static string[][] systemNames =
		{
			new string[]{"Adobe", "Japan1", "2", ""},
			new string[]{"Adobe", "Japan1", "2", ""},
			new string[]{"Adobe", "Japan1", "5", ""},
			new string[]{"Adobe", "Korea1", "1", ""},
			new string[]{"Adobe", "Korea1", "1", ""},
			new string[]{"Adobe", "CNS1", "0", ""},
			new string[]{"Adobe", "CNS1", "0", ""},
			new string[]{"Adobe", "GB1", "2", ""}
		};

		internal static string[] encodings =
		{
			"/UniJIS-UCS2-H",
			"/UniJIS-UCS2-H",
			"/UniJIS-UTF16-H",
			"/UniKS-UCS2-H",
			"/UniKS-UCS2-H",
			"/UniCNS-UCS2-H",
			"/UniCNS-UCS2-H",
			"/UniGB-UCS2-H"
		};

		/// <summary>
		/// Written in PDF W-array syntax using the same two forms that GroupProvider parses: start,
		/// end and width, as in 1 95 500, or a start code followed by a bracketed width list, as in
		/// 7712 [ 500 ].
		/// </summary>
		internal static string[] widths =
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

		internal static int[] indexes =
		{
			4, 6, 34, 4, 6, 4, 6, 6
		};

		/// <summary>
		/// Each string is a four-number PDF array, one per base font.
		/// </summary>
		internal static string[] fontBoundingBoxes =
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
		/// Each row has eleven numbers, with one row per base font.
		/// </summary>
		internal static double[][] vwInfo =
		{
			new double[]{0, 875, -125, 250, 718, 500, 93, 93, 689, 1000, 500},
			new double[]{0, 857, -143, 250, 718, 500, 93, 93, 702, 1000, 500},
			new double[]{0, 1317, -340, 250, 742, 501, 80, 0, 500, 1000, 500},
			new double[]{0, 880, -120, 250, 880, 616, 93, 93, 1000, 1000, 500},
			new double[]{0, 880, -120, 250, 880, 616, 93, 93, 1000, 1000, 500},
			new double[]{0, 880, -120, 250, 880, 616, 93, 93, 1000, 1000, 500},
			new double[]{0, 880, -120, 250, 880, 616, 93, 93, 1000, 1000, 500},
			new double[]{0, 880, -120, 250, 880, 616, 93, 93, 1000, 1000, 500}
		};
	}
}
