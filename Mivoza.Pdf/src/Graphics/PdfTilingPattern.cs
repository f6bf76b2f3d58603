using System;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Core.Filters;
using Mivoza.Pdf.Core.Resources;

namespace Mivoza.Pdf.Graphics
{
	/// <summary>
	/// Represents a tiling pattern.
	/// </summary>
	public abstract class PdfTilingPattern : PdfPattern
	{
		/// <summary>
		/// The pattern container.
		/// </summary>
		protected PdfFormXObject patternContainer;

		/// <summary>
		/// Initializes a new instance of the <see cref="PdfTilingPattern"/> class.
		/// </summary>
		/// <param name="width">The width of the pattern cell.</param>
		/// <param name="height">The height of the pattern cell.</param>
		public PdfTilingPattern(double width, double height)
		{
			// The cell is a form XObject retyped as a Pattern: Subtype is cleared, and PatternType
			// 1 with TilingType 1 is set.
			this.patternContainer = new PdfFormXObject(width, height);

			this.patternContainer.ContentStreamContainer[PdfNames.Type] = PdfNames.Pattern;
			this.patternContainer.ContentStreamContainer[PdfNames.Subtype] = null;
			
			this.patternContainer.ContentStreamContainer[PdfNames.PatternType] = new PdfCosNumber(1);
			this.patternContainer.ContentStreamContainer[PdfNames.TilingType] = new PdfCosNumber(1);

			// By default cells are laid end to end with no gap: the step equals the cell size.
			this.patternContainer.ContentStreamContainer[PdfNames.XStep] = new PdfCosNumber(width);
			this.patternContainer.ContentStreamContainer[PdfNames.YStep] = new PdfCosNumber(height);
		}

		/// <summary>
		/// Gets or sets the pattern container.
		/// </summary>
		/// <value>
		/// The pattern container.
		/// </value>
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public PdfFormXObject PatternContainer
		{
			get
			{
				return patternContainer;
			}
			set
			{
				// Replacing the container also replaces every property read from it, such as
				// steps, matrix and PaintType.
				patternContainer = value;
			}
		}

		internal override PdfCosDictionaryContainer BuildBuilder
		{
			get
			{
				return this.patternContainer.ContentStreamContainer;
			}
		}

		/// <summary>
		/// Gets the graphics contect.
		/// </summary>
		/// <value>
		/// The graphics context.
		/// </value>
		public PdfGraphics Graphics
		{
			get
			{
				return this.patternContainer.Graphics;
			}
		}

		/// <summary>
		/// Gets the width of the pattern cell.
		/// </summary>
		/// <value>
		/// The width of the pattern cell.
		/// </value>
		public double Width
		{
			get
			{
				return this.patternContainer.Width;
			}
		}

		/// <summary>
		/// Gets the height of the pattern cell.
		/// </summary>
		/// <value>
		/// The height of the pattern cell.
		/// </value>
		public double Height
		{
			get
			{
				return this.patternContainer.Height;
			}
		}

		/// <summary>
		/// Gets or sets the horizontal spacing between pattern cells.
		/// </summary>
		/// <value>
		/// The horizontal spacing.
		/// </value>
		public double XStep
		{
			get
			{
				// An absent XStep reads as 0.
				return this.patternContainer.ContentStreamContainer.DeployNode("/XStep", 0);
			}
			set
			{
				this.patternContainer.ContentStreamContainer[PdfNames.XStep] = new PdfCosNumber(value);
			}
		}

		/// <summary>
		/// Gets or sets the vertical spacing between pattern cells.
		/// </summary>
		/// <value>
		/// The vertical spacing.
		/// </value>
		public double YStep
		{
			get
			{
				return this.patternContainer.ContentStreamContainer.DeployNode("/YStep", 0);
			}
			set
			{
				this.patternContainer.ContentStreamContainer[PdfNames.YStep] = new PdfCosNumber(value);
			}
		}

		/// <summary>
		/// Gets or sets the matrix that maps the pattern's coordinate space into the default coordinate space of the its parent content stream.
		/// </summary>
		/// <value>
		/// The matrix.
		/// </value>
		public PdfMatrix Matrix
		{
			get
			{
				PdfMatrix matrix = null;

				PdfCosArray arr = this.patternContainer.ContentStreamContainer[PdfNames.Matrix] as PdfCosArray;

				if (arr != null)
				{
					matrix = new PdfMatrix(arr.ReplaceContext());
				}

				return matrix;
			}
			set
			{
				PdfCosArray arr = null;

				if (value != null)
				{
					arr = new PdfCosArray(new double[] { value.M11, value.M12, value.M21, value.M22, value.TX, value.TY });
				}

				// A null value removes Matrix, so the identity mapping applies.
				this.patternContainer.ContentStreamContainer[PdfNames.Matrix] = arr;
			}
		}
	}
}
