using System.Collections.Generic;
using Mivoza.Pdf.Content;
using Mivoza.Pdf.Core.Encodings;

namespace Mivoza.Pdf.NetStandard
{
    /// <summary>
    /// An encoding read from a predefined CMap table (PdfEncoding.CreateEncoding): two-byte
    /// codes, each standing for the text the table gives it.
    /// </summary>
    internal class CMapTableEncoding : PdfEncoding
    {
        private Dictionary<int, string> codeToText;
        private Dictionary<char, int> charToCode;

        internal CMapTableEncoding()
        {
            codeToText = new Dictionary<int, string>();
            charToCode = new Dictionary<char, int>();
        }

        internal override void AllocateAspect(int code, string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return;
            }
            codeToText[code] = text;
            if (text.Length == 1 && !charToCode.ContainsKey(text[0]))
            {
                charToCode[text[0]] = code;
            }
        }

        internal override int ChangePlugin(char character)
        {
            int code;
            return charToCode.TryGetValue(character, out code) ? code : -1;
        }

        /// <summary>
        /// Returns null for a code the table does not hold.
        /// </summary>
        internal override char[] JoinSymbol(int code)
        {
            string text;
            return codeToText.TryGetValue(code, out text) ? text.ToCharArray() : null;
        }

        internal override bool ShowServer(string text)
        {
            if (text != null)
            {
                for (int i = 0; i < text.Length; i++)
                {
                    if (ChangePlugin(text[i]) == -1)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Splits a content string into glyphs of two-byte big-endian codes; an odd last byte is
        /// dropped.
        /// </summary>
        internal virtual List<PdfTextGlyph> SplitGlyphs(byte[] bytes)
        {
            List<PdfTextGlyph> glyphs = new List<PdfTextGlyph>();
            for (int i = 0; i + 1 < bytes.Length; i += 2)
            {
                PdfTextGlyph glyph = new PdfTextGlyph();
                glyph.UpdateAspect = bytes[i] * 256 + bytes[i + 1];
                glyph.CopyStream = 2;
                glyph.Text = new string(JoinSymbol(glyph.UpdateAspect));
                glyphs.Add(glyph);
            }
            return glyphs;
        }
    }
}
