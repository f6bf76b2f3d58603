using System.Text;

namespace Mivoza.Pdf.NetStandard
{
    /// <summary>
    /// Grid of signed cells indexed [y][x], so the outer array holds rows.
    /// </summary>
    internal sealed class ByteMatrix
	{
		private sbyte[][] cells;
		private int width;
		private int height;
		internal ByteMatrix(int width, int height)
		{
			this.cells = new sbyte[height][];
			for (int i = 0; i < height; i++)
			{
				this.cells[i] = new sbyte[width];
			}
			this.width = width;
			this.height = height;
		}
		internal int GetHeight()
		{
			return height;
		}
		internal int GetWidth()
		{
			return width;
		}
		internal sbyte Get(int x, int y)
		{
			return this.cells[y][x];
		}
		internal sbyte[][] GetArray()
		{
			// The live array; writes to it change the grid.
			return cells;
		}
		internal void Set(int x, int y, sbyte value)
		{
			this.cells[y][x] = value;
		}
		internal void Set(int x, int y, int value)
		{
			// The value is narrowed to sbyte, so only -128 to 127 survive.
			this.cells[y][x] = (sbyte)value;
		}
		internal void Clear(sbyte value)
		{
			for (int i = 0; i < height; i++)
			{
				for (int j = 0; j < width; j++)
				{
					this.cells[i][j] = value;
				}
			}
		}

		public string ToGridString()
		{
			StringBuilder stringBuilder = new StringBuilder(2 * width * height + 2);
			for (var i = 0; i < height; i++)
			{
				for (var j = 0; j < width; j++)
				{
					switch (cells[i][j])
					{
						case 0:
							stringBuilder.Append(" 0");
							continue;
						case 1:
							stringBuilder.Append(" 1");
							continue;
					}
					// Any cell other than 0 or 1 prints as two spaces.
					stringBuilder.Append("  ");
				}
				stringBuilder.Append('\n');
			}
			return stringBuilder.ToString();
		}
	}
}
