using System.IO;

namespace Mivoza.Pdf.NetStandard
{
    /// <summary>
    /// Base for contextual substitution subtables. It picks the format-specific subclass and keeps
    /// the table used to resolve nested lookup indices.
    /// </summary>
    internal class OtfContextSubstitution : OtfSubstitutionSubtable
    {
        public OtfContextSubstitution()
        {
        }

        protected ushort filterInitialized;
        private OtfGsubTable substitutionTable;

        internal ushort ReduceDialog
        {
            get
            {
                return filterInitialized;
            }
            set
            {
                filterInitialized = value;
            }
        }

        internal OtfGsubTable OrderConfig
        {
            get
            {
                return substitutionTable;
            }
            set
            {
                substitutionTable = value;
            }
        }

        internal static OtfContextSubstitution ListWindow(Stream stream, OtfGsubTable table)
        {
            OtfContextSubstitution lookup = null;
            bool isValid = true;

            ushort format = DisposeBitmap(stream, ref isValid);
            // The format is only acted on if it read successfully. Any other format value, or a
            // failed read, returns null.
            if (isValid)
            {
                // Rewinds over the 2-byte format so each subclass reader starts at the subtable
                // start, because subclass offsets are measured from there.
                stream.Seek(-2, SeekOrigin.Current);
                switch (format)
                {
                    case 1:
                        lookup = OtfContextSubstitutionFormat1.CleanMenu(stream);
                        break;
                    case 2:
                        lookup = OtfContextSubstitutionFormat2.Read(stream);
                        break;
                    case 3:
                        lookup = OtfContextSubstitutionFormat3.Read(stream);
                        break;
                }
            }

            if (lookup != null)
            {
                // Subclasses resolve nested lookups through this table, so it must be set before
                // BatchBuildOptions runs.
                lookup.substitutionTable = table;
            }

            return lookup;
        }

        internal override ushort[] GetSubstitutions(params ushort[] glyphs)
        {
            return null;
        }

        public virtual string RemoveTextFile()
        {
            return "Context lookup";
        }
    }
}
