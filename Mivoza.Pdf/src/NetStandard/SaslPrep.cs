using System;
using System.Text;

namespace Mivoza.Pdf.NetStandard
{
	internal class SaslPrep
	{
		public SaslPrep()
		{
		}

		/// <summary>
		/// Prepares a password by rejecting, removing, mapping and validating characters; throws
		/// ArgumentException when a check fails.
		/// </summary>
		internal static string RebuildControl(string input)
		{
			if (input == null)
			{
				throw new ArgumentNullException("input");
			}
			StringBuilder text = new StringBuilder(input);
			// The check for unassigned codepoints runs first, before anything is removed or
			// mapped.
			if (ContainsAny(text, SaslPrepTables.lastVariable))
			{
				throw new ArgumentException("Password contains unassigned codepoints.");
			}
			// Characters are removed before mapping, so a removed character never turns into a
			// space.
			RemoveAll(text, SaslPrepTables.valuesPosition);
			for (int index = 0; index < text.Length; index++)
			{
				// Any character found in SaslPrepTables.nodePosition is replaced by a plain space in
				// the same position, so the length does not change.
				if (Array.IndexOf(SaslPrepTables.nodePosition, text[index]) != -1)
				{
					text[index] = ' ';
				}
			}
			// The prohibited-character checks run on the result of this step, so they also cover
			// characters that this step adds.
			text = new StringBuilder(UnicodeNormalizer.QuoteResource(text.ToString()));
			if (ContainsAny(text, SaslPrepTables.nodePosition) || ContainsAny(text, SaslPrepTables.sessionCollection) || ContainsAny(text, SaslPrepTables.activeOptions) || ContainsAny(text, SaslPrepTables.timerAvailable) || ContainsAny(text, SaslPrepTables.activeTimer) || ContainsAny(text, SaslPrepTables.uriMap) || ContainsAny(text, SaslPrepTables.firstCategory) || ContainsAny(text, SaslPrepTables.fontHeader) || ContainsAny(text, SaslPrepTables.filterInitialized))
			{
				throw new ArgumentException("Password contains prohibited characters.");
			}
			bool hasRightToLeft = ContainsAny(text, SaslPrepTables.currentId);
			bool hasLeftToRight = ContainsAny(text, SaslPrepTables.rootQuery);
			if (hasRightToLeft && hasLeftToRight)
			{
				throw new ArgumentException("Password contains an invalid combination or LTR and RTL characters.");
			}
			// When right-to-left characters are present, both the first and the last character
			// must belong to the right-to-left table. An empty result cannot reach here, because
			// hasRightToLeft would be false.
			if (hasRightToLeft && (!ContainsAny(text[0], SaslPrepTables.currentId) || !ContainsAny(text[text.Length - 1], SaslPrepTables.currentId)))
			{
				throw new ArgumentException("Password contains an invalid combination or LTR and RTL characters.");
			}
			return text.ToString();
		}

		private static bool ContainsAny(StringBuilder text, char[] chars)
		{
			for (int charIndex = 0; charIndex < chars.Length; charIndex++)
			{
				char ch = chars[charIndex];
				for (int textIndex = 0; textIndex < text.Length; textIndex++)
				{
					if (ch == text[textIndex])
					{
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Each table entry is a single character (length 1) or an inclusive range pair (length 2).
		/// Entries of any other length are ignored.
		/// </summary>
		private static bool ContainsAny(StringBuilder text, char[][] table)
		{
			for (int entryIndex = 0; entryIndex < table.Length; entryIndex++)
			{
				char[] entry = table[entryIndex];
				if (1 == entry.Length)
				{
					char ch = entry[0];
					for (int textIndex = 0; textIndex < text.Length; textIndex++)
					{
						if (ch == text[textIndex])
						{
							return true;
						}
					}
				}
				else if (2 == entry.Length)
				{
					char first = entry[0];
					char last = entry[1];
					for (int textIndex = 0; textIndex < text.Length; textIndex++)
					{
						if (first <= text[textIndex] && last >= text[textIndex])
						{
							return true;
						}
					}
				}
			}
			return false;
		}

		private static bool ContainsAny(char ch, char[][] table)
		{
			for (int entryIndex = 0; entryIndex < table.Length; entryIndex++)
			{
				char[] entry = table[entryIndex];
				if (1 == entry.Length)
				{
					if (ch == entry[0])
					{
						return true;
					}
				}
				else if (2 == entry.Length)
				{
					char first = entry[0];
					char last = entry[1];
					if (first <= ch && last >= ch)
					{
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Removes every occurrence of each character. The index advances only when nothing is
		/// removed, so the character that moves into the gap is still tested.
		/// </summary>
		private static void RemoveAll(StringBuilder text, char[] chars)
		{
			for (int charIndex = 0; charIndex < chars.Length; charIndex++)
			{
				char ch = chars[charIndex];
				int textIndex = 0;
				while (textIndex < text.Length)
				{
					if (ch == text[textIndex])
					{
						text.Remove(textIndex, 1);
					}
					else
					{
						textIndex++;
					}
				}
			}
		}

		private static void RemoveAll(StringBuilder text, char[][] table)
		{
			for (int entryIndex = 0; entryIndex < table.Length; entryIndex++)
			{
				char[] entry = table[entryIndex];
				if (1 == entry.Length)
				{
					char ch = entry[0];
					int textIndex = 0;
					while (textIndex < text.Length)
					{
						if (ch == text[textIndex])
						{
							text.Remove(textIndex, 1);
						}
						else
						{
							textIndex++;
						}
					}
				}
				else if (2 == entry.Length)
				{
					char first = entry[0];
					char last = entry[1];
					int textIndex = 0;
					while (textIndex < text.Length)
					{
						if (first <= text[textIndex] && last >= text[textIndex])
						{
							text.Remove(textIndex, 1);
							continue;
						}
						textIndex++;
					}
				}
			}
		}

		/// <summary>
		/// Replaces each listed character with the matching string. A null replacement only deletes
		/// the character. After an insertion the index skips past the inserted text so it is not
		/// mapped again.
		/// </summary>
		private static void MapCharacters(StringBuilder text, char[] chars, string[] replacements)
		{
			for (int charIndex = 0; charIndex < chars.Length; charIndex++)
			{
				char ch = chars[charIndex];
				int textIndex = 0;
				while (textIndex < text.Length)
				{
					if (ch == text[textIndex])
					{
						text.Remove(textIndex, 1);
						if (replacements[charIndex] != null)
						{
							text.Insert(textIndex, replacements[charIndex]);
							// Skips past the inserted text. An empty replacement gives Length - 1
							// = -1, which moves the index back one place.
							textIndex += replacements[charIndex].Length - 1;
						}
					}
					else
					{
						textIndex++;
					}
				}
			}
		}
	}
}
