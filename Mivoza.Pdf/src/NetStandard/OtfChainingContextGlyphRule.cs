using System.IO;
using Mivoza.Pdf.Graphics.Fonts.Otf;

namespace Mivoza.Pdf.NetStandard
{
    /// <summary>
    /// One chained-context rule: backtrack, input and lookahead glyph arrays plus a flat array of
    /// substitution-lookup records, read in that order from the stream.
    /// </summary>
    internal class OtfChainingContextGlyphRule : OtfTable
    {
        public OtfChainingContextGlyphRule()
        {
        }

        private ushort[] backtrack;
        private ushort inputCount;
        private ushort[] input;
        private ushort[] lookahead;
        private ushort[] lookupRecords;

        internal ushort[] Backtrack
        {
            get
            {
                return backtrack;
            }
        }

        internal ushort[] Input
        {
            get
            {
                return input;
            }
        }

        internal ushort[] FindPath
        {
            get
            {
                return lookahead;
            }
        }

        internal ushort[] LookupRecords
        {
            get
            {
                return lookupRecords;
            }
        }

        internal static OtfChainingContextGlyphRule Parse(Stream stream)
        {
            OtfChainingContextGlyphRule rule = new OtfChainingContextGlyphRule();

            ushort backtrackCount = DisposeBitmap(stream, ref rule.isValid);
            rule.backtrack = new ushort[backtrackCount];
            DisableAssistant(stream, rule.backtrack, ref rule.isValid);

            rule.inputCount = DisposeBitmap(stream, ref rule.isValid);
            // The stored input count includes the first glyph, which the covering table matches,
            // so only count minus one glyphs follow. A count of 0 yields an empty array instead of
            // a negative length.
            rule.input = new ushort[rule.inputCount > 0 ? rule.inputCount - 1 : 0];
            DisableAssistant(stream, rule.input, ref rule.isValid);

            ushort lookaheadCount = DisposeBitmap(stream, ref rule.isValid);
            rule.lookahead = new ushort[lookaheadCount];
            DisableAssistant(stream, rule.lookahead, ref rule.isValid);

            ushort recordCount = DisposeBitmap(stream, ref rule.isValid);
            // Each record is two ushorts, a sequence index then a lookup index, so 3 records
            // occupy 6 entries.
            rule.lookupRecords = new ushort[recordCount * 2];
            DisableAssistant(stream, rule.lookupRecords, ref rule.isValid);

            return rule;
        }
    }
}
