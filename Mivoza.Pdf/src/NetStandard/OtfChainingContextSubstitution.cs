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
    /// Base for the chaining context substitution formats. lookupList is the lookup list that
    /// nested lookup indices resolve against.
    /// </summary>
    internal class OtfChainingContextSubstitution : OtfSubstitutionSubtable
    {
        protected ushort filterInitialized;

        private OtfGsubTable lookupList;

        public OtfChainingContextSubstitution()
        {
        }

        internal ushort SubstFormat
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

        internal OtfGsubTable OrderConfig
        {
            get
            {
                return this.lookupList;
            }
            set
            {
                this.lookupList = value;
            }
        }

        /// <summary>
        /// Returns null for an unreadable or unknown format. This also covers cases where the
        /// format parser itself fails.
        /// </summary>
        internal static OtfChainingContextSubstitution Parse(System.IO.Stream lastVariable, OtfGsubTable valuesPosition)
        {
            _ = lastVariable.Position;
            OtfChainingContextSubstitution addinStream = null;
            bool isValid = true;
            ushort num = OtfTable.DisposeBitmap(lastVariable, ref isValid);
            if (isValid)
            {
                // Rewinds over the format word so that the format parser reads it as
                // filterInitialized.
                lastVariable.Seek(-2L, System.IO.SeekOrigin.Current);
                if (num == 1)
                {
                    addinStream = OtfChainingContextSubstitutionFormat1.Parse(lastVariable);
                }
                else if (num == 2)
                {
                    addinStream = OtfChainingContextSubstitutionFormat2.Parse(lastVariable);
                }
                else if (num == 3)
                {
                    // Format 1 is glyph-based, format 2 is class-based, and format 3 is
                    // coverage-based.
                    addinStream = OtfChainingContextSubstitutionFormat3.Parse(lastVariable);
                }
            }
            // The lookup list is attached only after parsing, so it is never set on a null result.
            if (addinStream != null)
            {
                addinStream.lookupList = valuesPosition;
            }
            return addinStream;
        }

        /// <summary>
        /// The base applies no substitution and returns null, so callers must handle a null result.
        /// </summary>
        internal override ushort[] GetSubstitutions(params ushort[] lastVariable)
        {
            return null;
        }

        public virtual string RemoveTextFile()
        {
            return "Chaining context lookup";
        }
    }
}
