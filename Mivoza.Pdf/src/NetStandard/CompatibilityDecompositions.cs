using System.Collections.Generic;
using System.Text;

namespace Mivoza.Pdf.NetStandard
{
	/// <summary>
	/// Compatibility decompositions (NFKD) of the characters CompatibilityDecompositionIndex lists, in the same
	/// order; UnicodeNormalizer appends them in place of the character. They are taken from the
	/// normalization data of the runtime.
	/// </summary>
	internal static class CompatibilityDecompositions
	{
		/// <summary>
		/// The characters that have a decomposition, in ascending order.
		/// </summary>
		internal static readonly char[] characters;

		/// <summary>
		/// The decomposition of characters[i].
		/// </summary>
		internal static readonly string[] decompositionStrings;

		static CompatibilityDecompositions()
		{
			List<char> codes = new List<char>();
			List<string> decompositions = new List<string>();
			for (int code = 0; code <= 0xFFFF; code++)
			{
				// Surrogates have no decomposition of their own, and Hangul syllables are split
				// arithmetically by UnicodeNormalizer.
				if ((code >= 0xD800 && code <= 0xDFFF) || (code >= 0xAC00 && code <= 0xD7A3))
				{
					continue;
				}
				string text = ((char)code).ToString();
				string decomposed;
				try
				{
					decomposed = text.Normalize(NormalizationForm.FormKD);
				}
				catch (System.ArgumentException)
				{
					continue;
				}
				if (decomposed != text)
				{
					codes.Add((char)code);
					decompositions.Add(decomposed);
				}
			}
			characters = codes.ToArray();
			decompositionStrings = decompositions.ToArray();
		}
	}
}
