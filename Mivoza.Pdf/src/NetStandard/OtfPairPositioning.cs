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
    internal class OtfPairPositioning : OtfPositioningSubtable
    {
        protected ushort filterInitialized;

        protected ushort syncObject;

        protected ushort sessionAvailable;

        protected OtfCoverage optionsInstance;

        public OtfPairPositioning()
        {
        }

        internal ushort Format
        {
            get
            {
                return this.filterInitialized;
            }
            set
            {
                this.filterInitialized = value;
            }
        }

        /// <summary>
        /// Returns null when the format word cannot be read or is neither 1 nor 2.
        /// </summary>
        internal static OtfPairPositioning Parse(System.IO.Stream lastVariable)
        {
            long num = lastVariable.Position;
            OtfPairPositioning projectDictionary = null;
            bool isValid = true;
            ushort num2 = OtfTable.DisposeBitmap(lastVariable, ref isValid);
            if (isValid)
            {
                // Rewinds over the format word so that the format-specific parser reads the
                // subtable from its start again.
                lastVariable.Seek(-2L, System.IO.SeekOrigin.Current);
                if (num2 == 1)
                {
                    // Format 1 is pair adjustment format 1 and format 2 is pair adjustment format
                    // 2, as their RemoveTextFile results state.
                    projectDictionary = OtfPairPositioningFormat1.ParseFormat(lastVariable);
                }
                else if (num2 == 2)
                {
                    projectDictionary = OtfPairPositioningFormat2.ParseFormat(lastVariable);
                }
            }
            return projectDictionary;
        }
    }
}
