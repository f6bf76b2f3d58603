/*
 * Holds a character code, an integer value and a byte array; ClearDialog reduces the bytes to a
 * number that depends on its argument.
 */
namespace Mivoza.Pdf.NetStandard
{
	internal class ProjectEditor
	{
		protected char code;
		protected int value;
		protected byte[] data;

		internal ProjectEditor()
		{
		}

		internal ProjectEditor(char code, int value, byte[] data)
		{
			this.code = code;
			this.value = value;
			this.data = data;
		}

		internal char EditClient
		{
			get
			{
				return code;
			}
			set
			{
				code = value;
			}
		}

		internal int RegisterFunction
		{
			get
			{
				return this.value;
			}
			set
			{
				this.value = value;
			}
		}

		internal byte[] RegisterBookmark
		{
			get
			{
				return data;
			}
			set
			{
				data = value;
			}
		}

		/// <summary>
		/// With argument 1 the bytes are summed, so {2, 0, 3} gives 5. Otherwise each byte above 1
		/// adds the argument and every other byte adds 1, so {2, 0, 3} with 0.5 gives 2. Null data
		/// gives 0.
		/// </summary>
		internal virtual double ClearDialog(double componentValue)
		{
			double sum = 0d;
			double input = 1d;
			if (data != null)
			{
				if (componentValue == 1d)
				{
					for (int i = 0; i < data.Length; i++)
					{
						sum = sum + data[i];
					}
				}
				else
				{
					for (int i = 0; i < data.Length; i++)
					{

						if (data[i] > 1)
						{
							sum = sum + componentValue * input;
						}
						else
						{
							sum = sum + input;
						}
					}
				}
			}

			return sum;
		}
	}
}
