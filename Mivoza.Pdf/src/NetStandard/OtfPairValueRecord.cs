using System.Security;
using System.Security.Cryptography;
using Mivoza.Pdf.IO;
using Mivoza.Pdf.Common;
using Mivoza.Pdf.Tools.Common;
using Mivoza.Pdf.Graphics;
using System.IO;
using Mivoza.Pdf;
using Mivoza.Pdf.Graphics.Fonts.Otf;
using Mivoza.Pdf.Graphics.Fonts;
using Mivoza.Pdf.Graphics.Fonts.Otf.Tables;
using Mivoza.Pdf.Graphics.Fonts.Woff;

namespace Mivoza.Pdf.NetStandard
{
    /// <summary>
    /// One pair value record, optionally preceded by its second-glyph value.
    /// </summary>
    internal class OtfPairValueRecord : OtfTable
    {
        private ushort secondGlyph;

        private OtfValueRecord value1;

        private OtfValueRecord value2;

        public OtfPairValueRecord()
        {
        }

        /// <summary>
        /// valuesPosition tells the parser whether a second-glyph value comes first. Zero in
        /// variableCache or variableLength means the matching value record is absent from the
        /// stream. Nothing is read for it, and the field stays null.
        /// </summary>
        internal static OtfPairValueRecord Parse(System.IO.Stream lastVariable, bool valuesPosition, ushort variableCache, ushort variableLength)
        {
            OtfPairValueRecord conditionCollection = new OtfPairValueRecord();
            // This must be read before the value records, because the bytes are laid out in that
            // order.
            if (valuesPosition)
            {
                conditionCollection.secondGlyph = OtfTable.DisposeBitmap(lastVariable, ref conditionCollection.isValid);
            }
            if (variableCache != 0)
            {
                conditionCollection.value1 = OtfValueRecord.Parse(lastVariable);
            }
            if (variableLength != 0)
            {
                conditionCollection.value2 = OtfValueRecord.Parse(lastVariable);
            }
            return conditionCollection;
        }
    }
}
