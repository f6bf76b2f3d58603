using System.Collections.Generic;
using Mivoza.Pdf.Core.Encodings;

namespace Mivoza.Pdf.NetStandard
{
    /// <summary>
    /// The map of a font's /ToUnicode CMap: the text of each code, and for each code the number
    /// of bytes it takes in a string (one or two), as the CMap's source codes give it. A code the
    /// map lacks falls back on the font's single-byte encoding, when it has one.
    /// </summary>
    internal class ToUnicodeEncoding : PdfEncoding
    {
        private SingleByteEncoding baseEncoding;
        private Dictionary<int, string> codeToText;
        private Dictionary<int, int> codeLengths;

        internal ToUnicodeEncoding(SingleByteEncoding baseEncoding)
        {
            this.baseEncoding = baseEncoding;
            this.codeToText = new Dictionary<int, string>();
            this.codeLengths = new Dictionary<int, int>();
        }

        internal override void AllocateAspect(int code, string text)
        {
            if (text != null)
            {
                codeToText[code] = text;
            }
        }

        /// <summary>
        /// Returns null for a code neither the map nor the base encoding holds.
        /// </summary>
        internal override char[] JoinSymbol(int code)
        {
            string text;
            if (codeToText.TryGetValue(code, out text))
            {
                return text.ToCharArray();
            }
            if (baseEncoding != null && code >= 0 && code < 0x100)
            {
                return baseEncoding.JoinSymbol(code);
            }
            return null;
        }

        internal override int ChangePlugin(char character)
        {
            foreach (KeyValuePair<int, string> entry in codeToText)
            {
                if (entry.Value.Length == 1 && entry.Value[0] == character)
                {
                    return entry.Key;
                }
            }
            return baseEncoding != null ? baseEncoding.ChangePlugin(character) : -1;
        }

        /// <summary>
        /// Records how many bytes the code takes.
        /// </summary>
        internal void SetCodeLength(int code, int length)
        {
            codeLengths[code] = length;
        }

        /// <summary>
        /// Whether the map has the code as a one-byte code.
        /// </summary>
        internal bool SelectAssembly(int code)
        {
            int length;
            return codeLengths.TryGetValue(code, out length) && length == 1;
        }

        /// <summary>
        /// Whether the map has the code as a two-byte code.
        /// </summary>
        internal bool UnregisterPartition(int code)
        {
            int length;
            return codeLengths.TryGetValue(code, out length) && length == 2;
        }
    }
}
