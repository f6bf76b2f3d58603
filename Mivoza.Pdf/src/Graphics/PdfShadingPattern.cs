using System;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Core.Resources;

namespace Mivoza.Pdf.Graphics
{
	/// <summary>
	/// Represents a Shading pattern.
	/// </summary>
	public class PdfShadingPattern : PdfPattern
	{
		PdfCosDictionaryContainer patternContainer;
		PdfShading shading;

		/// <summary>
		/// Initializes a new instance of the <see cref="PdfShadingPattern"/> class.
		/// </summary>
		public PdfShadingPattern()
		{
			// Each instance owns its dictionary, which is fixed to Type Pattern and PatternType 2
			// (shading).
			this.patternContainer = new PdfCosDictionaryContainer();

			this.patternContainer[PdfNames.Type] = PdfNames.Pattern;
			this.patternContainer[PdfNames.PatternType] = new PdfCosNumber(2);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="PdfShadingPattern"/> class.
		/// </summary>
		/// <param name="shading">The pattern shading.</param>
		public PdfShadingPattern(PdfShading shading) : this()
		{
			this.Shading = shading;
		}

		internal override PdfCosDictionaryContainer BuildBuilder
		{
			get
			{
				return this.patternContainer;
			}
		}

		/// <summary>
		/// The shading of the pattern.
		/// </summary>
		public PdfShading Shading
		{
			get
			{
				return shading;
			}
			set
			{
				shading = value;

				// A null shading removes the Shading entry.
				if (shading != null)
					this.patternContainer[PdfNames.Shading] = shading.CopyStream;
				else
					this.patternContainer[PdfNames.Shading] = null;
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

				PdfCosArray arr = this.patternContainer[PdfNames.Matrix] as PdfCosArray;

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
					// Stored in PDF order [a b c d e f].
					arr = new PdfCosArray(new double[] { value.M11, value.M12, value.M21, value.M22, value.TX, value.TY });
				}

				this.patternContainer[PdfNames.Matrix] = arr;
			}
		}
	}
}
