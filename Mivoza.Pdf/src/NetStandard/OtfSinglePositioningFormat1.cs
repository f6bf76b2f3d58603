using System;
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
    /// Single adjustment format 1: one value record is shared by every covered glyph.
    /// </summary>
    internal class OtfSinglePositioningFormat1 : OtfSinglePositioning
    {
        private OtfValueRecord outputHeader;

        internal OtfSinglePositioningFormat1()
        {
        }

        internal static OtfSinglePositioningFormat1 CleanMenu(System.IO.Stream lastVariable)
        {
            // The coverage offset read below is relative to this position.
            long num = lastVariable.Position;
            OtfSinglePositioningFormat1 textFileQueue = new OtfSinglePositioningFormat1();
            textFileQueue.filterInitialized = OtfTable.DisposeBitmap(lastVariable, ref textFileQueue.isValid);
            ushort num2 = OtfTable.DisposeBitmap(lastVariable, ref textFileQueue.isValid);
            textFileQueue.uri = OtfTable.DisposeBitmap(lastVariable, ref textFileQueue.isValid);
            // The shared value record is read before seeking to coverage, because it lies directly
            // after the header.
            textFileQueue.outputHeader = OtfValueRecord.Parse(lastVariable);
            // With a zero coverage offset, no coverage table is read and optionsInstance stays
            // null.
            if (num2 > 0)
            {
                lastVariable.Seek(num + (long)((ulong)num2), System.IO.SeekOrigin.Begin);
                textFileQueue.optionsInstance = OtfCoverage.Read(lastVariable);
            }
            return textFileQueue;
        }

        public virtual string RemoveTextFile()
        {
            return "Single adjustment lookup - format 1";
        }
    }
}
