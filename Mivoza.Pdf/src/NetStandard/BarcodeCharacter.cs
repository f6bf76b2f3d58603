namespace Mivoza.Pdf.NetStandard
{
	/// <summary>
	/// Pattern for one symbol: the character, the value used for check digits, and element widths
	/// alternating bar and space, starting with a bar.
	/// </summary>
	internal class BarcodeCharacter
	{
		protected char character;
		protected int value;
		protected byte[] pattern;

		internal BarcodeCharacter() { }
		internal BarcodeCharacter(char symbol, int value, byte[] bars)
		{
			this.character = symbol;
			this.value = value;
			this.pattern = bars;
		}

		internal char Character { get { return character; } set { character = value; } }
		internal int Value { get { return value; } set { this.value = value; } }
		internal byte[] Pattern { get { return pattern; } set { pattern = value; } }

		/// <summary>
		/// With ratio 1 the stored widths are summed; otherwise any element above 1 counts as the
		/// ratio. Example: {1,2,1} at ratio 3 gives 5. A null pattern gives 0.
		/// </summary>
		internal virtual double GetWidth(double wideToNarrowRatio)
		{
			double width = 0;
			double narrowWidth = 1;

			if (pattern != null)
			{
				if (wideToNarrowRatio == 1)
				{
					for (int i = 0; i < pattern.Length; i++)
						width += pattern[i];
				}
				else
				{
					for (int i = 0; i < pattern.Length; i++)
					{
						if (pattern[i] > 1)
							width += wideToNarrowRatio * narrowWidth;
						else
							width += narrowWidth;
					}
				}
			}

			return width;
		}
	}
}
