using System;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.Annotations
{
	/// <summary>
	/// 3D Projection Dictionary
	/// </summary>
	public class Pdf3DProjection
	{
		private PdfCosDictionary dictionary;

		/// <summary>
		/// Create new Projection dictionary
		/// </summary>
		public Pdf3DProjection()
		{
			// Defaults give a perspective camera with automatic near and far clipping and a 90
			// degree field of view.
			dictionary = new PdfCosDictionaryContainer();
			dictionary[PdfNames.Subtype] = new PdfCosString("/P");// perspective projection
			dictionary[PdfNames.CS] = new PdfCosString("/ANF");// automatic near and far
			dictionary[PdfNames.FOV] = new PdfCosNumber(90); // field of view
		}

		internal Pdf3DProjection(PdfCosDictionary dictionary)
		{
			this.dictionary = dictionary;
		}

		internal PdfCosDictionary UpdateRegistry
		{
			get { return dictionary; }
		}

		/// <summary>
		/// Gets or sets projection type.
		/// </summary>
		public Pdf3DProjectionType Type
		{
			get
			{
				// Only an explicit /O counts as orthographic; a missing or unknown subtype reads
				// as perspective.
				if (dictionary.SelectSolution("/Subtype", "/O") == "/O")
				{
					return Pdf3DProjectionType.Orthographic;
				}
				else
				{
					return Pdf3DProjectionType.Perspective;
				}
			}
			set
			{
				// convert to string
				string T = value == Pdf3DProjectionType.Orthographic ? "/O":"/P";
				dictionary[PdfNames.Subtype] = new PdfCosString(T);
			}
		}

		/// <summary>
		/// Gets or sets clipping style for this projection.
		/// </summary>
		public Pdf3DProjectionClippingStyle ClippingStyle
		{
			get
			{
				// A missing /CS reads as automatic; any other value reads as explicit near and
				// far.
				if (dictionary.SelectSolution("/CS", "/ANF") == "/ANF")
				{
					return Pdf3DProjectionClippingStyle.AutomaticNearFar;
				}
				else
				{
					return Pdf3DProjectionClippingStyle.ExplicitNearFar;
				}
			}
			set
			{
				// convert to string
				string CS = value == Pdf3DProjectionClippingStyle.AutomaticNearFar ? "/ANF" : "/XNF";
				dictionary[PdfNames.CS] = new PdfCosString(CS);
			}

		}

		/// <summary>
		/// Gets or sets  distance along z-axis from location of virtual camera to far plane of clipping volume.
		/// </summary>
		public double FarClippingDistance
		{
			get { return dictionary.DeployNode("/F", 0.0); } // return 0 if this key is not set
			set
			{
				dictionary[PdfNames.F] = new PdfCosNumber(value);
			}
		}

		/// <summary>
		/// Gets or sets distance along z-axis from locaton of virtual camera to near plane of clipping volume.
		/// </summary>
		public double NearClippingDistance
		{
			get { return dictionary.DeployNode("/N", 0.0); } // return 0 if this key is not set
			set
			{
				dictionary[PdfNames.N] = new PdfCosNumber(value);
			}
		}

		/// <summary>
		/// Gets or sets field of view; kind of zoom.
		/// </summary>
		public double FieldOfView
		{
			// Reads 0 when /FOV is absent, even though the public constructor writes 90.
			get { return dictionary.DeployNode("/FOV", 0.0); }
			set
			{
				// Values are clamped into 0 to 180 before writing, so 200 is stored as 180 and -5
				// as 0.
				if(value > 180)
				{
					// clamp to 180
					value = 180;
				}
				if(value < 0)
				{
					// clamp to 0
					value = 0;
				}

				dictionary[PdfNames.FOV] = new PdfCosNumber(value);
			}
		}

		/// <summary>
		/// Gets or sets scaling for the projection.
		/// </summary>
		public double Scaling
		{
			get
			{
				// The key depends on the current projection type: /OS for orthographic, /PS for
				// perspective. Changing Type afterwards makes this read the other key, so set Type
				// before Scaling.
				if (Type == Pdf3DProjectionType.Orthographic)
				{
					return dictionary.DeployNode("/OS", 0.0);
				}
				else
				{
					return dictionary.DeployNode("/PS", 0.0);
				}
			}
			set
			{
				// Negative scaling is stored as 0.
				if(value < 0)
				{
					// clamp to 0
					value = 0;
				}

				if (Type == Pdf3DProjectionType.Orthographic)
				{
					dictionary[PdfNames.OS] = new PdfCosNumber(value);
				}
				else
				{
					dictionary[PdfNames.PS] = new PdfCosNumber(value);
				}
			}
		}

		/// <summary>
		/// Gets or sets a value that determines ow to meausure distances for orthographic scaling.
		/// </summary>
		public Pdf3DProjectionOrthoScaleStrategy OrthoScaleStrategy
		{
			get
			{
				// A missing /OB or an unrecognised name reads as Absolute.
				Pdf3DProjectionOrthoScaleStrategy value = Pdf3DProjectionOrthoScaleStrategy.Absolute;
				string n = dictionary.SelectSolution("/OB", "");
				
				if(n== "/W")
				{
					value = Pdf3DProjectionOrthoScaleStrategy.Width;
				}
				else if (n == "/H")
				{
					value = Pdf3DProjectionOrthoScaleStrategy.Height;
				}
				else if (n == "/Min")
				{
					value = Pdf3DProjectionOrthoScaleStrategy.Min;
				}
				else if (n == "/Max")
				{
					value = Pdf3DProjectionOrthoScaleStrategy.Max;
				}

				return value;
			}
			set
			{
				// default is absolute
				string n = "/Absolute";
				switch (value)
				{
					case Pdf3DProjectionOrthoScaleStrategy.Width:
						n = "/W";
						break;
					case Pdf3DProjectionOrthoScaleStrategy.Height:
						n = "/H";
						break;
					case Pdf3DProjectionOrthoScaleStrategy.Min:
						n = "/Min";
						break;
					case Pdf3DProjectionOrthoScaleStrategy.Max:
						n = "/Max";
						break;
				}

				dictionary[PdfNames.OB] = PdfNames.GetMatchingName(n);
			}
		}	
	}
}
