using System.Collections.Generic;
using System.Text;

namespace Mivoza.Pdf.NetStandard
{
	/// <summary>
	/// Canonical combining classes for UnicodeNormalizer, as a two-level table: pageRows
	/// gives the row of a 256-character page (-1 for a page of starters only), combiningClasses the
	/// class within the row. The classes are ranks that keep the order and equality of the Unicode
	/// classes, which is all the reordering and the composition blocking compare; they are taken
	/// from the canonical reordering of the runtime's normalization.
	/// </summary>
	internal static class CanonicalCombiningClasses
	{
		internal static readonly int[] pageRows = new int[256];

		internal static readonly int[,] combiningClasses;

		// U+0334 has the lowest non-zero class (1), U+0345 the highest (240).
		private const char LowestMark = '\u0334';
		private const char HighestMark = '\u0345';

		static CanonicalCombiningClasses()
		{
			List<char> marks = new List<char>();
			for (int code = 0; code <= 0xFFFF; code++)
			{
				if (code >= 0xD800 && code <= 0xDFFF)
				{
					continue;
				}
				if (IsNonStarter((char)code))
				{
					marks.Add((char)code);
				}
			}
			marks.Sort(Compare);

			Dictionary<char, int> classes = new Dictionary<char, int>();
			int rank = 0;
			for (int i = 0; i < marks.Count; i++)
			{
				if (i == 0 || Compare(marks[i - 1], marks[i]) != 0)
				{
					rank++;
				}
				classes[marks[i]] = rank;
			}

			for (int page = 0; page < pageRows.Length; page++)
			{
				pageRows[page] = -1;
			}
			int rows = 0;
			foreach (char mark in marks)
			{
				if (pageRows[mark >> 8] == -1)
				{
					pageRows[mark >> 8] = rows++;
				}
			}
			combiningClasses = new int[rows, 256];
			foreach (KeyValuePair<char, int> item in classes)
			{
				combiningClasses[pageRows[item.Key >> 8], item.Key & 255] = item.Value;
			}
		}

		private static string Decompose(string text)
		{
			try
			{
				return text.Normalize(NormalizationForm.FormD);
			}
			catch (System.ArgumentException)
			{
				return text;
			}
		}

		/// <summary>
		/// True when canonical reordering moves ch against the marks of the lowest or the highest
		/// class, which a starter never does.
		/// </summary>
		private static bool IsNonStarter(char ch)
		{
			string single = ch.ToString();
			if (Decompose(single) != single)
			{
				return false;
			}
			if (Decompose("a" + ch + LowestMark) == "a" + LowestMark + ch)
			{
				return true;
			}
			return Decompose("a" + HighestMark + ch) == "a" + ch + HighestMark;
		}

		/// <summary>
		/// Orders two non-starters by combining class: reordering puts the lower class first and
		/// leaves equal classes as they are.
		/// </summary>
		private static int Compare(char first, char second)
		{
			if (first == second)
			{
				return 0;
			}
			if (Decompose("a" + first + second)[1] == second)
			{
				return 1;
			}
			if (Decompose("a" + second + first)[1] == first)
			{
				return -1;
			}
			return 0;
		}
	}
}
