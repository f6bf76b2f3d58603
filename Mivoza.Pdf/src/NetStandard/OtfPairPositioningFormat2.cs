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
    /// Pair adjustment format 2 keeps a class1 by class2 matrix of value records, with two class
    /// definition tables.
    /// </summary>
    internal class OtfPairPositioningFormat2 : OtfPairPositioning
    {
        private OtfClassDefinition childUri;

        private OtfClassDefinition filterID;

        private OtfPairValueRecord[][] pathID;

        internal OtfPairPositioningFormat2()
        {
        }

        internal static OtfPairPositioningFormat2 ParseFormat(System.IO.Stream lastVariable)
        {
            // Marks the subtable start. The coverage offset and both class definition offsets are
            // added to it.
            long num = lastVariable.Position;
            OtfPairPositioningFormat2 processManager = new OtfPairPositioningFormat2();
            processManager.filterInitialized = OtfTable.DisposeBitmap(lastVariable, ref processManager.isValid);
            ushort num2 = OtfTable.DisposeBitmap(lastVariable, ref processManager.isValid);
            processManager.syncObject = OtfTable.DisposeBitmap(lastVariable, ref processManager.isValid);
            processManager.sessionAvailable = OtfTable.DisposeBitmap(lastVariable, ref processManager.isValid);
            ushort num3 = OtfTable.DisposeBitmap(lastVariable, ref processManager.isValid);
            // The read order is coverage offset, class definition 1 offset, class definition 2
            // offset, class1 count, then class2 count.
            ushort num4 = OtfTable.DisposeBitmap(lastVariable, ref processManager.isValid);
            ushort num5 = OtfTable.DisposeBitmap(lastVariable, ref processManager.isValid);
            ushort num6 = OtfTable.DisposeBitmap(lastVariable, ref processManager.isValid);
            // Each row has exactly num6 entries, so the matrix is rectangular. For example, 3 x 4
            // gives 12 records read one after another.
            processManager.pathID = new OtfPairValueRecord[(int)num5][];
            for (int i = 0; i < num5; i++)
            {
                processManager.pathID[i] = new OtfPairValueRecord[(int)num6];
                for (int j = 0; j < num6; j++)
                {
                    // Passes false because class-based records carry no second-glyph field.
                    processManager.pathID[i][j] = OtfPairValueRecord.Parse(lastVariable, false, processManager.syncObject, processManager.sessionAvailable);
                }
            }
            // Each optional table is read only when its offset is non-zero. Each read seeks back
            // from the subtable start, so the order of these blocks does not affect the result.
            if (num2 > 0)
            {
                lastVariable.Seek(num + (long)((ulong)num2), System.IO.SeekOrigin.Begin);
                processManager.optionsInstance = OtfCoverage.Read(lastVariable);
            }
            if (num3 > 0)
            {
                lastVariable.Seek(num + (long)((ulong)num3), System.IO.SeekOrigin.Begin);
                processManager.childUri = OtfClassDefinition.Read(lastVariable);
            }
            if (num4 > 0)
            {
                lastVariable.Seek(num + (long)((ulong)num4), System.IO.SeekOrigin.Begin);
                processManager.filterID = OtfClassDefinition.Read(lastVariable);
            }
            return processManager;
        }

        public virtual string RemoveTextFile()
        {
            return "Pair adjustment lookup - format 2";
        }
    }
}
