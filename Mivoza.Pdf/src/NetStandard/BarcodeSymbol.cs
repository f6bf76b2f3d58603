/*
 * Holds one barcode character with its value and a byte width pattern, and measures that pattern
 * in narrow units; the uniform subclass ignores the pattern's values and counts only its elements.
 */
namespace Mivoza.Pdf.NetStandard
{
	internal class BarcodeSymbol
	{
		protected char character;

		protected int value;

		protected byte[] pattern;

		internal BarcodeSymbol()
		{
		}

		internal BarcodeSymbol(char character, int value, byte[] pattern)
		{
			this.character = character;
			this.value = value;
			this.pattern = pattern;
		}

		internal char Character
		{
			get
			{
				return this.character;
			}
			set
			{
				this.character = value;
			}
		}

		internal int Value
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

		internal byte[] Pattern
		{
			get
			{
				return this.pattern;
			}
			set
			{
				this.pattern = value;
			}
		}

		/// <summary>
		/// With a ratio of exactly 1 the raw pattern values are summed, so {1,2,1} gives 4;
		/// otherwise any element above 1 counts as the ratio and the rest as 1, so {1,2,1} at ratio
		/// 3 gives 5. A null pattern gives 0.
		/// </summary>
		internal virtual double GetWidth(double wideToNarrowRatio)
		{
			double width = 0.0;
			if (this.pattern != null)
			{
				if (wideToNarrowRatio == 1.0)
				{
					for (int i = 0; i < this.pattern.Length; i++)
					{
						width += this.pattern[i];
					}
				}
				else
				{
					for (int i = 0; i < this.pattern.Length; i++)
					{
						if (this.pattern[i] > 1)
						{
							width += wideToNarrowRatio;
						}
						else
						{
							width += 1.0;
						}
					}
				}
			}
			return width;
		}
	}

	internal class UniformBarcodeSymbol : BarcodeSymbol
	{
		internal UniformBarcodeSymbol()
		{
		}

		internal UniformBarcodeSymbol(char character, int value, byte[] pattern)
			: base(character, value, pattern)
		{
		}

		internal override double GetWidth(double wideToNarrowRatio)
		{
			double width = 0.0;
			if (this.pattern != null)
			{
				// The result is 2 * Length - 1, so 4 elements give 7, whatever the ratio or the
				// element values.
				width = 2 * this.pattern.Length - 1;
			}
			return width;
		}
	}
}
