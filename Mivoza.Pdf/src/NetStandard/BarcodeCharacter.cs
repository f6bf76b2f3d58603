namespace Mivoza.Pdf.NetStandard
{
	/// <summary>
	/// Pattern for one symbol: the character, the value used for check digits, and element widths
	/// alternating bar and space, starting with a bar.
	/// </summary>
	internal class BarcodeCharacter
	{
		protected char lastVariable;
		protected int valuesPosition;
		protected byte[] variableCache;

		internal BarcodeCharacter() { }
		internal BarcodeCharacter(char symbol, int value, byte[] bars)
		{
			this.lastVariable = symbol;
			this.valuesPosition = value;
			this.variableCache = bars;
		}

		internal char SearchPartition { get { return lastVariable; } set { lastVariable = value; } }
		internal int UpdateAspect { get { return valuesPosition; } set { valuesPosition = value; } }
		internal byte[] CopyStream { get { return variableCache; } set { variableCache = value; } }

		/// <summary>
		/// With ratio 1 the stored widths are summed; otherwise any element above 1 counts as the
		/// ratio. Example: {1,2,1} at ratio 3 gives 5. A null pattern gives 0.
		/// </summary>
		internal virtual double SearchPlugin(double wideToNarrowRatio)
		{
			double width = 0;
			double narrowWidth = 1;

			if (variableCache != null)
			{
				if (wideToNarrowRatio == 1)
				{
					for (int i = 0; i < variableCache.Length; i++)
						width += variableCache[i];
				}
				else
				{
					for (int i = 0; i < variableCache.Length; i++)
					{
						if (variableCache[i] > 1)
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
