using System.IO;

using Mivoza.Pdf.Graphics.Fonts.Otf;

namespace Mivoza.Pdf.NetStandard
{
    /// <summary>
    /// Represents a segment map of the 'avar' table.
    /// </summary>
    class OtfSegmentMap : OtfTable
    {
        #region Fields
        private ushort positionMapCount;
        private OtfAxisValueMap[] axisValueMaps;

        #endregion

        #region Constructor(s)
        /// <summary>
        /// Initializes a new instance of <see cref="OtfSegmentMap"/> class.
        /// </summary>
        internal OtfSegmentMap()
        {
        }
        #endregion

        #region Properties

        internal ushort PositionMapCount
        {
            get
            {
                return this.positionMapCount;
            }

            set
            {
                this.positionMapCount = value;
            }
        }

        internal OtfAxisValueMap[] AxisValueMaps
        {
            get
            {
                return this.axisValueMaps;
            }

            set
            {
                this.axisValueMaps = value;
            }
        }
        #endregion

        #region Method(s)
        /// <summary>
        /// Loads segment map from font data stream.
        /// </summary>
        /// <param name="stream">
        /// Font data stream.
        /// </param>
        /// <param name="length">
        /// Target stream length.
        /// </param>
        /// <returns>
        /// Segment map.
        /// </returns>
        internal static OtfSegmentMap Load(Stream stream, int length)
        {
            OtfSegmentMap table = new OtfSegmentMap();
            // With length zero, as the avar loader passes, no bounds check is made here.
            if (length > 0)
            {
                table.IsValid = stream.Position + length <= stream.Length;
            }
            table.positionMapCount = OtfTable.DisposeBitmap(stream, ref table.isValid);
            // Holds positionMapCount pairs that follow the count directly in the stream.
            table.axisValueMaps = new OtfAxisValueMap[table.positionMapCount];
            for (int i = 0; i < table.positionMapCount; i++)
            {
                // Each pair is read in sequence with no length, so the stream must already be at
                // the first pair.
                table.axisValueMaps[i] = OtfAxisValueMap.Load(stream, 0);
            }

            return table;
        }
        #endregion
    }
}
