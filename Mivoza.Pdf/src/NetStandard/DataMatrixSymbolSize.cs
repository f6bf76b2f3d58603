namespace Mivoza.Pdf.NetStandard
{

	/// <summary>
	/// Holds one symbol size: total rows and columns, region step per axis, and four further values
	/// passed through unchanged.
	/// </summary>
	class DataMatrixSymbolSize
	{
		int rows;
		int columns;
		int columnStep;
		int rowStep;
		int firstValue;
		int secondValue;
		int thirdValue;
		int fourthValue;

		internal DataMatrixSymbolSize(int rows, int columns, int columnStep, int rowStep, int firstValue, int secondValue, int thirdValue, int fourthValue)
		{
			this.rows = rows;
			this.columns = columns;
			this.columnStep = columnStep;
			this.rowStep = rowStep;
			this.firstValue = firstValue;
			this.secondValue = secondValue;
			this.thirdValue = thirdValue;
			this.fourthValue = fourthValue;
		}

		internal int Rows => rows;

		internal int Columns => columns;

		/// <summary>
		/// Number of steps left after two steps are removed, e.g. rows 24, rowStep 6 gives (24 -
		/// 12) / 6 = 2.
		/// </summary>
		internal int SplitQueue => (rows - 2 * rowStep) / rowStep;

		internal int PublishServer => (columns - 2 * columnStep) / columnStep;

		internal int ColumnStep => columnStep;

		internal int RowStep => rowStep;

		/// <summary>
		/// Rows covered by those steps; integer division can make this smaller than rows - 2 *
		/// rowStep.
		/// </summary>
		internal int SortConnection => SplitQueue * rowStep;

		internal int DisconnectServer => PublishServer * columnStep;

		internal int SearchOutline => firstValue;

		internal int AllocateAspect => secondValue;

		internal int ShowServer => thirdValue;

		internal int CopyCondition => fourthValue;

	}

}
