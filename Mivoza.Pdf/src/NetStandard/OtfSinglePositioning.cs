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
    /// Base for the single adjustment subtables. uri holds the value format word that the derived
    /// parsers read.
    /// </summary>
    internal class OtfSinglePositioning : OtfPositioningSubtable
    {
        protected ushort filterInitialized;

        protected ushort uri;

        protected OtfCoverage optionsInstance;

        public OtfSinglePositioning()
        {
        }

        internal ushort ReduceDialog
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
        /// Returns null when the format word is unreadable or unknown. Format 1 is single
        /// adjustment format 1 and format 2 is format 2, as their RemoveTextFile results state.
        /// </summary>
        internal static OtfSinglePositioning ListWindow(System.IO.Stream lastVariable)
        {
            _ = lastVariable.Position;
            OtfSinglePositioning resourceTree = null;
            bool isValid = true;
            ushort num = OtfTable.DisposeBitmap(lastVariable, ref isValid);
            if (isValid)
            {
                // Steps back two bytes so that the chosen parser reads the format word itself as
                // filterInitialized.
                lastVariable.Seek(-2L, System.IO.SeekOrigin.Current);
                if (num == 1)
                {
                    resourceTree = OtfSinglePositioningFormat1.CleanMenu(lastVariable);
                }
                else if (num == 2)
                {
                    resourceTree = OtfSinglePositioningFormat2.CloneClient(lastVariable);
                }
            }
            return resourceTree;
        }
    }
}
