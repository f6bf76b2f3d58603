using System.IO;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Graphics.Fonts.Otf;

namespace Mivoza.Pdf.NetStandard
{
    /// <summary>
    /// One feature record: a tag plus an offset, relative to the feature list start, to its feature
    /// table.
    /// </summary>
    internal class OtfFeatureRecord : OtfTable
    {
        private OtfFeatureTag tag;
        private ushort featureOffset;
        private OtfFeatureTable feature;

        internal OtfFeatureRecord()
        {
        }

        internal OtfFeatureTag Tag
        {
            get => tag;
            set => tag = value;
        }

        internal ushort FeatureOffset
        {
            get => featureOffset;
            set => featureOffset = value;
        }

        internal OtfFeatureTable Feature
        {
            get => feature;
            set => feature = value;
        }

        /// <summary>
        /// Returns null for tags that are not enabled, after consuming the record so the caller can
        /// read the next one.
        /// </summary>
        internal static OtfFeatureRecord Parse(Stream myStream, int aFeatureRecordOffset, long tableStartPosition, PdfTrueTypeFontFeatures aFontFeature)
        {
            var startPosition1 = myStream.Position;

            var featureRecord = new OtfFeatureRecord();
            if (aFeatureRecordOffset > 0)
            {
                featureRecord.IsValid = startPosition1 + aFeatureRecordOffset <= myStream.Length;
            }

            featureRecord.tag = (OtfFeatureTag)(int)OtfTable.ReadTag(myStream, ref featureRecord.isValid);

            featureRecord.featureOffset = OtfTable.ReadUShort(myStream, ref featureRecord.isValid);

            if (((featureRecord.tag == OtfFeatureTag.childFont) && aFontFeature.EnableVerticalGlyphs) || 
                ((featureRecord.tag == OtfFeatureTag.windowMap) && aFontFeature.EnableSmallCapsForUppercase) ||
                ((featureRecord.tag == OtfFeatureTag.userDataAvailable) && aFontFeature.EnableSmallCapsForLowercase) ||
                ((featureRecord.tag == OtfFeatureTag.containerMap) && aFontFeature.EnableOldStyleFigures) ||
                ((featureRecord.tag == OtfFeatureTag.sessionInstance) && aFontFeature.EnableStandardLigatures))
            {
                // The position after the record is saved so the jump to the feature table does not
                // disturb sequential record reading.
                var m1 = myStream.Position;

                var s19 = myStream.Seek(tableStartPosition + featureRecord.featureOffset, SeekOrigin.Begin);

                featureRecord.feature = OtfFeatureTable.Parse(myStream, 0);

                myStream.Position = m1;
            }
            else
            {
                featureRecord = null;
            }
            return featureRecord;
        }

        public virtual string GetName()
        {
            return tag.ToString();
        }
    }
}
