/*
 * Static helpers for byte arrays and PDF text: pattern search and comparison, character classes,
 * name escaping in both directions, fast buffer filling, random data, and enum lookup by name. The
 * private constructor prevents instances.
 */
using System;
using System.Linq;
using System.Text;
using System.Globalization;
using System.Security.Cryptography;

namespace Mivoza.Pdf.Render.NetStandard
{
	internal class PdfUtils
	{
		private PdfUtils()
		{
		}

		private static string Alphabet = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";

		/// <summary>
		/// Finds pattern in data from startIndex using a bad-character skip table and returns the
		/// first match position, or -1. An empty pattern matches at startIndex if startIndex does
		/// not exceed data.Length.
		/// </summary>
		internal static int IndexOf(byte[] data, int startIndex, byte[] pattern)
		{
			int i = 0;

			byte[] badChar = new byte[256];

			for (i = 0; i < pattern.Length; ++i)
			{
				// For each byte, stores its distance from its last occurrence to the end of the
				// pattern. Later occurrences overwrite earlier ones, and bytes not in the pattern
				// stay 0.
				badChar[pattern[i]] = (byte)(pattern.Length - i - 1);
			}
			i = startIndex;

			while (i <= data.Length - pattern.Length)
			{
				var j = (int)(pattern.Length - 1);

				while (j >= 0 && pattern[j] == data[i + j])
				{
					j--;
				}

				if (j < 0)
				{
					return i;
				}

				// The shift depends on the mismatching data byte and is at least 1. Example:
				// pattern "abc" with a mismatch on 'a' (table value 2) at j = 2 gives 2 - 3 + 1 +
				// 2 = 2.
				i += Math.Max(badChar[data[i + j]] - pattern.Length + 1 + j, 1);
			}

			return -1;
		}

		internal static bool AreEqual(byte[] first, int firstOffset, byte[] second, int secondOffset, int count)
		{
			bool result = true;
			for (int cacheIndex = 0; cacheIndex < count; ++cacheIndex)
			{
				if (first[firstOffset + cacheIndex] != second[secondOffset + cacheIndex])
				{
					result = false;
					break;
				}
			}
			return result;
		}

		internal static bool IsWhitespace(int c)
		{
			return c == 0x00 || c == 0x09 || c == 0x0d || 
				c == 0x0a || c == 0x0c || c == 0x20;
		}

		internal static bool IsDelimiter(int c)
		{
			return c == '(' || c == ')' ||
				c == '<' || c == '>' ||
				c == '[' || c == ']' ||
				c == '{' || c == '}' ||
				c == '/';
		}

		internal static string EscapeName(string name)
		{
			return EscapeName(name, false);
		}

		/// <summary>
		/// Each delimiter, whitespace, '#', '%' or character above 127 becomes '#' plus two hex
		/// digits, so a space becomes "#20". With keepSlash the result starts with '/' and name[0]
		/// is skipped unchecked.
		/// </summary>
		internal static string EscapeName(string name, bool keepSlash)
		{
			var builder = new StringBuilder(keepSlash ? "/" : "");

			for (int i = keepSlash ? 1 : 0; i < name.Length; ++i)
			{
				if (IsDelimiter(name[i]) || IsWhitespace(name[i]) || 
					name[i] > 127 || name[i] == '#' || name[i] == '%')
				{
					builder.AppendFormat(CultureInfo.InvariantCulture, 
						"#{0:X2}", (byte)name[i]);
				}
				else
				{
					builder.Append(name[i]);
				}
			}

			return builder.ToString();
		}

		internal static string UnescapeName(string name)
		{
			if (name == null)
			{
				return "";
			}

			var builder = new StringBuilder();

			for(var i = 0; i < name.Length; ++i)
			{
				if(name[i] == '#')
				{
					// The condition requires both hex characters to exist, so "#4" at the end is
					// copied as is. An unparsable pair keeps the '#' and leaves the pair to be
					// copied normally.
					if(i + 2 < name.Length)
					{
						int b;
						if(int.TryParse(name.Substring(i + 1, 2), 
							NumberStyles.HexNumber, CultureInfo.InvariantCulture, 
								out b))
						{
							builder.Append((char)b);
							i += 2;
							continue;
						}
						else
						{
							builder.Append(name[i]);
							continue;
						}
					}
				}

				builder.Append(name[i]);
			}
			return builder.ToString();
		}

		/// <summary>
		/// Sets up to 32 bytes directly, then doubles the filled prefix with BlockCopy. Example:
		/// for 100 bytes, 32 are set, 32 are copied to reach 64, and the last 36 are copied.
		/// </summary>
		internal static void Fill(byte[] buffer, byte value)
		{
			int chunkSize = 32;
			int currentSize = 0;
			int n = Math.Min(chunkSize, buffer.Length);

			while (currentSize < n)
			{
				buffer[currentSize++] = value;
			}
			n = buffer.Length;

			while (currentSize < n)
			{
				Buffer.BlockCopy(buffer, 0, buffer, currentSize,
					Math.Min(chunkSize, n - currentSize));
				currentSize += chunkSize;
				chunkSize *= 2;
			}
		}

		internal static byte[] GenerateRandomBytes(int length)
		{
			byte[] buffer = new byte[length];
			using (var generator = RandomNumberGenerator.Create())
			{
				generator.GetBytes(buffer);
			}
			return buffer;
		}

		internal static string GenerateRandomString(int length)
		{
			// Uses System.Random seeded from heap size, clock ticks and uptime, unlike
			// GenerateRandomBytes, which uses the cryptographic generator.
			Random random = new Random((int)(GC.GetTotalMemory(false) + DateTime.Now.Ticks + Environment.TickCount));

			StringBuilder builder = new StringBuilder();

			for (int i = 0; i < length; ++i)
			{
				// Next(62) picks an index below 62, which covers all 62 characters of Alphabet.
				builder.Append(Alphabet[random.Next(62)]);
			}
			return builder.ToString();
		}

		/// <summary>
		/// Drops the first character, such as the '/' of "/Foo", and returns the matching member or
		/// defaultValue. IsDefined is case-sensitive, so only exact names match; a name of one
		/// character or fewer gives defaultValue.
		/// </summary>
		internal static T ParseEnum<T>(string name,
			T defaultValue)
		{
			T value = defaultValue;

			if (name.Length > 1)
			{
				name = name.Substring(1);
				if (Enum.IsDefined(typeof(T), name))
				{
					value = (T)Enum.Parse(typeof(T), name, true);
				}
			}

			return value;
		}
	}
}
