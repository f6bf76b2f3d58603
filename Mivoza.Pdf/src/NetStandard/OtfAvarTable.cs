using System.IO;

using Mivoza.Pdf.Graphics.Fonts.Otf;

namespace Mivoza.Pdf.NetStandard
{
    /// <summary>
    /// Represents 'avar' (axis variations) table.
    /// </summary>
    class OtfAvarTable : OtfTable
    {
        #region Fields
        private ushort majorVersion;
        private ushort minorVersion;
        private ushort reserved;
        private ushort axisCount;
        private OtfSegmentMap[] segmentMaps;

        #endregion

        #region Constructor(s)
        /// <summary>
        /// Initializes a new instance of <see cref="OtfAvarTable"/> class.
        /// </summary>
        internal OtfAvarTable()
        {
            // The tag is the four ASCII characters 'avar' packed big-endian into a 32-bit value.
            this.tag = 0x61766172; // 'avar'
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets the major version.
        /// </summary>
        internal ushort MajorVersion
        {
            get
            {
                return this.majorVersion;
            }

            set
            {
                this.majorVersion = value;
            }
        }

        /// <summary>
        /// Gets or sets the minor version.
        /// </summary>
        internal ushort MinorVersion
        {
            get
            {
                return this.minorVersion;
            }

            set
            {
                this.minorVersion = value;
            }
        }

        /// <summary>
        /// Gets or sets the reserved value.
        /// </summary>
        internal ushort Reserved
        {
            get
            {
                return this.reserved;
            }

            set
            {
                this.reserved = value;
            }
        }

        /// <summary>
        /// Gets or sets the number of axes.
        /// </summary>
        internal ushort AxisCount
        {
            get
            {
                return this.axisCount;
            }

            set
            {
                this.axisCount = value;
            }
        }

        /// <summary>
        /// Gets or sets segment maps, one per axis.
        /// </summary>
        internal OtfSegmentMap[] SegmentMaps
        {
            get
            {
                return this.segmentMaps;
            }

            set
            {
                this.segmentMaps = value;
            }
        }
        #endregion

        #region Method(s)
        /// <summary>
        /// Loads 'avar' table from font data stream.
        /// </summary>
        /// <param name="stream">
        /// Font data stream.
        /// </param>
        /// <param name="length">
        /// Target stream length.
        /// </param>
        /// <returns>
        /// 'avar' table.
        /// </returns>
        internal static OtfAvarTable Load(Stream stream, uint length)
        {
            OtfAvarTable table = new OtfAvarTable();
            // A length of zero skips the bounds check, so IsValid then depends only on the reads.
            if (length > 0)
            {
                table.IsValid = stream.Position + length <= stream.Length;
            }
            // Fields are read in table order: major and minor version, reserved, then axis count;
            // the order must not change.
            table.majorVersion = OtfTable.DisposeBitmap(stream, ref table.isValid);
            table.minorVersion = OtfTable.DisposeBitmap(stream, ref table.isValid);
            table.reserved = OtfTable.DisposeBitmap(stream, ref table.isValid);
            table.axisCount = OtfTable.DisposeBitmap(stream, ref table.isValid);
            // One segment map per axis; an axis count of zero gives an empty array.
            table.segmentMaps = new OtfSegmentMap[table.axisCount];
            for (int i = 0; i < table.axisCount; i++)
            {
                // Segment maps have no fixed length and follow one another directly, so each is
                // loaded with length zero.
                table.segmentMaps[i] = OtfSegmentMap.Load(stream, 0);
            }

            return table;
        }
        #endregion
    }
}
