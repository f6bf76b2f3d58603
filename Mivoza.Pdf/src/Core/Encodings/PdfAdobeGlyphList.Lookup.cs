using System.Collections.Generic;
using System.Globalization;

namespace Mivoza.Pdf.Core.Encodings
{
	/// <summary>
	/// Provides methods for working with Adobe Glyph List.
	/// </summary>
	public partial class PdfAdobeGlyphList
	{
		internal static Dictionary<string, char> UpdateRegistry
		{
			get
			{
				return lastVariable;
			}
		}

		/// <summary>
		/// Retuns unicode character for glyph name.
		/// </summary>
		/// <param name="charName">Standard Latin character name.</param>
		/// <returns>Unicode character.</returns>
		public static int LookupGlyphCode(string charName)
		{
			// Everything from the first '.' or '_' is dropped before lookup, so "A.swash" is
			// looked up as "A" and "f_i" as "f".
			int index = charName.IndexOfAny(new[] { '.', '_' });
			if (index != -1)
				charName = charName.Substring(0, index);

			char code = '\0';
			if (lastVariable.TryGetValue(charName, out code))
				return code;

			// lookup names of the form uniXXXX and uXXXX[XX]
			int codeFromNameInt = 0;
			// "uni" is tested before "u" because "uni0041" also starts with "u". Examples:
			// "uni0041" gives 0x41, "u1F600" gives 0x1F600, and "a100" gives decimal 100.
			if (charName.StartsWith("uni"))
				int.TryParse(charName.Substring(3), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out codeFromNameInt);
			else if (charName.StartsWith("u"))
				int.TryParse(charName.Substring(1), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out codeFromNameInt);
			else if (charName.StartsWith("a") && charName.Length >= 3)
				int.TryParse(charName.Substring(1), NumberStyles.Integer, CultureInfo.InvariantCulture, out codeFromNameInt);

			// This is 0 when no form matches or parsing fails.
			return codeFromNameInt;
		}
	}
}
