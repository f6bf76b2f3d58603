using System.Collections.Generic;
using System.IO;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Graphics.Fonts.Otf;

namespace Mivoza.Pdf.NetStandard
{
    /// <summary>
    /// Feature list that keeps only the features enabled in the font feature settings.
    /// </summary>
    internal class OtfFeatureList : OtfTable
    {
        private ushort featureCount;
        private List<OtfFeatureRecord> features;

        internal OtfFeatureList()
        {
        }

        internal ushort FeatureCount
        {
            get => featureCount;
            set => featureCount = value;
        }

        internal List<OtfFeatureRecord> Features
        {
            get => features;
            set => features = value;
        }

        internal static OtfFeatureList Parse(Stream myStream, int aLookupListTablePosition, PdfTrueTypeFontFeatures aFontFeatures)
        {
            var startPosition1 = myStream.Position;

            var featureList = new OtfFeatureList();
            if (aLookupListTablePosition > 0)
            {
                // Only checks that the table start is within the stream; record reads can still
                // run past the end.
                featureList.IsValid = startPosition1 + aLookupListTablePosition <= myStream.Length;
            }

            featureList.featureCount = OtfTable.ReadUShort(myStream, ref featureList.isValid);

            featureList.features = new List<OtfFeatureRecord>();

            for (var i = 0; i < featureList.featureCount; i++)
            {
                // Records are read sequentially; the record parser restores the position after
                // following an offset so the next record follows.
                var featureRecord = OtfFeatureRecord.Parse(myStream, 0, startPosition1, aFontFeatures);

                // Null means the feature is not enabled, so FeatureCount can exceed the number of
                // kept features.
                if (featureRecord != null)
                {
                    featureList.features.Add(featureRecord);
                }
            }

            return featureList;
        }
    }
}
