using Mivoza.Pdf.Graphics;

namespace Mivoza.Pdf.NetStandard
{

	/// <summary>
	/// Fills a row-major grid with codeword/bit labels for each module, walking diagonals and
	/// handling the four special corner shapes.
	/// </summary>
	class DataMatrixPlacement
	{
		int rowCount;
		int columnCount;
		int[] placement;

		internal DataMatrixPlacement()
		{
		}

		/// <summary>
		/// Negative coordinates wrap to the opposite edge with a shift so a codeword split across
		/// the border stays contiguous. Each cell stores 10 * codeword + bit, so codeword 3 bit 5
		/// is 35.
		/// </summary>
		void PlaceModule(int row, int column, int codeword, int bit)
		{
			if (row < 0)
			{
				row += this.rowCount;
				column = column + 4 - (this.rowCount + 4) % 8;
			}

			if (column < 0)
			{
				column += this.columnCount;
				row = row + 4 - (this.columnCount + 4) % 8;
			}

			this.placement[row * this.columnCount + column] = 10 * codeword + bit;
		}

		/// <summary>
		/// The eight bits form a fixed shape whose bottom-right module is (row, column); bit 8
		/// lands there.
		/// </summary>
		void PlaceCodeword(int row, int column, int codeword)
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

		void PlaceFirstCorner(int codeword)
		{
			PlaceModule(this.rowCount - 1, 0, codeword, 1);
			PlaceModule(this.rowCount - 1, 1, codeword, 2);
			PlaceModule(this.rowCount - 1, 2, codeword, 3);
			PlaceModule(0, columnCount - 2, codeword, 4);
			PlaceModule(0, columnCount - 1, codeword, 5);
			PlaceModule(1, columnCount - 1, codeword, 6);
			PlaceModule(2, columnCount - 1, codeword, 7);
			PlaceModule(3, columnCount - 1, codeword, 8);
		}

		void PlaceSecondCorner(int codeword)
		{
			PlaceModule(this.rowCount - 3, 0, codeword, 1);
			PlaceModule(this.rowCount - 2, 0, codeword, 2);
			PlaceModule(this.rowCount - 1, 0, codeword, 3);
			PlaceModule(0, columnCount - 4, codeword, 4);
			PlaceModule(0, columnCount - 3, codeword, 5);
			PlaceModule(0, columnCount - 2, codeword, 6);
			PlaceModule(0, columnCount - 1, codeword, 7);
			PlaceModule(1, columnCount - 1, codeword, 8);
		}

		void PlaceThirdCorner(int codeword)
		{
			PlaceModule(this.rowCount - 3, 0, codeword, 1);
			PlaceModule(this.rowCount - 2, 0, codeword, 2);
			PlaceModule(this.rowCount - 1, 0, codeword, 3);
			PlaceModule(0, columnCount - 2, codeword, 4);
			PlaceModule(0, columnCount - 1, codeword, 5);
			PlaceModule(1, columnCount - 1, codeword, 6);
			PlaceModule(2, columnCount - 1, codeword, 7);
			PlaceModule(3, columnCount - 1, codeword, 8);
		}

		void PlaceFourthCorner(int codeword)
		{
			PlaceModule(this.rowCount - 1, 0, codeword, 1);
			PlaceModule(this.rowCount - 1, columnCount - 1, codeword, 2);
			PlaceModule(0, columnCount - 3, codeword, 3);
			PlaceModule(0, columnCount - 2, codeword, 4);
			PlaceModule(0, columnCount - 1, codeword, 5);
			PlaceModule(1, columnCount - 3, codeword, 6);
			PlaceModule(1, columnCount - 2, codeword, 7);
			PlaceModule(1, columnCount - 1, codeword, 8);
		}

		/// <summary>
		/// Returns rowCount * columnCount cells; 0 means unassigned, which the scan tests before
		/// placing.
		/// </summary>
		internal int[] Place(int rowCount, int columnCount)
		{
			this.rowCount = rowCount;
			this.columnCount = columnCount;
			placement = new int[rowCount * columnCount];

			int row = 0;
			int column;

			for (; row < rowCount; row++)
			{
				column = 0;
				for (; column < columnCount; column++)
				{
					placement[row * columnCount + column] = 0;
				}
			}

			int codeword = 1;
			row = 4;
			column = 0;

			do
			{
				// Each corner case is keyed to one scan position and to the column count modulo 4
				// or 8, so only the matching shape fires for a given grid.
				if (row == rowCount && column == 0)
				{
					PlaceFirstCorner(codeword++);
				}

				if (row == rowCount - 2 && column == 0 && columnCount % 4 != 0)
				{
					PlaceSecondCorner(codeword++);
				}

				if (row == rowCount - 2 && column == 0 && columnCount % 8 == 4)
				{
					PlaceThirdCorner(codeword++);
				}

				if (row == rowCount + 4 && column == 2 && columnCount % 8 == 0)
				{
					PlaceFourthCorner(codeword++);
				}
				// Upward-right sweep: a codeword is placed only where its anchor cell is inside
				// the grid and still empty.
				do
				{
					if (row < rowCount && column >= 0 && placement[row * columnCount + column] == 0)
					{
						PlaceCodeword(row, column, codeword++);
					}
					row -= 2;
					column += 2;
				} while (row >= 0 && column < columnCount);

				// Shifts to the start of the next diagonal, then sweeps down-left.
				row++;
				column += 3;
				do
				{
					if (row >= 0 && column < columnCount && placement[row * columnCount + column] == 0)
					{
						PlaceCodeword(row, column, codeword++);
					}

					row += 2;
					column -= 2;
				} while (row < rowCount && column >= 0);

				row += 3;
				column++;
			} while (row < rowCount || column < columnCount);

			// If the final cell was never reached, the last cell and the one two columns left of
			// it in the row above get a fixed value of 1.
			if (placement[rowCount * columnCount - 1] == 0)
			{
				placement[(rowCount * columnCount) - 1] = 1;
				placement[(rowCount * columnCount) - columnCount - 2] = 1;
			}

			return placement;
		}
	}
}
