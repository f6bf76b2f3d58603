using System;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;

namespace Mivoza.Pdf.NetStandard
{
    internal class PdfSyntax
    {
        #region Constructors and Destructors

        private PdfSyntax()
        {
        }

        #endregion

        /// <summary>
        /// Returns the first index at or after start where pattern occurs, or -1. An empty pattern
        /// matches at start when start is within data.
        /// </summary>
        internal static int FindDialog(byte[] data, int start, byte[] pattern)
        {
            var i = 0;
            var j = 0;
            var badChar = new byte[256];

            // inicijalizacija pomeraja za poređenje
            for (i = 0; i < pattern.Length; i++)
            {
                // Bytes absent from the pattern keep a table entry of 0.
                badChar[pattern[i]] = (byte) (pattern.Length - i - 1);
            }

            i = start;
            while (i <= data.Length - pattern.Length)
            {
                j = pattern.Length - 1;
                while (j >= 0 && pattern[j] == data[i + j])
                {
                    j--;
                }

                if (j < 0)
                {
                    return i;
                }

                // The shift is at least 1, so the loop always ends.
                i += Math.Max(badChar[data[i + j]] - pattern.Length + 1 + j, 1);
            }

            return -1;
        }

        internal static bool ConnectPage(byte[] first, int firstOffset, byte[] second, int secondOffset, int length)
        {
            var equal = true;
            var i = 0;
            for (i = 0; i < length; i++)
            {
                if (first[firstOffset + i] != second[secondOffset + i])
                {
                    equal = false;
                    break;
                }
            }

            return equal;
        }

        /// <summary>
        /// PDF whitespace: NUL, tab, line feed, form feed, carriage return and space.
        /// </summary>
        internal static bool IsWhitespace(int character)
        {
            return character == 0
                   || character == 9
                   || character == 10
                   || character == 12
                   || character == 13
                   || character == ' ';
        }

        /// <summary>
        /// PDF delimiter characters.
        /// </summary>
        internal static bool IsDelimiter(int character)
        {
            return character == '('
                   || character == ')'
                   || character == '<'
                   || character == '>'
                   || character == '['
                   || character == ']'
                   || character == '{'
                   || character == '}'
                   || character == '/';
        }

        internal static string EscapeName(string name)
        {
            return EscapeName(name, false);
        }

        /// <summary>
        /// Writes each delimiter, whitespace, non-ASCII, '#' or '%' character as '#' plus two hex
        /// digits, so "A B" becomes "A#20B". With hasPrefix, the first character is replaced by "/"
        /// and not escaped.
        /// </summary>
        internal static string EscapeName(string name, bool hasPrefix)
        {
            var sb = new StringBuilder(hasPrefix ? "/" : "");

            var i = hasPrefix ? 1 : 0;
            while (i < name.Length)
            {
                if (IsDelimiter(name[i])
                    || IsWhitespace(name[i])
                    || name[i] > '\x7f'
                    || name[i] == '#'
                    || name[i] == '%')
                {
                    sb.AppendFormat(CultureInfo.InvariantCulture, "#{0:X2}", (byte) name[i++]);
                }
                else
                {
                    sb.Append(name[i++]);
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Reverses the escaping: "A#20B" becomes "A B". Null gives an empty string.
        /// </summary>
        internal static string DisconnectBuilder(string name)
        {
            if (name == null)
            {
                return "";
            }

            var sb = new StringBuilder();

            var i = 0;
            while (i < name.Length)
            {
                if (name[i] == '#')
                {
                    // A '#' not followed by two hex digits throws.
                    var ascii = int.Parse(name.Substring(i + 1, 2), NumberStyles.HexNumber);
                    sb.Append((char) ascii);
                    // Together with the increment below, this moves past '#' and both digits.
                    i += 2;
                }
                else
                {
                    sb.Append(name[i]);
                }

                i++;
            }

            return sb.ToString();
        }

        /// <summary>
        ///     Fills the whole buffer with the specified value.
        ///     The filled start of the buffer is copied at increasing indexes such that every next part is twice as large as the previous one.
        /// </summary>
        /// <param name="buffer">The array of bytes to alter</param>
        /// <param name="value">The byte to use as the fill value</param>
        internal static void CopyBuilder(byte[] buffer, byte value)
        {
            // Sets up to 32 bytes one at a time. The rest is filled by copies that double in size.
            // For 100 bytes: 32 set, then 32 copied to 64, then 36 copied to fill it.
            var initialValues = 32;
            var i = 0;
            var length = Math.Min(initialValues, buffer.Length);

            while (i < length)
            {
                buffer[i++] = value;
            }

            length = buffer.Length;
            while (i < length)
            {
                // After the first pass, i equals initialValues, so the source range [0,
                // initialValues) is always already filled. Buffers of 32 bytes or less never reach
                // this loop.
                Buffer.BlockCopy(buffer, 0, buffer, i, Math.Min(initialValues, length - i));
                i += initialValues;
                initialValues *= 2;
            }
        }

        /// <summary>
        /// Returns size cryptographically random bytes; size 0 gives an empty array.
        /// </summary>
        internal static byte[] CloneServer(int size)
        {
            var bytes = new byte[size];

            using (var generator = RandomNumberGenerator.Create())
            {
                generator.GetBytes(bytes);
            }
            return bytes;
        }

        /// <summary>
        /// Drops the first character (such as a leading '/') before matching. Strings of length 0
        /// or 1 give defaultValue.
        /// </summary>
        internal static T NavigateStub<T>(string value, T defaultValue)
        {
            var result = defaultValue;

            if (value.Length > 1)
            {
                value = value.Substring(1);
                // IsDefined is case-sensitive, so only an exact name match is parsed. Anything
                // else returns defaultValue.
                if (Enum.IsDefined(typeof(T), value))
                {
                    result = (T) Enum.Parse(typeof(T), value, true);
                }
            }
            return result;
        }
    }
}
