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
    /// Single adjustment format 2: the table holds one value record for each coverage index, in
    /// order.
    /// </summary>
    internal class OtfSinglePositioningFormat2 : OtfSinglePositioning
    {
        private OtfValueRecord[] handler;

        internal OtfSinglePositioningFormat2()
        {
        }

        /// <summary>
        /// Reads the format, coverage offset, value format and value count, then that many value
        /// records.
        /// </summary>
        internal static OtfSinglePositioningFormat2 CloneClient(System.IO.Stream lastVariable)
        {
            long num = lastVariable.Position;
            OtfSinglePositioningFormat2 storeDesigner = new OtfSinglePositioningFormat2();
            storeDesigner.filterInitialized = OtfTable.DisposeBitmap(lastVariable, ref storeDesigner.isValid);
            ushort num2 = OtfTable.DisposeBitmap(lastVariable, ref storeDesigner.isValid);
            storeDesigner.uri = OtfTable.DisposeBitmap(lastVariable, ref storeDesigner.isValid);
            ushort num3 = OtfTable.DisposeBitmap(lastVariable, ref storeDesigner.isValid);
            // A count of zero gives an empty array, not null.
            storeDesigner.handler = new OtfValueRecord[(int)num3];
            for (int i = 0; i < num3; i++)
            {
                storeDesigner.handler[i] = OtfValueRecord.Parse(lastVariable);
            }
            // Coverage is read last by seeking from the subtable start, so the stream ends inside
            // the coverage table.
            if (num2 > 0)
            {
                lastVariable.Seek(num + (long)((ulong)num2), System.IO.SeekOrigin.Begin);
                storeDesigner.optionsInstance = OtfCoverage.Read(lastVariable);
            }
            return storeDesigner;
        }

        public virtual string RemoveTextFile()
        {
            return "Single adjustment lookup - format 2";
        }
    }
}
