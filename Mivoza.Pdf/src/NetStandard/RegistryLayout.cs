/*
 * Computes where each codeword bit of an ECC 200 Data Matrix data area goes, returning a row-major
 * array of numRows * numColumns cells. OpenTreeNode sets the shared size fields and array that
 * every Place method reads, then walks the grid in alternating diagonal sweeps, dropping
 * eight-module Utah shapes and, at fixed start positions, one of four corner shapes. Each filled
 * cell holds 10 * codeword + bit, with codewords counted from 1 and bits from 1 to 8, so 0 marks a
 * cell not yet filled.
 */
namespace Mivoza.Pdf.NetStandard
{
    internal class RegistryLayout
    {
        private int numRows;

        private int numColumns;

        /// <summary>
        /// Row-major cell map filled by the Place methods; each OpenTreeNode call allocates a new
        /// one, so an array returned earlier is not overwritten.
        /// </summary>
        private int[] placement;

        internal RegistryLayout()
        {
        }

        /// <summary>
        /// Coordinates that fall off the top or left wrap to the opposite edge with a shift: with
        /// numRows 10, row -1 becomes 9 and the column moves by 4 - 14 % 8 = -2, after which a
        /// now-negative column wraps through the second test. Codeword 3, bit 5 is stored as 35.
        /// </summary>
        private void PlaceModule(int row, int column, int codeword, int bit)
        {
            if (row < 0)
            {
                row += this.numRows;
                column = column + 4 - (this.numRows + 4) % 8;
            }
            if (column < 0)
            {
                column += this.numColumns;
                row = row + 4 - (this.numColumns + 4) % 8;
            }
            this.placement[row * this.numColumns + column] = 10 * codeword + bit;
        }

        /// <summary>
        /// Places the eight bits of one codeword in the Utah shape whose lower-right module, bit 8,
        /// is at (row, column), reaching two rows up and two columns left.
        /// </summary>
        private void PlaceUtah(int row, int column, int codeword)
        {
            PlaceModule(row - 2, column - 2, codeword, 1);
            PlaceModule(row - 2, column - 1, codeword, 2);
            PlaceModule(row - 1, column - 2, codeword, 3);
            PlaceModule(row - 1, column - 1, codeword, 4);
            PlaceModule(row - 1, column, codeword, 5);
            PlaceModule(row, column - 2, codeword, 6);
            PlaceModule(row, column - 1, codeword, 7);
            PlaceModule(row, column, codeword, 8);
        }

        /// <summary>
        /// Each corner method places a whole codeword split between the bottom-left and top-right
        /// edges, for the sizes the walk below tests.
        /// </summary>
        private void PlaceCorner1(int codeword)
        {
            PlaceModule(this.numRows - 1, 0, codeword, 1);
            PlaceModule(this.numRows - 1, 1, codeword, 2);
            PlaceModule(this.numRows - 1, 2, codeword, 3);
            PlaceModule(0, numColumns - 2, codeword, 4);
            PlaceModule(0, numColumns - 1, codeword, 5);
            PlaceModule(1, numColumns - 1, codeword, 6);
            PlaceModule(2, numColumns - 1, codeword, 7);
            PlaceModule(3, numColumns - 1, codeword, 8);
        }

        private void PlaceCorner2(int codeword)
        {
            PlaceModule(this.numRows - 3, 0, codeword, 1);
            PlaceModule(this.numRows - 2, 0, codeword, 2);
            PlaceModule(this.numRows - 1, 0, codeword, 3);
            PlaceModule(0, numColumns - 4, codeword, 4);
            PlaceModule(0, numColumns - 3, codeword, 5);
            PlaceModule(0, numColumns - 2, codeword, 6);
            PlaceModule(0, numColumns - 1, codeword, 7);
            PlaceModule(1, numColumns - 1, codeword, 8);
        }

        private void PlaceCorner3(int codeword)
        {
            PlaceModule(this.numRows - 3, 0, codeword, 1);
            PlaceModule(this.numRows - 2, 0, codeword, 2);
            PlaceModule(this.numRows - 1, 0, codeword, 3);
            PlaceModule(0, numColumns - 2, codeword, 4);
            PlaceModule(0, numColumns - 1, codeword, 5);
            PlaceModule(1, numColumns - 1, codeword, 6);
            PlaceModule(2, numColumns - 1, codeword, 7);
            PlaceModule(3, numColumns - 1, codeword, 8);
        }

        private void PlaceCorner4(int codeword)
        {
            PlaceModule(this.numRows - 1, 0, codeword, 1);
            PlaceModule(this.numRows - 1, numColumns - 1, codeword, 2);
            PlaceModule(0, numColumns - 3, codeword, 3);
            PlaceModule(0, numColumns - 2, codeword, 4);
            PlaceModule(0, numColumns - 1, codeword, 5);
            PlaceModule(1, numColumns - 3, codeword, 6);
            PlaceModule(1, numColumns - 2, codeword, 7);
            PlaceModule(1, numColumns - 1, codeword, 8);
        }

        internal int[] OpenTreeNode(int numRows, int numColumns)
        {
            this.numRows = numRows;
            this.numColumns = numColumns;
            this.placement = new int[numRows * numColumns];

            for (int i = 0; i < numRows; i++)
            {
                for (int j = 0; j < numColumns; j++)
                {
                    this.placement[i * numColumns + j] = 0;
                }
            }

            int codeword = 1;
            int row = 4;
            int column = 0;
            do
            {
                if (row == numRows && column == 0)
                {
                    PlaceCorner1(codeword++);
                }
                // Corner2 and Corner3 never both fire, because numColumns % 8 == 4 implies
                // numColumns % 4 == 0.
                if (row == numRows - 2 && column == 0 && numColumns % 4 != 0)
                {
                    PlaceCorner2(codeword++);
                }
                if (row == numRows - 2 && column == 0 && numColumns % 8 == 4)
                {
                    PlaceCorner3(codeword++);
                }
                if (row == numRows + 4 && column == 2 && numColumns % 8 == 0)
                {
                    PlaceCorner4(codeword++);
                }
                // Sweeps up and right by two rows and two columns, placing only at in-grid cells
                // still 0, so cells already taken by corner shapes are skipped.
                do
                {
                    if (row < numRows && column >= 0 && this.placement[row * numColumns + column] == 0)
                    {
                        PlaceUtah(row, column, codeword++);
                    }
                    row -= 2;
                    column += 2;
                }
                while (row >= 0 && column < numColumns);
                // Steps to the next diagonal's start, then sweeps down and left the same way.
                row++;
                column += 3;
                do
                {
                    if (row >= 0 && column < numColumns && this.placement[row * numColumns + column] == 0)
                    {
                        PlaceUtah(row, column, codeword++);
                    }
                    row += 2;
                    column -= 2;
                }
                while (row < numRows && column >= 0);
                row += 3;
                column++;
            }
            while (row < numRows || column < numColumns);

            // If the bottom-right cell is still empty, it and the cell at (numRows - 2, numColumns
            // - 2) get 1, a value no codeword produces since codewords start at 1.
            if (this.placement[numRows * numColumns - 1] == 0)
            {
                this.placement[numRows * numColumns - 1] = 1;
                this.placement[numRows * numColumns - numColumns - 2] = 1;
            }

            return this.placement;
        }
    }
}
