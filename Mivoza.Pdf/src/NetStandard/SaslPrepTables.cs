using System.Collections.Generic;
using System.Globalization;

namespace Mivoza.Pdf.NetStandard
{
	/// <summary>
	/// The stringprep tables (RFC 3454) that SaslPrep prepares AES-256 passwords with
	/// (SASLprep, RFC 4013). Each char[][] entry is a single character or an inclusive range; only
	/// the Basic Multilingual Plane is covered, as the password is checked one char at a time.
	/// </summary>
	internal static class SaslPrepTables
	{
		/// <summary>
		/// Unassigned code points (table A.1), taken from the Unicode data of the runtime.
		/// </summary>
		internal static readonly char[][] lastVariable = BuildRanges(IsUnassigned);

		/// <summary>
		/// Characters commonly mapped to nothing (table B.1).
		/// </summary>
		internal static readonly char[][] valuesPosition = new char[][]
		{
			new char[] { '\u00AD' }, new char[] { '\u034F' }, new char[] { '\u1806' },
			new char[] { '\u180B', '\u180D' }, new char[] { '\u200B', '\u200D' }, new char[] { '\u2060' },
			new char[] { '\uFE00', '\uFE0F' }, new char[] { '\uFEFF' }
		};

		/// <summary>
		/// Non-ASCII space characters (table C.1.2), mapped to a space and then prohibited.
		/// </summary>
		internal static readonly char[] nodePosition = new char[]
		{
			'\u00A0', '\u1680', '\u2000', '\u2001', '\u2002', '\u2003', '\u2004', '\u2005', '\u2006', '\u2007',
			'\u2008', '\u2009', '\u200A', '\u200B', '\u202F', '\u205F', '\u3000'
		};

		/// <summary>
		/// ASCII control characters (table C.2.1).
		/// </summary>
		internal static readonly char[][] sessionCollection = new char[][]
		{
			new char[] { '\u0000', '\u001F' }, new char[] { '\u007F' }
		};

		/// <summary>
		/// Non-ASCII control characters (table C.2.2).
		/// </summary>
		internal static readonly char[][] activeOptions = new char[][]
		{
			new char[] { '\u0080', '\u009F' }, new char[] { '\u06DD' }, new char[] { '\u070F' }, new char[] { '\u180E' },
			new char[] { '\u200C', '\u200D' }, new char[] { '\u2028', '\u2029' }, new char[] { '\u2060', '\u2063' },
			new char[] { '\u206A', '\u206F' }, new char[] { '\uFEFF' }, new char[] { '\uFFF9', '\uFFFC' }
		};

		/// <summary>
		/// Private use characters (table C.3).
		/// </summary>
		internal static readonly char[][] timerAvailable = new char[][]
		{
			new char[] { '\uE000', '\uF8FF' }
		};

		/// <summary>
		/// Non-character code points (table C.4).
		/// </summary>
		internal static readonly char[][] activeTimer = new char[][]
		{
			new char[] { '\uFDD0', '\uFDEF' }, new char[] { '\uFFFE', '\uFFFF' }
		};

		/// <summary>
		/// Surrogate code points (table C.5).
		/// </summary>
		internal static readonly char[][] uriMap = new char[][]
		{
			new char[] { '\uD800', '\uDFFF' }
		};

		/// <summary>
		/// Characters inappropriate for plain text (table C.6).
		/// </summary>
		internal static readonly char[][] firstCategory = new char[][]
		{
			new char[] { '\uFFF9', '\uFFFD' }
		};

		/// <summary>
		/// Characters inappropriate for canonical representation (table C.7).
		/// </summary>
		internal static readonly char[][] fontHeader = new char[][]
		{
			new char[] { '\u2FF0', '\u2FFB' }
		};

		/// <summary>
		/// Characters that change display properties or are deprecated (table C.8).
		/// </summary>
		internal static readonly char[][] filterInitialized = new char[][]
		{
			new char[] { '\u0340', '\u0341' }, new char[] { '\u200E', '\u200F' }, new char[] { '\u202A', '\u202E' },
			new char[] { '\u206A', '\u206F' }
		};

		/// <summary>
		/// Characters with bidirectional property R or AL (table D.1).
		/// </summary>
		internal static readonly char[][] currentId = new char[][]
		{
			new char[] { '\u05BE' }, new char[] { '\u05C0' }, new char[] { '\u05C3' }, new char[] { '\u05D0', '\u05EA' },
			new char[] { '\u05F0', '\u05F4' }, new char[] { '\u061B' }, new char[] { '\u061F' }, new char[] { '\u0621', '\u063A' },
			new char[] { '\u0640', '\u064A' }, new char[] { '\u066D', '\u066F' }, new char[] { '\u0671', '\u06D5' },
			new char[] { '\u06DD' }, new char[] { '\u06E5', '\u06E6' }, new char[] { '\u06FA', '\u06FE' },
			new char[] { '\u0700', '\u070D' }, new char[] { '\u0710' }, new char[] { '\u0712', '\u072C' },
			new char[] { '\u0780', '\u07A5' }, new char[] { '\u07B1' }, new char[] { '\u200F' }, new char[] { '\uFB1D' },
			new char[] { '\uFB1F', '\uFB28' }, new char[] { '\uFB2A', '\uFB36' }, new char[] { '\uFB38', '\uFB3C' },
			new char[] { '\uFB3E' }, new char[] { '\uFB40', '\uFB41' }, new char[] { '\uFB43', '\uFB44' },
			new char[] { '\uFB46', '\uFBB1' }, new char[] { '\uFBD3', '\uFD3D' }, new char[] { '\uFD50', '\uFD8F' },
			new char[] { '\uFD92', '\uFDC7' }, new char[] { '\uFDF0', '\uFDFC' }, new char[] { '\uFE70', '\uFE74' },
			new char[] { '\uFE76', '\uFEFC' }
		};

		/// <summary>
		/// Characters with bidirectional property L (table D.2): the letters and spacing marks of
		/// the runtime's Unicode data outside the right-to-left scripts.
		/// </summary>
		internal static readonly char[][] rootQuery = BuildRanges(IsLeftToRight);

		private delegate bool CharacterTest(char ch);

		private static bool IsUnassigned(char ch)
		{
			return CharUnicodeInfo.GetUnicodeCategory(ch) == UnicodeCategory.OtherNotAssigned;
		}

		private static bool IsLeftToRight(char ch)
		{
			if ((ch >= '\u0590' && ch <= '\u08FF') || (ch >= '\uFB1D' && ch <= '\uFDFF') || (ch >= '\uFE70' && ch <= '\uFEFF'))
			{
				return false;
			}
			switch (CharUnicodeInfo.GetUnicodeCategory(ch))
			{
				case UnicodeCategory.UppercaseLetter:
				case UnicodeCategory.LowercaseLetter:
				case UnicodeCategory.TitlecaseLetter:
				case UnicodeCategory.ModifierLetter:
				case UnicodeCategory.OtherLetter:
				case UnicodeCategory.SpacingCombiningMark:
					return true;
			}
			return false;
		}

		/// <summary>
		/// The runs of characters that pass test, as table entries.
		/// </summary>
		private static char[][] BuildRanges(CharacterTest test)
		{
			List<char[]> ranges = new List<char[]>();
			int start = -1;
			for (int code = 0; code <= 0x10000; code++)
			{
				bool inside = code <= 0xFFFF && test((char)code);
				if (inside && start < 0)
				{
					start = code;
				}
				else if (!inside && start >= 0)
				{
					ranges.Add(start == code - 1 ? new char[] { (char)start } : new char[] { (char)start, (char)(code - 1) });
					start = -1;
				}
			}
			return ranges.ToArray();
		}
	}
}
