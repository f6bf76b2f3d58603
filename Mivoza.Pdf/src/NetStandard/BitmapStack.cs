namespace Mivoza.Pdf.NetStandard
{
    /// <summary>
    /// Size figures for one symbol. Every data region loses two lines to its border pattern, and
    /// the region counts must be non-zero or the derived sizes divide by zero.
    /// </summary>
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

        internal int DetachBitmap
        {
            get { return rows; }
        }

        internal int OpenTreeNode
        {
            get { return columns; }
        }

        /// <summary>
        /// Rows per region without the border lines. For example, rows 32 and verticalRegions 2
        /// give (32 - 4) / 2 = 14, so SplitStore is 28.
        /// </summary>
        internal int OpenEmulator
        {
            get { return (rows - 2 * verticalRegions) / verticalRegions; }
        }

        /// <summary>
        /// Integer division, so leftover columns are dropped rather than rounded.
        /// </summary>
        internal int ListWindow
        {
            get { return (columns - 2 * horizontalRegions) / horizontalRegions; }
        }

        internal int DeleteSelection
        {
            get { return horizontalRegions; }
        }

        internal int FormatMenuItem
        {
            get { return verticalRegions; }
        }

        internal int SplitStore
        {
            get { return OpenEmulator * verticalRegions; }
        }

        internal int RebuildContext
        {
            get { return ListWindow * horizontalRegions; }
        }

        internal int RemoveActivator
        {
            get { return dataCodewords; }
        }

        internal int SearchServer
        {
            get { return errorCodewords; }
        }

        internal int ExitDisk
        {
            get { return dataBlocks; }
        }

        internal int ClearImage
        {
            get { return errorBlocks; }
        }
    }
}
