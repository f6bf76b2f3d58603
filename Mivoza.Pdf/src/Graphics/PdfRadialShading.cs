using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.PdfFunctions;

namespace Mivoza.Pdf.Graphics
{
	/// <summary>
	/// Represents a PDF radial shading.
	/// </summary>
	public class PdfRadialShading : PdfShading
	{
		private PdfFunction _function;
		private PdfColor _startColor;
		private PdfColor _endColor;

		/// <summary>
		/// Initializes a new instance of the PdfRadialShading class.
		/// </summary>
		public PdfRadialShading()
		{
			// ShadingType 3 marks this as a radial shading. The function is set before the colors,
			// because their setters require an exponential function.
			CopyStream[PdfNames.ShadingType] = new PdfCosNumber(3);

			PdfExponentialFunction function = new PdfExponentialFunction();
			function.Domain = new double[] { 0, 1 };
			function.Exponent = 1;
			this.Function = function;

			this.StartColor = new PdfRgbColor(0, 0, 0);
			this.EndColor = new PdfRgbColor(1, 1, 1);

			// Coords holds [x0 y0 r0 x1 y1 r1]; the center and radius properties index into these
			// six slots.
			CopyStream[PdfNames.Coords] = new PdfCosArray(new double[] { 0, 0, 0, 0, 0, 0 });
		}

		internal PdfRadialShading(PdfCosDictionary cosDictionary)
			: base(cosDictionary)
		{
			PdfCosDictionary functionDictionary = cosDictionary[PdfNames.Function] as PdfCosDictionary;

			if (functionDictionary != null)
			{
				_function = PdfFunction.CreateFromCosFunction(functionDictionary);
			}

			// The colors come back only for an exponential function; any other function leaves
			// them null.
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
				CopyStream[PdfNames.Function] = _function.CosDictionary;
			}
		}

		/// <summary>
		/// Gets or sets the starting circle location.
		/// </summary>
		public PdfPoint StartCircleCenter
		{
			get
			{
				PdfPoint result = null;

				PdfCosArray array = CopyStream[PdfNames.Coords] as PdfCosArray;

				if (array != null)
				{
					double[] values = array.ReplaceContext();

					result = new PdfPoint(values[0], values[1]);
				}

				return result;
			}
			set
			{
				if (value == null)
				{
					throw new System.ArgumentNullException("StartCircleCenter cannot be null.");
				}

				PdfCosArray array = CopyStream[PdfNames.Coords] as PdfCosArray;

				array[0] = new PdfCosNumber(value.X);
				array[1] = new PdfCosNumber(value.Y);
			}
		}

		/// <summary>
		/// Gets or sets the starting circle radius.
		/// </summary>
		public double StartCircleRadius
		{
			get
			{
				double result = 0;

				PdfCosArray array = CopyStream[PdfNames.Coords] as PdfCosArray;

				if (array != null)
				{
					double[] values = array.ReplaceContext();

					result = values[2];
				}

				return result;
			}
			set
			{
				// A negative radius is raised to 0 without an error; for example, -5 is stored as
				// 0.
				if (value < 0)
				{
					value = 0;
				}

				PdfCosArray array = CopyStream[PdfNames.Coords] as PdfCosArray;

				array[2] = new PdfCosNumber(value);
			}
		}

		/// <summary>
		/// Gets or sets the ending circle location.
		/// </summary>
		public PdfPoint EndCircleCenter
		{
			get
			{
				PdfPoint result = null;

				PdfCosArray array = CopyStream[PdfNames.Coords] as PdfCosArray;

				if (array != null)
				{
					double[] values = array.ReplaceContext();

					// The end center is at slots 3 and 4 because slot 2 holds the start radius.
					result = new PdfPoint(values[3], values[4]);
				}

				return result;
			}
			set
			{
				if (value == null)
				{
					throw new System.ArgumentNullException("EndCircleCenter cannot be null.");
				}

				PdfCosArray array = CopyStream[PdfNames.Coords] as PdfCosArray;

				array[3] = new PdfCosNumber(value.X);
				array[4] = new PdfCosNumber(value.Y);
			}
		}

		/// <summary>
		/// Gets or sets the ending circle radius.
		/// </summary>
		public double EndCircleRadius
		{
			get
			{
				double result = 0;

				PdfCosArray array = CopyStream[PdfNames.Coords] as PdfCosArray;

				if (array != null)
				{
					double[] values = array.ReplaceContext();

					result = values[5];
				}

				return result;
			}
			set
			{
				if (value < 0)
				{
					value = 0;
				}

				PdfCosArray array = CopyStream[PdfNames.Coords] as PdfCosArray;

				array[5] = new PdfCosNumber(value);
			}
		}

		/// <summary>
		/// Gets or sets the rectangular domain of shading space over which the color function(s) are defined. (t0, t1)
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

					// Each bound is clamped to [0, 1] in place, which changes the caller's array.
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
					CopyStream[PdfNames.Domain] = null;
				}
			}
		}

		/// <summary>
		/// Gets or sets the color at the start of the radial shading.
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

				// The field and ColorSpace change before the function-type check, so a failed set
				// still leaves them changed.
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
		/// Gets or sets the color at the end of the radial shading.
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

				PdfCosArray extendArray = CopyStream[PdfNames.Extend] as PdfCosArray;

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

				// A one-entry Extend array is padded to two entries, so both indexes are valid
				// before the write.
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
			// The function is changed using the RGB space before ColorSpace becomes gray, so the
			// order of these two steps matters.
			if (ColorSpace.Type == PdfColorSpaceType.Rgb)
			{
				_function.UpdateAspect(ColorSpace);
				ColorSpace = new PdfGrayColorSpace();
			}
		}
	}
}
