using System.IO;
using Mivoza.Pdf.Graphics.Fonts.Otf;

namespace Mivoza.Pdf.NetStandard
{
    /// <summary>
    /// Common lookup header shared by lookup types; derived parsers read their subtables from
    /// SubTableOffsets.
    /// </summary>
    internal class OtfLookup : OtfTable
    {
        protected ushort lookupType;
        protected OtfLookupFlags lookupFlag;
        protected ushort subTableCount;
        protected ushort[] subTableOffsets;
        protected ushort markFilteringSet;

        internal OtfLookup()
        {
        }

        internal ushort LookupType
        {
            get => lookupType;
            set => lookupType = value;
        }

        internal OtfLookupFlags LookupFlag
        {
            get => lookupFlag;
            set => lookupFlag = value;
        }

        internal ushort SubTableCount
        {
            get => subTableCount;
            set => subTableCount = value;
        }

        internal ushort[] SubTableOffsets
        {
            get => subTableOffsets;
            set => subTableOffsets = value;
        }

        internal ushort MarkFilteringSet
        {
            get => markFilteringSet;
            set => markFilteringSet = value;
        }

        /// <summary>
        /// Reads in file order: type, flag, subtable count, offsets, then the optional mark
        /// filtering set.
        /// </summary>
        internal static void ReadHeader(OtfLookup aSubstLookupRecord1, Stream myStream)
        {
            aSubstLookupRecord1.lookupType = OtfTable.ReadUShort(myStream, ref aSubstLookupRecord1.isValid);
            aSubstLookupRecord1.lookupFlag = (OtfLookupFlags)OtfTable.ReadUShort(myStream, ref aSubstLookupRecord1.isValid);
            aSubstLookupRecord1.subTableCount = OtfTable.ReadUShort(myStream, ref aSubstLookupRecord1.isValid);
            aSubstLookupRecord1.subTableOffsets = new ushort[aSubstLookupRecord1.subTableCount];
            OtfTable.ReadUShortArray(myStream, aSubstLookupRecord1.subTableOffsets, ref aSubstLookupRecord1.isValid);

            // The mark filtering set field is present only when this flag bit is set, so it must
            // be read last and only then.
            if ((aSubstLookupRecord1.LookupFlag & OtfLookupFlags.userDataID) == OtfLookupFlags.userDataID)
            {
                aSubstLookupRecord1.markFilteringSet = OtfTable.ReadUShort(myStream, ref aSubstLookupRecord1.isValid);
            }
        }
    }
}
