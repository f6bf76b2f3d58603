namespace Mivoza.Pdf.NetStandard
{
    /// <summary>
    /// Penalty scores for a candidate mask under the QR mask evaluation rules. Each method reads
    /// the module rows from GetArray, with SearchPartition as the row count and GetWidth as
    /// the column count.
    /// </summary>
    internal sealed class QrMaskPenalty
    {
        private QrMaskPenalty()
        {
        }

        /// <summary>
        /// Run rule, scored along rows and along columns and then summed.
        /// </summary>
        internal static int RebuildControl(ByteMatrix symbol)
        {
            return ComputeRunPenalty(symbol, true) + ComputeRunPenalty(symbol, false);
        }

        /// <summary>
        /// Each 2x2 block of one value adds 3. Blocks overlap, so a solid 3x3 area counts as four
        /// blocks and scores 12.
        /// </summary>
        internal static int UpdateRegistry(ByteMatrix symbol)
        {
            int penalty = 0;
            sbyte[][] modules = symbol.GetArray();
            int width = symbol.GetWidth();
            // Both loops stop one short of the edge because each block also reads row + 1 and col
            // + 1.
            for (int height = symbol.GetHeight(), row = 0; row < height - 1; row++)
            {
                for (int col = 0; col < width - 1; col++)
                {
                    int value = modules[row][col];
                    if (value == modules[row][col + 1] && value == modules[row + 1][col] && value == modules[row + 1][col + 1])
                    {
                        penalty += 3;
                    }
                }
            }
            return penalty;
        }

        /// <summary>
        /// Adds 40 for each 1,0,1,1,1,0,1 sequence (the 1:1:3:1:1 finder shape) that has four 0
        /// modules directly after or before it, in rows and in columns.
        /// </summary>
        internal static int BuildBuilder(ByteMatrix symbol)
        {
            int penalty = 0;
            sbyte[][] modules = symbol.GetArray();
            int width = symbol.GetWidth();
            for (int height = symbol.GetHeight(), row = 0; row < height; row++)
            {
                for (int col = 0; col < width; col++)
                {
                    // The bounds checks come before each index and the || short-circuits, so a
                    // shape near an edge still counts when its light side fits inside the symbol.
                    // A shape with light modules on both sides scores only once.
                    if (col + 6 < width && modules[row][col] == 1 && modules[row][col + 1] == 0 && modules[row][col + 2] == 1 && modules[row][col + 3] == 1 && modules[row][col + 4] == 1 && modules[row][col + 5] == 0 && modules[row][col + 6] == 1 && ((col + 10 < width && modules[row][col + 7] == 0 && modules[row][col + 8] == 0 && modules[row][col + 9] == 0 && modules[row][col + 10] == 0) || (col - 4 >= 0 && modules[row][col - 1] == 0 && modules[row][col - 2] == 0 && modules[row][col - 3] == 0 && modules[row][col - 4] == 0)))
                    {
                        penalty += 40;
                    }
                    if (row + 6 < height && modules[row][col] == 1 && modules[row + 1][col] == 0 && modules[row + 2][col] == 1 && modules[row + 3][col] == 1 && modules[row + 4][col] == 1 && modules[row + 5][col] == 0 && modules[row + 6][col] == 1 && ((row + 10 < height && modules[row + 7][col] == 0 && modules[row + 8][col] == 0 && modules[row + 9][col] == 0 && modules[row + 10][col] == 0) || (row - 4 >= 0 && modules[row - 1][col] == 0 && modules[row - 2][col] == 0 && modules[row - 3][col] == 0 && modules[row - 4][col] == 0)))
                    {
                        penalty += 40;
                    }
                }
            }
            return penalty;
        }

        /// <summary>
        /// Scores the distance of the share of 1 modules from one half, adding 10 for every full 5
        /// percent. For example, 60 of 100 gives 10 percent, which is 2 steps and scores 20.
        /// </summary>
        internal static int SearchPlugin(ByteMatrix symbol)
        {
            int darkCount = 0;
            sbyte[][] modules = symbol.GetArray();
            int width = symbol.GetWidth();
            int height, row, col;
            for (height = symbol.GetHeight(), row = 0; row < height; row++)
            {
                for (col = 0; col < width; col++)
                {
                    if (modules[row][col] == 1)
                    {
                        darkCount++;
                    }
                }
            }
            int total = symbol.GetHeight() * symbol.GetWidth();
            // The int cast truncates toward zero before Abs, so 57.9% and 42.1% both become 7 and
            // score 10.
            return (System.Math.Abs((int)(darkCount / (double)total * 100 - 50)) / 5) * 10;
        }

        /// <summary>
        /// True when the mask inverts the module here; note that column comes before row. A pattern
        /// rejected by QrMaskPattern.SelectConfig, or one that reaches default, inverts nothing.
        /// </summary>
        internal static bool SearchPartition(int maskPattern, int column, int row)
        {
            if (!QrMaskPattern.SelectConfig(maskPattern))
            {
                return false;
            }
            int condition, product;
            switch (maskPattern)
            {
                case 0:
                    condition = (row + column) & 1;
                    break;
                case 1:
                    condition = row & 1;
                    break;
                case 2:
                    condition = column % 3;
                    break;
                case 3:
                    condition = (row + column) % 3;
                    break;
                case 4:
                    // row >> 1 equals row / 2 for the nonnegative indices used here.
                    condition = ((column / 3) + (row >> 1)) & 1;
                    break;
                case 5:
                    product = row * column;
                    // This is zero only when both terms are zero, that is, when the product is
                    // divisible by 6.
                    condition = (product & 1) + (product % 3);
                    break;
                case 6:
                    product = row * column;
                    condition = ((product & 1) + (product % 3)) & 1;
                    break;
                case 7:
                    product = row * column;
                    condition = (((product % 3) + ((row + column) & 1)) & 1);
                    break;
                default:
                    condition = 1;
                    break;
            }
            return condition == 0;
        }

        /// <summary>
        /// Five equal modules in a line add 3 and each further one adds 1, so a run of 7 scores 5.
        /// </summary>
        private static int ComputeRunPenalty(ByteMatrix symbol, bool horizontal)
        {
            int penalty = 0;
            int runLength = 0;
            // -1 never equals a 0 or 1 module, so the first module always starts a run.
            int previous = -1;
            int outerCount = horizontal ? symbol.GetHeight() : symbol.GetWidth();
            int innerCount = horizontal ? symbol.GetWidth() : symbol.GetHeight();
            sbyte[][] modules = symbol.GetArray();
            for (int outer = 0; outer < outerCount; outer++)
            {
                for (int inner = 0; inner < innerCount; inner++)
                {
                    int value = horizontal ? modules[outer][inner] : modules[inner][outer];
                    if (value == previous)
                    {
                        runLength++;
                        if (runLength == 5)
                        {
                            penalty += 3;
                        }
                        else if (runLength > 5)
                        {
                            penalty++;
                        }
                    }
                    else
                    {
                        runLength = 1;
                        previous = value;
                    }
                }
                // Reset to 0 rather than 1 so the next line's first module counts as 1 whether or
                // not it matches this one. Runs therefore never span two lines.
                runLength = 0;
            }
            return penalty;
        }
    }
}
