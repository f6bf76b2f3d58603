using System;

namespace Mivoza.Pdf.Graphics
{
	/// <summary>
	/// Represents CalGray color.
	/// </summary>
	public class PdfCalGrayColor : PdfColor
	{
		#region Construstors

		/// <summary>
		/// Initializes a new instance of the <see cref="PdfCalGrayColor"/> class.
		/// </summary>
		/// <param name="colorSpace">The ColorSpace object.</param>
		public PdfCalGrayColor(PdfCalGrayColorSpace colorSpace)
			:
			base(colorSpace)
		{

		}

		#endregion
		#region Properties

		/// <summary>
		/// Kept within 0 to 1 by the Gray setter.
		/// </summary>
		private double _gray;

		/// <summary>
		/// Gets or sets 0 min and 1 max gray value.
		/// </summary>
		/// <exception cref="ArgumentOutOfRangeException">Thrown when Gray is less than 0 or greater than 1.</exception>
		public double Gray
		{
			get { return _gray; }

			set
			{
				if (value < 0 || value > 1)
				{
					throw new ArgumentOutOfRangeException("Gray", "Gray cannot be less than 0 or greater than 1");
				}
				_gray = value;
			}
		}

		#endregion
		#region Methods

		public override bool Equals(object obj)
		{
			PdfCalGrayColor pdfCalGrayColor = obj as PdfCalGrayColor;

			if (pdfCalGrayColor == null)
			{
				return false;
			}

			// Colours compare equal only when they share an equal colour space as well as the same
			// gray value.
			if (!ColorSpace.Equals(pdfCalGrayColor.ColorSpace))
			{
				return false;
			}

			return pdfCalGrayColor.Gray == Gray;
		}

		public override int GetHashCode()
		{
			// Hashes only the gray value, which stays consistent with Equals because equal colours
			// have equal gray.
			return _gray.GetHashCode();
		}

		/// <summary>
		/// Creates a new instance of the same type and with same values as this PdfColor instance.
		/// </summary>
		/// <returns>A new PdfColor instance of the same type and with same values as this PdfColor.</returns>
		public override PdfColor Copy()
		{
			// The copy refers to the same colour space object; only the gray value is duplicated.
			return new PdfCalGrayColor(this.ColorSpace as PdfCalGrayColorSpace)
			{
				Gray = this.Gray
			};
		}

		internal override int AllocateAspect(double[] values, int valuesPosition)
		{
			values[valuesPosition] = this._gray;
			// Writes one component and returns the count written, so callers can advance their
			// position.
			return 1;
		}

		#endregion
	}
}
