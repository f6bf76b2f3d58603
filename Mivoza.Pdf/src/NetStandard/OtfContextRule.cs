using System.IO;
using Mivoza.Pdf.Graphics.Fonts.Otf;

namespace Mivoza.Pdf.NetStandard
{
    /// <summary>
    /// One format 1 or 2 context rule: its input values, then flat lookup-record pairs.
    /// </summary>
    internal class OtfContextRule : OtfTable
    {
        public OtfContextRule()
        {
        }

        private ushort glyphCount;
        private ushort[] input;
        private ushort[] lookupRecords;

        internal ushort[] Input
        {
            get
            {
                return input;
            }
        }

        internal ushort[] UpdateToolbar
        {
            get
            {
                return lookupRecords;
            }
        }

        internal static OtfContextRule Read(Stream stream)
        {
            OtfContextRule rule = new OtfContextRule();

            rule.glyphCount = DisposeBitmap(stream, ref rule.isValid);
            // In this layout the record count comes before the input array, unlike the chained
            // rule.
            ushort recordCount = DisposeBitmap(stream, ref rule.isValid);
            // The count includes the first glyph, so count minus one values follow. A count of 0
            // gives an empty array.
            rule.input = new ushort[rule.glyphCount > 0 ? rule.glyphCount - 1 : 0];
            DisableAssistant(stream, rule.input, ref rule.isValid);
            // Two ushorts per record: the sequence index, then the lookup index.
            rule.lookupRecords = new ushort[recordCount * 2];
            DisableAssistant(stream, rule.lookupRecords, ref rule.isValid);

            return rule;
        }
    }
}
