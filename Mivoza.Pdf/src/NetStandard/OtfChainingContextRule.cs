using System.IO;
using Mivoza.Pdf.Graphics.Fonts.Otf;

namespace Mivoza.Pdf.NetStandard
{
    /// <summary>
    /// Same layout and read order as OtfChainingContextGlyphRule: backtrack, input, lookahead, then paired
    /// lookup records.
    /// </summary>
    internal class OtfChainingContextRule : OtfTable
    {
        public OtfChainingContextRule()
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

        internal ushort[] UpdateToolbar
        {
            get
            {
                return lookupRecords;
            }
        }

        internal static OtfChainingContextRule Parse(Stream stream)
        {
            OtfChainingContextRule rule = new OtfChainingContextRule();

            ushort backtrackCount = DisposeBitmap(stream, ref rule.isValid);
            rule.backtrack = new ushort[backtrackCount];
            DisableAssistant(stream, rule.backtrack, ref rule.isValid);

            rule.inputCount = DisposeBitmap(stream, ref rule.isValid);
            // The input count covers the first glyph too, so count minus one values follow. A
            // count of 0 gives an empty array.
            rule.input = new ushort[rule.inputCount > 0 ? rule.inputCount - 1 : 0];
            DisableAssistant(stream, rule.input, ref rule.isValid);

            ushort lookaheadCount = DisposeBitmap(stream, ref rule.isValid);
            rule.lookahead = new ushort[lookaheadCount];
            DisableAssistant(stream, rule.lookahead, ref rule.isValid);

            ushort recordCount = DisposeBitmap(stream, ref rule.isValid);
            // Records are flat pairs of sequence index and lookup index, so the array holds twice
            // the record count.
            rule.lookupRecords = new ushort[recordCount * 2];
            DisableAssistant(stream, rule.lookupRecords, ref rule.isValid);

            return rule;
        }
    }
}
