/*
 * Holds the fixed size parameters of one symbol size: total rows and columns, how many regions
 * split them, and data and error codeword and block counts. Only the region and data dimensions
 * are computed, and they take off two border lines per region before dividing. Values are stored
 * as given, with no checks.
 */
namespace Mivoza.Pdf.NetStandard
{
    internal class BitmapStack
    {
        private int rows;

        private int columns;

        private int horizontalRegions;

        private int verticalRegions;

        private int dataCodewords;

        private int errorCodewords;

        private int dataBlocks;

        private int errorBlocks;

        /// <summary>
        /// Each argument is stored unchanged; a zero region count makes the region getters throw
        /// DivideByZeroException.
        /// </summary>
        internal BitmapStack(int rows, int columns, int horizontalRegions, int verticalRegions, int dataCodewords, int errorCodewords, int dataBlocks, int errorBlocks)
        {
            this.rows = rows;
            this.columns = columns;
            this.horizontalRegions = horizontalRegions;
            this.verticalRegions = verticalRegions;
            this.dataCodewords = dataCodewords;
            this.errorCodewords = errorCodewords;
            this.dataBlocks = dataBlocks;
            this.errorBlocks = errorBlocks;
        }

        internal int Rows
        {
            get { return rows; }
        }

        internal int Columns
        {
            get { return columns; }
        }

        /// <summary>
        /// Rows per region without the border lines. For example, rows 32 and verticalRegions 2
        /// give (32 - 4) / 2 = 14, so DataRows is 28.
        /// </summary>
        internal int RegionRows
        {
            get { return (rows - 2 * verticalRegions) / verticalRegions; }
        }

        /// <summary>
        /// Same rule across: columns 26 with horizontalRegions 1 give (26 - 2) / 1 = 24 and
        /// DataColumns 24, and integer division drops any remainder.
        /// </summary>
        internal int RegionColumns
        {
            get { return (columns - 2 * horizontalRegions) / horizontalRegions; }
        }

        internal int HorizontalRegions
        {
            get { return horizontalRegions; }
        }

        internal int VerticalRegions
        {
            get { return verticalRegions; }
        }

        internal int DataRows
        {
            get { return RegionRows * verticalRegions; }
        }

        internal int DataColumns
        {
            get { return RegionColumns * horizontalRegions; }
        }

        internal int DataCodewords
        {
            get { return dataCodewords; }
        }

        internal int ErrorCodewords
        {
            get { return errorCodewords; }
        }

        internal int DataBlocks
        {
            get { return dataBlocks; }
        }

        internal int ErrorBlocks
        {
            get { return errorBlocks; }
        }
    }
}
