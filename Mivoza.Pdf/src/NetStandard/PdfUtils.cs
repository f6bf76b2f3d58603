using System;
using System.IO;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;

namespace Mivoza.Pdf.NetStandard
{
    internal class PdfUtils
    {
        private PdfUtils() { }

        /// <summary>
        /// Returns the index of the first match at or after start, or -1. An empty pattern matches
        /// at start whenever start is not past source's end.
        /// </summary>
        internal static int BoyarMoore(byte[] source, int start, byte[] pattern)
        {
            int retorno = 0;

            byte[] bad_char_skip = new byte[256];
            retorno = 0;
            for (; retorno < pattern.Length; retorno++)
            {
                // Later occurrences overwrite earlier ones, so the rightmost position wins. Worked
                // example: "abc" stores a=2, b=1, c=0. Absent bytes stay 0.
                bad_char_skip[pattern[retorno]] = (byte)(pattern.Length - retorno - 1);
            }
            retorno = start;
            while (retorno <= source.Length - pattern.Length)
            {
                int j = pattern.Length - 1;
                for (; j >= 0 && pattern[j] == source[retorno + j]; j--);
                if (j < 0)
                {
                    return retorno;
                }
                // The step is at least 1, so the loop always advances.
                retorno += Math.Max(bad_char_skip[source[retorno + j]] - pattern.Length + 1 + j, 1);
            }
            return -1;
        }

        /// <summary>
        /// A count of 0 returns true. Ranges are not checked, and an index past either array throws
        /// IndexOutOfRangeException.
        /// </summary>
        internal static bool CompareBytes(byte[] source, int sourceOffset, byte[] pattern, int patternOffset, int count)
        {
            bool result = true;
            for (int i = 0; i < count; i++)
            {
                if (source[sourceOffset + i] != pattern[patternOffset + i])
                {
                    result = false;
                    break;
                }
            }
            return result;
        }

        internal static bool IsWhiteSpaceCharacter(int value)
        {
            // NUL, tab, LF, form feed, CR and space.
            return value == 0 || value == 9 || value == 10 || value == 12 || value == 13 || value == 32;
        }

        internal static bool IsDelimiterCharacter(int value)
        {
            switch (value)
            {
                case 40: //"("
                case 41: //")":
                case 60: //"<":
                case 62: //">":
                case 91: //"[":
                case 93: //"]":
                case 123: //"{":
                case 125: //"}":
                case 47: //"/":
                    return true;
                default:
                    return false;
            }
        }

        internal static string EncodeTextToName(string value)
        {
            return EncodeTextToName(value, false);
        }

        /// <summary>
        /// With hasPrefix, the first character is always replaced by '/' without being inspected.
        /// </summary>
        internal static string EncodeTextToName(string value, bool hasPrefix)
        {
            var result = new StringBuilder(hasPrefix ? "/" : "");

            int i = hasPrefix ? 1 : 0;

            while (i < value.Length)
            {
                // '%' is not a delimiter here, so it is escaped separately. Worked example: "A B"
                // becomes "A#20B".
                if (IsDelimiterCharacter(value[i]) || IsWhiteSpaceCharacter(value[i]) || value[i] > 127 || value[i] == '#' || value[i] == '%')
                {
                    // The cast to byte keeps only the low 8 bits, so U+00E9 gives #E9 and U+0100
                    // gives #00.
                    result.AppendFormat(CultureInfo.InvariantCulture, "#{0:X2}", (byte)value[i]);
                }
                else
                {
                    result.Append(value[i]);
                }

                i++;
            }

            return result.ToString();
        }

        /// <summary>
        /// Each '#' must be followed by two hex digits. Otherwise Substring or Int32.Parse throws.
        /// </summary>
        internal static string DecodeNameToText(string value)
        {
            if (value == null)
                return "";

            var result = new StringBuilder();

            int index = 0;

            while (index < value.Length)
            {
                if (value[index] == '#')
                {
                    int hexValue = Int32.Parse(value.Substring(index + 1, 2), NumberStyles.HexNumber);

                    result.Append((char)hexValue);
                    index += 2;
                }
                else
                {
                    result.Append(value[index]);
                }
                index++;
            }

            return result.ToString();
        }

        /// <summary>
        /// Fills 32 bytes singly, then copies the filled prefix in doubling blocks. Worked example
        /// for 100 bytes: copy 32 to 32..63, then 36 to 64..99.
        /// </summary>
        internal static void BlockFill(byte[] array, byte value)
        {
            int blockSize = 32;
            int index = 0;
            int end = Math.Min(blockSize, array.Length);

            while (index < end)
                array[index++] = value;

            end = array.Length;

            while (index < end)
            {
                // index always equals blockSize here, so the copied source range is already
                // filled.
                Buffer.BlockCopy(array, 0, array, index, Math.Min(blockSize, end - index));
                index += blockSize;
                blockSize *= 2;
            }
        }

        /// <summary>
        /// Uses the cryptographic generator. A count of 0 gives an empty array.
        /// </summary>
        internal static byte[] GenerateRandomBytes(int byteCount)
        {
            byte[] result = new byte[byteCount];
            using (RandomNumberGenerator generator = RandomNumberGenerator.Create())
            {
                generator.GetBytes(result);
            }
            return result;
        }


        /// <summary>
        /// Drops the first character before matching, so "/Foo" is checked as "Foo". Strings of
        /// length one or less return defaultValue.
        /// </summary>
        internal static TEnum TryParseEnum<TEnum>(string str, TEnum defaultValue)
        {
            TEnum result = defaultValue;

            if (str.Length > 1)
            {
                str = str.Substring(1);
                // IsDefined is case-sensitive, so only exact-case names reach the case-insensitive
                // Parse.
                if (Enum.IsDefined(typeof(TEnum), str))
                {
                    result = (TEnum)Enum.Parse(typeof(TEnum), str, true);
                }
            }

            return result;
        }
    }
}
