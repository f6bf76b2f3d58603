using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.PdfFunctions;

namespace Mivoza.Pdf.Graphics
{
	/// <summary>
	/// Represents a PDF axial shading.
	/// </summary>
	public class PdfAxialShading : PdfShading
	{
		private PdfFunction _function;
		private PdfColor _startColor;
		private PdfColor _endColor;

		/// <summary>
		/// Initializes a new instance of the PdfAxialShading class.
		/// </summary>
		public PdfAxialShading()
		{
			// ShadingType 2 marks this as an axial shading.
			CopyStream[PdfNames.ShadingType] = new PdfCosNumber(2);

			// The default function is linear (exponent 1) over [0, 1]. Function must be set before
			// the colors, because the color setters write into its C0 and C1.
			PdfExponentialFunction function = new PdfExponentialFunction();
			function.Domain = new double[] { 0, 1 };
			function.Exponent = 1;
			this.Function = function;

			// Each color setter also changes ColorSpace, so the last color set decides the
			// shading's color space.
			this.StartColor = new PdfRgbColor(0, 0, 0);
			this.EndColor = new PdfRgbColor(1, 1, 1);

			// Coords holds [x0 y0 x1 y1]; the point properties index into this array, so it must
			// keep four entries.
			CopyStream[PdfNames.Coords] = new PdfCosArray(new double[] { 0, 0, 0, 0 });
		}

		internal PdfAxialShading(PdfCosDictionary cosDictionary)
			: base(cosDictionary)
		{
			PdfCosDictionary functionDictionary = cosDictionary[PdfNames.Function] as PdfCosDictionary;

			if (functionDictionary != null)
			{
				_function = PdfFunction.CreateFromCosFunction(functionDictionary);
			}

			// The colors are rebuilt only when the function is exponential; otherwise StartColor
			// and EndColor stay null.
			if ((this.ColorSpace != null) && (_function != null))
			{
				PdfExponentialFunction function = _function as PdfExponentialFunction;

				if (function != null)
				{
					this._startColor = this.ColorSpace.DisconnectServer(function.C0);
					this._endColor = this.ColorSpace.DisconnectServer(function.C1);
				}
			}
		}

		/// <summary>
		/// Gets or sets the function object which is a 1-in, n-out function required for the calculation of the color value.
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
				// The function's CopyStream is stored in the dictionary, so later changes to the
				// function object show up in this shading.
				CopyStream[PdfNames.Function] = _function.CosDictionary;
			}
		}

		/// <summary>
		/// Gets or sets the starting point of the shading axis.
		/// </summary>
		public PdfPoint StartPoint
		{
			get
			{
				PdfPoint result = null;

				PdfCosArray array = CopyStream[PdfNames.Coords] as PdfCosArray;

				if (array != null)
				{
					double[] location = array.ReplaceContext();

					result = new PdfPoint(location[0], location[1]);
				}

				return result;
			}
			set
			{
				if (value == null)
				{
					throw new System.ArgumentNullException("StartPoint cannot be null.");
				}

				PdfCosArray array = CopyStream[PdfNames.Coords] as PdfCosArray;

				// This assumes Coords holds an array, which the public constructor creates; if it
				// is missing, the indexer throws NullReferenceException.
				array[0] = new PdfCosNumber(value.X);
				array[1] = new PdfCosNumber(value.Y);
			}
		}

		/// <summary>
		/// Gets or sets the ending point of the shading axis.
		/// </summary>
		public PdfPoint EndPoint
		{
			get
			{
				PdfPoint result = null;

				PdfCosArray array = CopyStream[PdfNames.Coords] as PdfCosArray;

				if (array != null)
				{
					double[] location = array.ReplaceContext();

					result = new PdfPoint(location[2], location[3]);
				}

				return result;
			}
			set
			{
				if (value == null)
				{
					throw new System.ArgumentNullException("EndPoint cannot be null.");
				}

				PdfCosArray array = CopyStream[PdfNames.Coords] as PdfCosArray;

				array[2] = new PdfCosNumber(value.X);
				array[3] = new PdfCosNumber(value.Y);
			}
		}

		/// <summary>
		/// Gets or sets the one-dimensional input range over which to evaluate the axial and radial shading: t = (1 - s)* t0 + s* t1.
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
					if (value.Length != 2)
					{
						throw new System.ArgumentOutOfRangeException("Domain", "Domain array must have 2 elements.");
					}

					// Each bound is clamped to [0, 1] and written back into the caller's array, so
					// the caller's array changes too. The order of the bounds is not checked.
					if (value[0] < 0)
					{
						value[0] = 0;
					}
					if (value[0] > 1)
					{
						value[0] = 1;
					}

					if (value[1] < 0)
					{
						value[1] = 0;
					}
					if (value[1] > 1)
					{
						value[1] = 1;
					}

					CopyStream[PdfNames.Domain] = new PdfCosArray(value);
				}
				else
				{
					// Setting null removes Domain from the dictionary, and the getter then returns
					// null.
					CopyStream[PdfNames.Domain] = null;
				}
			}
		}

		/// <summary>
		/// Gets or sets the color at the start of the axial shading.
		/// </summary>
		public PdfColor StartColor
		{
			get
			{
				return _startColor;
			}
			set
			{
				if (value == null)
				{
					throw new System.ArgumentNullException("StartColor", "StartColor cannot be null.");
				}

				// The field and ColorSpace are set before the function check, so a non-exponential
				// function leaves this color changed even though the setter throws.
				_startColor = value;
				ColorSpace = _startColor.ColorSpace;

				PdfExponentialFunction function = Function as PdfExponentialFunction;

				if (function == null)
				{
					throw new System.ArgumentException("StartColor can be set only when the shading function is a PdfExponentialFunction object.");
				}

				function.C0 = _startColor.ShowServer;
			}
		}

		/// <summary>
		/// Gets or sets the color at the end of the axial shading.
		/// </summary>
		public PdfColor EndColor
		{
			get
			{
				return _endColor;
			}
			set
			{
				if (value == null)
				{
					throw new System.ArgumentNullException("EndColor", "EndColor cannot be null.");
				}

				_endColor = value;
				ColorSpace = _endColor.ColorSpace;

				PdfExponentialFunction function = Function as PdfExponentialFunction;

				if (function == null)
				{
					throw new System.ArgumentException("EndColor can be set only when the shading function is a PdfExponentialFunction object.");
				}

				function.C1 = _endColor.ShowServer;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether or not to extend the shading  beyond the starting limit.
		/// </summary>
		public bool ExtendStart
		{
			get
			{
				bool result = false;

				// The getter looks up Extend, a pair that covers the start and the end. With fewer
				// than two entries, or an entry that is not a boolean, it reads false.
				PdfCosArray extendArray = CopyStream.ListCommand("/Extend", null);

				if (extendArray != null)
				{
					if (extendArray.Length >= 2)
					{
						PdfCosBoolean cosBoolean = extendArray[0] as PdfCosBoolean;

						if (cosBoolean != null)
						{
							result = cosBoolean.Value;
						}
					}
				}

				return result;
			}
			set
			{
				PdfCosArray array = CopyStream[PdfNames.Extend] as PdfCosArray;

				if (array == null)
				{
					array = new PdfCosArray();
					array.Add(new PdfCosBoolean(false));
					array.Add(new PdfCosBoolean(false));

					CopyStream[PdfNames.Extend] = array;
				}

				// A one-entry array is padded so that index 1 exists; the ExtendEnd setter depends
				// on this as well.
				if (array.Length == 1)
				{
					array.Add(new PdfCosBoolean(false));
				}

				if (array != null)
				{
					array[0] = new PdfCosBoolean(value);
				}
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether or not to extend the shading beyond the ending limit.
		/// </summary>
		public bool ExtendEnd
		{
			get
			{
				bool result = false;

				PdfCosArray array = CopyStream[PdfNames.Extend] as PdfCosArray;

				if (array != null)
				{
					if (array.Length >= 2)
					{
						PdfCosBoolean cosBoolean = array[1] as PdfCosBoolean;

						if (cosBoolean != null)
						{
							result = cosBoolean.Value;
						}
					}
				}

				return result;
			}
			set
			{
				PdfCosArray array = CopyStream[PdfNames.Extend] as PdfCosArray;

				if (array == null)
				{
					array = new PdfCosArray();
					array.Add(new PdfCosBoolean(false));
					array.Add(new PdfCosBoolean(false));

					CopyStream[PdfNames.Extend] = array;
				}

				if (array.Length == 1)
				{
					array.Add(new PdfCosBoolean(false));
				}

				if (array != null)
				{
					array[1] = new PdfCosBoolean(value);
				}
			}
		}

		internal override void UpdateAspect()
		{
			// An RGB function is changed to fit the current space before that space is swapped for
			// gray. Reversing these two steps would pass the gray space instead.
			if (ColorSpace.Type == PdfColorSpaceType.Rgb)
			{
				_function.UpdateAspect(ColorSpace);
				ColorSpace = new PdfGrayColorSpace();
			}
		}
	}
}
