using System.Collections.Generic;
using System.Text;

namespace Mivoza.Pdf.NetStandard
{
	/// <summary>
	/// Canonical compositions for UnicodeNormalizer.ComposePair, taken from the normalization data
	/// of the runtime (Hangul syllables are composed arithmetically and are not listed). Each
	/// character of a composable pair gets one index: below variableLength a first character with
	/// several partners (its row of lastVariable), up to userDataID a second character with several
	/// partners (a column), up to categoryDisposed a first character with one partner
	/// (valuesPosition: partner, composite) and from there on a second character with one partner
	/// (variableCache: partner, composite). parentColor and nodePosition give the index of a
	/// character as a two-level table of 256-character pages; -1 marks no index.
	/// </summary>
	internal static class CanonicalCompositions
	{
		internal static readonly int[] parentColor = new int[256];
		internal static readonly int[,] nodePosition;
		internal static readonly int variableLength;
		internal static readonly int userDataID;
		internal static readonly int categoryDisposed;
		internal static readonly char[][] lastVariable;
		internal static readonly char[,] valuesPosition;
		internal static readonly char[,] variableCache;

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

			variableLength = rows.Count;
			userDataID = variableLength + columns.Count;
			categoryDisposed = userDataID + singleFirsts.Count;

			Dictionary<char, int> indexes = new Dictionary<char, int>();
			for (int i = 0; i < rows.Count; i++)
			{
				indexes[rows[i]] = i;
			}
			for (int i = 0; i < columns.Count; i++)
			{
				indexes[columns[i]] = variableLength + i;
			}
			for (int i = 0; i < singleFirsts.Count; i++)
			{
				indexes[singleFirsts[i]] = userDataID + i;
			}
			for (int i = 0; i < singleSeconds.Count; i++)
			{
				indexes[singleSeconds[i]] = categoryDisposed + i;
			}

			lastVariable = new char[rows.Count][];
			for (int i = 0; i < rows.Count; i++)
			{
				lastVariable[i] = new char[columns.Count];
			}
			valuesPosition = new char[singleFirsts.Count, 2];
			variableCache = new char[singleSeconds.Count, 2];
			foreach (char[] pair in pairs)
			{
				int first = indexes[pair[0]];
				int second;
				if (!indexes.TryGetValue(pair[1], out second))
				{
					second = -1;
				}
				if (first >= userDataID)
				{
					valuesPosition[first - userDataID, 0] = pair[1];
					valuesPosition[first - userDataID, 1] = pair[2];
				}
				else if (second >= categoryDisposed)
				{
					variableCache[second - categoryDisposed, 0] = pair[0];
					variableCache[second - categoryDisposed, 1] = pair[2];
				}
				else if (second >= variableLength && second < userDataID)
				{
					lastVariable[first][second - variableLength] = pair[2];
				}
			}

			for (int page = 0; page < parentColor.Length; page++)
			{
				parentColor[page] = -1;
			}
			int pages = 0;
			foreach (char ch in indexes.Keys)
			{
				if (parentColor[ch >> 8] == -1)
				{
					parentColor[ch >> 8] = pages++;
				}
			}
			nodePosition = new int[pages, 256];
			for (int page = 0; page < pages; page++)
			{
				for (int offset = 0; offset < 256; offset++)
				{
					nodePosition[page, offset] = -1;
				}
			}
			foreach (KeyValuePair<char, int> item in indexes)
			{
				nodePosition[parentColor[item.Key >> 8], item.Key & 255] = item.Value;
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
