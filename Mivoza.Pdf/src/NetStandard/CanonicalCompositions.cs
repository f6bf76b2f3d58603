using System.Collections.Generic;
using System.Text;

namespace Mivoza.Pdf.NetStandard
{
	/// <summary>
	/// Canonical compositions for UnicodeNormalizer.ComposePair, taken from the normalization data
	/// of the runtime (Hangul syllables are composed arithmetically and are not listed). Each
	/// character of a composable pair gets one index: below firstColumnIndex a first character with
	/// several partners (its row of composites), up to firstSingleFirstIndex a second character with several
	/// partners (a column), up to firstSingleSecondIndex a first character with one partner
	/// (singleFirstPairs: partner, composite) and from there on a second character with one partner
	/// (singleSecondPairs: partner, composite). pageIndexes and characterIndexes give the index of a
	/// character as a two-level table of 256-character pages; -1 marks no index.
	/// </summary>
	internal static class CanonicalCompositions
	{
		internal static readonly int[] pageIndexes = new int[256];
		internal static readonly int[,] characterIndexes;
		internal static readonly int firstColumnIndex;
		internal static readonly int firstSingleFirstIndex;
		internal static readonly int firstSingleSecondIndex;
		internal static readonly char[][] composites;
		internal static readonly char[,] singleFirstPairs;
		internal static readonly char[,] singleSecondPairs;

		static CanonicalCompositions()
		{
			// Primary composites: a character whose canonical decomposition is a pair that
			// composes back to it.
			List<char[]> pairs = new List<char[]>();
			Dictionary<char, int> firstCounts = new Dictionary<char, int>();
			Dictionary<char, int> secondCounts = new Dictionary<char, int>();
			for (int code = 0xC0; code <= 0xFFFF; code++)
			{
				if ((code >= 0xD800 && code <= 0xDFFF) || (code >= 0xAC00 && code <= 0xD7A3))
				{
					continue;
				}
				char composite = (char)code;
				string decomposed = Normalize(composite.ToString(), NormalizationForm.FormD);
				if (decomposed.Length < 2 || decomposed.Length > 4 || char.IsSurrogate(decomposed[decomposed.Length - 1]))
				{
					continue;
				}
				string firstText = Normalize(decomposed.Substring(0, decomposed.Length - 1), NormalizationForm.FormC);
				if (firstText.Length != 1)
				{
					continue;
				}
				char first = firstText[0];
				char second = decomposed[decomposed.Length - 1];
				if (Normalize(new string(new char[] { first, second }), NormalizationForm.FormC) != composite.ToString())
				{
					continue;
				}
				pairs.Add(new char[] { first, second, composite });
				firstCounts[first] = firstCounts.TryGetValue(first, out int f) ? f + 1 : 1;
				secondCounts[second] = secondCounts.TryGetValue(second, out int s) ? s + 1 : 1;
			}

			// A character that is first of one pair and second of another keeps its first role.
			List<char> rows = new List<char>();
			List<char> columns = new List<char>();
			List<char> singleFirsts = new List<char>();
			List<char> singleSeconds = new List<char>();
			foreach (KeyValuePair<char, int> item in firstCounts)
			{
				if (item.Value > 1)
				{
					rows.Add(item.Key);
				}
				else
				{
					singleFirsts.Add(item.Key);
				}
			}
			foreach (KeyValuePair<char, int> item in secondCounts)
			{
				if (firstCounts.ContainsKey(item.Key))
				{
					continue;
				}
				if (item.Value > 1)
				{
					columns.Add(item.Key);
				}
				else
				{
					singleSeconds.Add(item.Key);
				}
			}

			firstColumnIndex = rows.Count;
			firstSingleFirstIndex = firstColumnIndex + columns.Count;
			firstSingleSecondIndex = firstSingleFirstIndex + singleFirsts.Count;

			Dictionary<char, int> indexes = new Dictionary<char, int>();
			for (int i = 0; i < rows.Count; i++)
			{
				indexes[rows[i]] = i;
			}
			for (int i = 0; i < columns.Count; i++)
			{
				indexes[columns[i]] = firstColumnIndex + i;
			}
			for (int i = 0; i < singleFirsts.Count; i++)
			{
				indexes[singleFirsts[i]] = firstSingleFirstIndex + i;
			}
			for (int i = 0; i < singleSeconds.Count; i++)
			{
				indexes[singleSeconds[i]] = firstSingleSecondIndex + i;
			}

			composites = new char[rows.Count][];
			for (int i = 0; i < rows.Count; i++)
			{
				composites[i] = new char[columns.Count];
			}
			singleFirstPairs = new char[singleFirsts.Count, 2];
			singleSecondPairs = new char[singleSeconds.Count, 2];
			foreach (char[] pair in pairs)
			{
				int first = indexes[pair[0]];
				int second;
				if (!indexes.TryGetValue(pair[1], out second))
				{
					second = -1;
				}
				if (first >= firstSingleFirstIndex)
				{
					singleFirstPairs[first - firstSingleFirstIndex, 0] = pair[1];
					singleFirstPairs[first - firstSingleFirstIndex, 1] = pair[2];
				}
				else if (second >= firstSingleSecondIndex)
				{
					singleSecondPairs[second - firstSingleSecondIndex, 0] = pair[0];
					singleSecondPairs[second - firstSingleSecondIndex, 1] = pair[2];
				}
				else if (second >= firstColumnIndex && second < firstSingleFirstIndex)
				{
					composites[first][second - firstColumnIndex] = pair[2];
				}
			}

			for (int page = 0; page < pageIndexes.Length; page++)
			{
				pageIndexes[page] = -1;
			}
			int pages = 0;
			foreach (char ch in indexes.Keys)
			{
				if (pageIndexes[ch >> 8] == -1)
				{
					pageIndexes[ch >> 8] = pages++;
				}
			}
			characterIndexes = new int[pages, 256];
			for (int page = 0; page < pages; page++)
			{
				for (int offset = 0; offset < 256; offset++)
				{
					characterIndexes[page, offset] = -1;
				}
			}
			foreach (KeyValuePair<char, int> item in indexes)
			{
				characterIndexes[pageIndexes[item.Key >> 8], item.Key & 255] = item.Value;
			}
		}

		private static string Normalize(string text, NormalizationForm form)
		{
			try
			{
				return text.Normalize(form);
			}
			catch (System.ArgumentException)
			{
				return text;
			}
		}
	}
}
