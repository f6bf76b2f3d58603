using System;

namespace Mivoza.Pdf.Graphics
{
	/// <summary>
	/// Represents CalRGB color.
	/// </summary>
	public class PdfCalRgbColor : PdfColor
	{
		#region Construstors

		/// <summary>
		/// Initializes a new instance of the <see cref="PdfCalRgbColor"/> class.
		/// </summary>
		/// <param name="colorSpace">The ColorSpace object.</param>
		public PdfCalRgbColor(PdfCalRgbColorSpace colorSpace)
			:
			base(colorSpace)
		{

		}

		#endregion
		#region Properties

		private double _red;
		private double _green;
		private double _blue;

		/// <summary>
		/// Gets or sets 0 min and 1 max Red color value.
		/// </summary>
		/// <exception cref="ArgumentOutOfRangeException">Thrown when Red is less than 0 or greater than 1.</exception>
		public double Red
		{
			get { return _red; }

			set
			{
				// Each component is kept within 0 to 1; the Red, Green and Blue setters reject
				// other values.
				if (value < 0 || value > 1)
				{
					throw new ArgumentOutOfRangeException("Red", "Red cannot be less than 0 or greater than 1");
				}
				_red = value;
			}
		}

		/// <summary>
		/// Gets or sets 0 min and 1 max Green color value.
		/// </summary>
		/// <exception cref="ArgumentOutOfRangeException">Thrown when Green is less than 0 or greater than 1.</exception>
		public double Green
		{
			get { return _green; }

			set
			{
				if (value < 0 || value > 1)
				{
					throw new ArgumentOutOfRangeException("Green", "Green cannot be less than 0 or greater than 1");
				}
				_green = value;
			}
		}

		/// <summary>
		/// Gets or sets 0 min and 1 max Blue color value.
		/// </summary>
		/// <exception cref="ArgumentOutOfRangeException">Thrown when Blue is less than 0 or greater than 1.</exception>
		public double Blue
		{
			get { return _blue; }

			set
			{
				if (value < 0 || value > 1)
				{
					throw new ArgumentOutOfRangeException("Blue", "Blue cannot be less than 0 or greater than 1");
				}
				_blue = value;
			}
		}

		#endregion
		#region Methods

		public override bool Equals(object obj)
		{
			PdfCalRgbColor pdfCalRgbColor = obj as PdfCalRgbColor;

			if (pdfCalRgbColor == null)
			{
				return false;
			}

			// Colours are equal only when they also share an equal colour space.
			if (!ColorSpace.Equals(pdfCalRgbColor.ColorSpace))
			{
				return false;
			}

			return (pdfCalRgbColor.Red == Red && pdfCalRgbColor.Green == Green && pdfCalRgbColor.Blue == Blue);
		}

		public override int GetHashCode()
		{
			// Weighted sum gives one number to hash; different colours may collide, which only
			// affects hashing speed, not Equals.
			int hashCode = (_red * 100 + _green * 10 + _blue).GetHashCode();

			return hashCode;
		}

		/// <summary>
		/// Creates a new instance of the same type and with same values as this PdfColor instance.
		/// </summary>
		/// <returns>A new PdfColor instance of the same type and with same values as this PdfColor.</returns>
		public override PdfColor Copy()
		{
			// The copy shares the same colour space object; only the three components are
			// duplicated.
			PdfCalRgbColor retVal = new PdfCalRgbColor(this.ColorSpace as PdfCalRgbColorSpace)
			{
				Red = this.Red,
				Green = this.Green,
				Blue = this.Blue
			};
			return retVal;
		}

		internal override int AllocateAspect(double[] values, int valuesPosition)
		{
			values[valuesPosition] = this._red;
			values[valuesPosition + 1] = this._green;
			values[valuesPosition + 2] = this._blue;
			// Writes red, green and blue in that order and returns 3 so callers advance by three.
			return 3;
		}

		#endregion
	}
}
