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
    /// Pair adjustment format 1 keeps one row of records for each covered first glyph.
    /// </summary>
    internal class OtfPairPositioningFormat1 : OtfPairPositioning
    {
        private OtfPairValueRecord[][] fontEnabled;

        internal OtfPairPositioningFormat1()
        {
        }

        internal static OtfPairPositioningFormat1 ParseFormat(System.IO.Stream lastVariable)
        {
            // Marks the start of the subtable, because every offset read below is relative to it.
            long num = lastVariable.Position;
            OtfPairPositioningFormat1 pluginLoader = new OtfPairPositioningFormat1();
            pluginLoader.filterInitialized = OtfTable.DisposeBitmap(lastVariable, ref pluginLoader.isValid);
            ushort num2 = OtfTable.DisposeBitmap(lastVariable, ref pluginLoader.isValid);
            pluginLoader.syncObject = OtfTable.DisposeBitmap(lastVariable, ref pluginLoader.isValid);
            pluginLoader.sessionAvailable = OtfTable.DisposeBitmap(lastVariable, ref pluginLoader.isValid);
            ushort num3 = OtfTable.DisposeBitmap(lastVariable, ref pluginLoader.isValid);
            // The outer index is the coverage index of the first glyph. The inner array holds its
            // pair records in file order.
            pluginLoader.fontEnabled = new OtfPairValueRecord[(int)num3][];
            ushort[] array = new ushort[(int)num3];
            for (int k = 0; k < num3; k++)
            {
                array[k] = OtfTable.DisposeBitmap(lastVariable, ref pluginLoader.isValid);
            }
            for (int i = 0; i < num3; i++)
            {
                lastVariable.Seek(num + (long)((ulong)array[i]), System.IO.SeekOrigin.Begin);
                ushort num4 = OtfTable.DisposeBitmap(lastVariable, ref pluginLoader.isValid);
                pluginLoader.fontEnabled[i] = new OtfPairValueRecord[(int)num4];
                for (int j = 0; j < num4; j++)
                {
                    // Passes true so that each record first reads its second-glyph value. The two
                    // value format words decide which value records follow it.
                    pluginLoader.fontEnabled[i][j] = OtfPairValueRecord.Parse(lastVariable, true, pluginLoader.syncObject, pluginLoader.sessionAvailable);
                }
            }
            // An offset of zero means there is no coverage table, so optionsInstance stays null.
            if (num2 > 0)
            {
                // The table records are read before this seek. After it, the stream is left inside
                // the coverage table and not at the end of the subtable.
                lastVariable.Seek(num + (long)((ulong)num2), System.IO.SeekOrigin.Begin);
                pluginLoader.optionsInstance = OtfCoverage.Read(lastVariable);
            }
            return pluginLoader;
        }

        public virtual string RemoveTextFile()
        {
            return "Pair adjustment lookup - format 1";
        }
    }
}
