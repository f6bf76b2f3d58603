using System.IO;
using Mivoza.Pdf.Graphics.Fonts.Otf;

namespace Mivoza.Pdf.NetStandard
{
    /// <summary>
    /// Feature table: the list of lookup indices into the lookup list that make up one feature.
    /// </summary>
    internal class OtfFeatureTable : OtfTable
    {
        private ushort featureParams;
        private ushort lookupIndexCount;
        private ushort[] lookupListIndices;

        internal OtfFeatureTable()
        {
        }

        internal ushort FeatureParams
        {
            get => featureParams;
            set => featureParams = value;
        }

        internal ushort LookupIndexCount
        {
            get => lookupIndexCount;
            set => lookupIndexCount = value;
        }

        internal ushort[] LookupListIndices
        {
            get => lookupListIndices;
            set => lookupListIndices = value;
        }

        internal static OtfFeatureTable Parse(Stream myStream, int aLookupTablePosition)
        {
            var tableStartPosition1 = myStream.Position;

            var featureTable = new OtfFeatureTable();
            if (aLookupTablePosition > 0)
            {
                featureTable.IsValid = tableStartPosition1 + aLookupTablePosition <= myStream.Length;
            }

            // FeatureParams is kept as read and never followed here.
            featureTable.featureParams = OtfTable.ReadUShort(myStream, ref featureTable.isValid);

            featureTable.lookupIndexCount = OtfTable.ReadUShort(myStream, ref featureTable.isValid);

            // A zero count yields an empty array, so the feature applies no lookups.
            featureTable.lookupListIndices = new ushort[featureTable.lookupIndexCount];
            OtfTable.ReadUShortArray(myStream, featureTable.lookupListIndices, ref featureTable.isValid);

            return featureTable;
        }
    }
}
