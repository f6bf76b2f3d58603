using System.IO;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Graphics.Fonts.Otf;

namespace Mivoza.Pdf.NetStandard
{
    /// <summary>
    /// Lookup list: offsets are relative to the start of this table, and each lookup is parsed with
    /// whichever cache is given.
    /// </summary>
    internal class OtfLookupList : OtfTable
    {
        private ushort lookupCount;
        private ushort[] lookupOffsets;
        private OtfLookup[] lookups;

        internal OtfLookupList()
        {
        }

        internal ushort LookupCount
        {
            get => lookupCount;
            set => lookupCount = value;
        }

        internal ushort[] LookupOffsets
        {
            get => lookupOffsets;
            set => lookupOffsets = value;
        }

        internal OtfLookup[] Lookups
        {
            get => lookups;
            set => lookups = value;
        }

        internal static OtfLookupList Parse(Stream myStream, int aSubTableOffsetPosition, OtfGsubTable aCoverageCache, OtfVariationInstance aSubstFormat1Cache)
        {
            var startPosition1 = myStream.Position;

            var lookupList = new OtfLookupList();
            // Only a positive offset checks that the table start lies inside the stream; zero
            // leaves validity as it was.
            if (aSubTableOffsetPosition > 0)
            {
                lookupList.IsValid = startPosition1 + aSubTableOffsetPosition <= myStream.Length;
            }

            lookupList.LookupCount = OtfTable.ReadUShort(myStream, ref lookupList.isValid);
            lookupList.LookupOffsets = new ushort[lookupList.LookupCount];
            OtfTable.ReadUShortArray(myStream, lookupList.LookupOffsets, ref lookupList.isValid);

            lookupList.Lookups = new OtfLookup[lookupList.LookupCount];

            // The coverage cache takes priority; with neither cache the Lookups array stays full
            // of nulls.
            if (aCoverageCache != null)
            {
                for (var i = 0; i < lookupList.LookupCount; i++)
                {
                    var s6 = myStream.Seek(startPosition1 + lookupList.LookupOffsets[i], SeekOrigin.Begin);

                    lookupList.Lookups[i] = OtfSubstitutionLookup.ListWindow(myStream, 0, aCoverageCache);
                }
            }
            else if (aSubstFormat1Cache != null)
            {
                for (var i = 0; i < lookupList.LookupCount; i++)
                {
                    var s7 = myStream.Seek(startPosition1 + lookupList.LookupOffsets[i], SeekOrigin.Begin);

                    lookupList.Lookups[i] = OtfPositioningLookup.Read(myStream, 0, aSubstFormat1Cache);
                }
            }

            return lookupList;
        }
    }
}
