using System;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.PdfFunctions;

namespace Mivoza.Pdf.Graphics
{
	/// <summary>
	/// Represents a PDF function base shading.
	/// </summary>
	public class PdfFunctionShading : PdfShading
	{
		private PdfFunction _function;

		/// <summary>
		/// Initializes a new instance of the PdfFunctionShading class.
		/// </summary>
		public PdfFunctionShading()
		{
			// ShadingType 1 marks this as a function-based shading. No function is set, so
			// Function stays null until a caller assigns it.
			CopyStream[PdfNames.ShadingType] = new PdfCosNumber(1);
		}

		internal PdfFunctionShading(PdfCosDictionary cosDictionary)
			: base(cosDictionary)
		{
			PdfCosDictionary functionDictionary = cosDictionary[PdfNames.Function] as PdfCosDictionary;

			if (functionDictionary != null)
			{
				_function = PdfFunction.CreateFromCosFunction(functionDictionary);
			}
		}

		/// <summary>
		/// Gets or sets the specified PdfFunction object that determines the color for each point in the domain.
		/// </summary>
		public PdfFunction Function
		{
			get
			{
				return _function;
			}
			set
			{
				if (value == null)
				{
					throw new System.ArgumentNullException("Function", "Function cannot be null.");
				}

				_function = value;
				// The function's CopyStream is shared with this dictionary rather than copied.
				CopyStream[PdfNames.Function] = _function.CosDictionary;
			}
		}

		/// <summary>
		/// Gets or sets the rectangular domain of coordinates values over which the color function(s) are defined.
		/// </summary>
		public double[] Domain
		{
			get
			{
				double[] domain = null;

				PdfCosArray cosDomain = CopyStream[PdfNames.Domain] as PdfCosArray;

				if (cosDomain != null)
				{
					domain = cosDomain.ReplaceContext();
				}

				return domain;
			}
			set
			{
				if (value != null)
				{
					// Domain is [xmin xmax ymin ymax], any numbers, which the Matrix maps into the
					// target space. The order of the bounds is not checked.
					if (value.Length != 4)
					{
						throw new System.ArgumentOutOfRangeException("Domain", "Domain array must have 4 elements.");
					}

					CopyStream[PdfNames.Domain] = new PdfCosArray(value);
				}
				else
				{
					CopyStream[PdfNames.Domain] = null;
				}
			}
		}

		/// <summary>
		/// Gets or sets the matrix that maps the coordinate space specified by the Domain entry into the shading 's target coordinate space.
		/// </summary>
		public double[] Matrix
		{
			get
			{
				double[] matrix = null;

				PdfCosArray cosMatrix = CopyStream[PdfNames.Matrix] as PdfCosArray;

				if (cosMatrix != null)
				{
					matrix = cosMatrix.ReplaceContext();
				}

				return matrix;
			}
			set
			{
				if (value != null)
				{
					// This is an affine matrix [a b c d e f]. Only the length is checked; null
					// removes the entry.
					if (value.Length != 6)
					{
						throw new System.ArgumentOutOfRangeException("Matrix", "Matrix array must have 6 elements.");
					}

					CopyStream[PdfNames.Matrix] = new PdfCosArray(value);
				}
				else
				{
					CopyStream[PdfNames.Matrix] = null;
				}
			}
		}
	}
}
