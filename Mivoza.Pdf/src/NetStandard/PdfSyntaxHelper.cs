namespace Mivoza.Pdf.NetStandard
{
	/// <summary>
	/// Byte and PDF name helpers of the file parser and the writers. PdfLexer holds the same
	/// helpers under other names; these members hand on to it.
	/// </summary>
	internal static class PdfSyntaxHelper
	{
		/// <summary>
		/// Position of pattern in data at or after startIndex, or -1.
		/// </summary>
		internal static int IndexOf(byte[] data, int startIndex, byte[] pattern)
		{
			return PdfLexer.IndexOf(data, startIndex, pattern);
		}

		/// <summary>
		/// True when count bytes of data from dataOffset equal those of pattern from patternOffset.
		/// </summary>
		internal static bool RangeEquals(byte[] data, int dataOffset, byte[] pattern, int patternOffset, int count)
		{
			return PdfLexer.RangeEquals(data, dataOffset, pattern, patternOffset, count);
		}

		/// <summary>
		/// True for a PDF white-space character.
		/// </summary>
		internal static bool IsWhitespace(int value)
		{
			return PdfLexer.IsWhitespace(value);
		}

		/// <summary>
		/// Writes a name with #xx escapes for delimiters, white space, '#', '%' and bytes above 127.
		/// </summary>
		internal static string EscapeName(string name)
		{
			return PdfLexer.EscapeName(name);
		}

		/// <summary>
		/// As EscapeName(name); with withSlash the leading '/' of name is kept as it is.
		/// </summary>
		internal static string EscapeName(string name, bool withSlash)
		{
			return PdfLexer.EscapeName(name, withSlash);
		}

		/// <summary>
		/// Turns the #xx escapes of a name back into characters.
		/// </summary>
		internal static string UnescapeName(string name)
		{
			return PdfLexer.UnescapeName(name);
		}

		/// <summary>
		/// A random string of length upper-case letters, used to keep resource names of separate
		/// writers apart.
		/// </summary>
		internal static string RandomLetters(int length)
		{
			byte[] bytes = PdfLexer.RandomBytes(length);
			char[] chars = new char[length];
			for (int i = 0; i < length; i++)
			{
				chars[i] = (char)('A' + bytes[i] % 26);
			}
			return new string(chars);
		}

		/// <summary>
		/// The enum member a PDF name spells, or defaultValue.
		/// </summary>
		internal static T ParseEnum<T>(string value, T defaultValue) where T : struct
		{
			return EnumHelper.ParseEnum(value, defaultValue);
		}
	}
}
