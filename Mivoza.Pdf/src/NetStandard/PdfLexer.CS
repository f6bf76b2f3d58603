using System;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;



namespace Mivoza.Pdf.NetStandard

{
    internal class PdfLexer
    {
        private PdfLexer()
        {
        }

        internal static int IndexOf(byte[] data, int startIndex, byte[] pattern)
        {
            var position = 0;
            var skipTable = new byte[256];

            position = 0;
            while (position < pattern.Length)
            {
                skipTable[pattern[position]] = unchecked((byte)(pattern.Length - position - 1));
                position++;
            }

            position = startIndex;
            while (position <= data.Length - pattern.Length)
            {
                int index = pattern.Length - 1;
                while (index >= 0 && pattern[index] == data[position + index])
                {
                    index--;
                }
                if (index < 0)
                {
                    return position;
                }
                position += Math.Max(skipTable[data[position + index]] - pattern.Length + 1 + index, 1);
            }

            return -1;
        }

        internal static bool RangeEquals(byte[] data, int dataOffset, byte[] pattern, int patternOffset, int count)
        {
            var result = true;
            for (int i = 0; i < count; i++)
            {
                if (data[dataOffset + i] != pattern[patternOffset + i])
                {
                    result = false;
                    break;
                }
            }
            return result;
        }

        internal static bool IsWhitespace(int value)
        {
            if (value == '\0' || value == '\t' || value == '\n' || value == '\f' || value == '\r' || value == ' ')
            {
                return true;
            }
            return false;
        }

        internal static bool IsDelimiter(int value)
        {
            if (value == '(' || value == ')' || value == '<' || value == '>' || value == '[' || value == ']' || value == '{'
                || value == '}' || value == '/')
            {
                return true;
            }
            return false;
        }

        internal static string EscapeName(string name)
        {
            return EscapeName(name, false);
        }

        internal static string EscapeName(string name, bool withSlash)
        {
            var builder = new StringBuilder(withSlash ? "/" : "");
            var index = withSlash ? 1 : 0;
            while (index < name.Length)
            {
                if (IsDelimiter(name[index]) || IsWhitespace(name[index]) || name[index] > 127 || name[index] == '#' || name[index] == '%')
                {
                    builder.AppendFormat(CultureInfo.InvariantCulture, "#{0:X2}", (byte)name[index]);
                }
                else
                {
                    builder.Append(name[index]);
                }
                index++;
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
            for (int i = 0; i < name.Length; i++)
            {
                if (name[i] == '#')
                {
                    int code = int.Parse(name.Substring(i + 1, 2), NumberStyles.HexNumber);
                    builder.Append((char)code);
                    i += 2;
                }
                else
                {
                    builder.Append(name[i]);
                }
            }
            return builder.ToString();
        }

        internal static void Fill(byte[] buffer, byte value)
        {
            var blockSize = 32;
            var index = 0;
            var end = Math.Min(blockSize, buffer.Length);
            while (index < end)
            {
                buffer[index++] = value;
            }

            end = buffer.Length;
            while (index < end)
            {
                Buffer.BlockCopy(buffer, 0, buffer, index, Math.Min(blockSize, end - index));
                index += blockSize;
                blockSize *= 2;
            }
        }

        internal static byte[] RandomBytes(int length)
        {
            var bytes = new byte[length];
            using (var rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(bytes);
            }
            return bytes;
        }
    }



}
