using System.IO;

using Mivoza.Pdf.Graphics.Fonts.Otf;

namespace Mivoza.Pdf.NetStandard
{
    /// <summary>
    /// Represents an axis value map of the 'avar' table.
    /// </summary>
    class OtfAxisValueMap : OtfTable
    {
        #region Fields
        private double fromCoordinate;
        private double toCoordinate;

        #endregion

        #region Constructor(s)
        /// <summary>
        /// Initializes a new instance of <see cref="OtfAxisValueMap"/> class.
        /// </summary>
        internal OtfAxisValueMap()
        {
        }
        #endregion

        #region Properties

        internal double FromCoordinate
        {
            get
            {
                return this.fromCoordinate;
            }

            set
            {
                this.fromCoordinate = value;
            }
        }

        internal double ToCoordinate
        {
            get
            {
                return this.toCoordinate;
            }

            set
            {
                this.toCoordinate = value;
            }
        }
        #endregion

        #region Method(s)
        /// <summary>
        /// Loads axis value map from font data stream.
        /// </summary>
        /// <param name="stream">
        /// Font data stream.
        /// </param>
        /// <param name="length">
        /// Target stream length.
        /// </param>
        /// <returns>
        /// Axis value map.
        /// </returns>
        internal static OtfAxisValueMap Load(Stream stream, int length)
        {
            OtfAxisValueMap table = new OtfAxisValueMap();
            if (length > 0)
            {
                // Skipped for the zero length the segment map passes.
                table.IsValid = stream.Position + length <= stream.Length;
            }
            // From is read before to; both go through the same reader and share the validity flag.
            table.fromCoordinate = OtfTable.DetachDeployment(stream, ref table.isValid);
            table.toCoordinate = OtfTable.DetachDeployment(stream, ref table.isValid);
            return table;
        }
        #endregion
    }
}
