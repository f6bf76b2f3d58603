using System;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Graphics;

namespace Mivoza.Pdf.Annotations
{
	/// <summary>
	/// 3D Render settings. Determines how 3D shoud be rendered.
	/// </summary>
	public class Pdf3DRendering
	{
		private PdfCosDictionary dictionary;

		/// <summary>
		/// Creates new 3D rendering miode dictionary.
		/// </summary>
		public Pdf3DRendering()
		{
			dictionary = new PdfCosDictionaryContainer();

			// Marks the dictionary as a 3D render mode dictionary.
			dictionary[PdfNames.Type] = PdfNames._3DRenderMode;
			// default rendering method is Solid
			dictionary[PdfNames.Subtype] = PdfNames.GetMatchingName("/Solid");

			// default opacity
			dictionary[PdfNames.O] = new PdfCosNumber(0.5);

			// default crease value, whe using SolidWireframe rendering mode
			dictionary[PdfNames.CV] = new PdfCosNumber(45);
		}

		internal Pdf3DRendering(PdfCosDictionary dictionary)
		{
			this.dictionary = dictionary;
		}

		/// <summary>
		/// The setter swaps the underlying dictionary, so later property writes go to the new one.
		/// </summary>
		internal PdfCosDictionary UpdateRegistry
		{
			get { return dictionary; }
			set { dictionary = value; }
		}

		/// <summary>
		/// Gets or sets the color to use when rendering 3D elements designated as auxiliary.
		/// </summary>
		public PdfRgbColor AuxiliaryColor
		{
			get
			{
				PdfRgbColor rgb = null;
				PdfCosArray color = dictionary[PdfNames.AC] as PdfCosArray;
				if (color != null)
				{
					// Expects a colour space name followed by three components; arrays of any
					// other length read as null.
					if (color.Length == 4)
					{
						// convert to standart
						byte r = (byte)((color.GetElementAsNumber(1) * 255) + 0.5);
						byte g = (byte)((color.GetElementAsNumber(2) * 255) + 0.5);
						byte b = (byte)((color.GetElementAsNumber(3) * 255) + 0.5);
						rgb = new PdfRgbColor(r, g, b);
					}
				}
				return rgb;
			}
			set
			{
				if (value != null)
				{
					PdfCosArray color = new PdfCosArray();
					// Writes the four-element form the getter expects: DeviceRGB then R, G, B each
					// divided by 255, e.g. 128 becomes about 0.502.
					color.Add(PdfNames.DeviceRGB);
					color.Add(new PdfCosNumber(value.R / 255.0));
					color.Add(new PdfCosNumber(value.G / 255.0));
					color.Add(new PdfCosNumber(value.B / 255.0));
					dictionary[PdfNames.AC] = color;
				}
				else
				{
					// Null removes /AC, and the getter then returns null.
					dictionary[PdfNames.AC] = null;
				}
			}
		}

		/// <summary>
		/// Gets or sets the color to use when rendering interior elements.
		/// </summary>
		public PdfRgbColor FaceColor
		{
			get
			{
				PdfRgbColor rgb = null;
				PdfCosArray color = dictionary[PdfNames.FC] as PdfCosArray;
				// Same four-element layout and rounding as AuxiliaryColor.
				if (color != null && color.Length == 4)
				{
					// convert to standart
					byte r = (byte)((color.GetElementAsNumber(1) * 255) + 0.5);
					byte g = (byte)((color.GetElementAsNumber(2) * 255) + 0.5);
					byte b = (byte)((color.GetElementAsNumber(3) * 255) + 0.5);
					rgb = new PdfRgbColor(r, g, b);
				}
				return rgb;
			}
			set
			{
				if (value != null)
				{
					PdfCosArray color = new PdfCosArray();
					color.Add(PdfNames.DeviceRGB);
					color.Add(new PdfCosNumber(value.R / 255.0));
					color.Add(new PdfCosNumber(value.G / 255.0));
					color.Add(new PdfCosNumber(value.B / 255.0));
					dictionary[PdfNames.FC] = color;
				}
				else
				{
					// Null removes /FC, and the getter then returns null.
					dictionary[PdfNames.FC] = null;
				}
			}
		}	

		/// <summary>
		/// Gets or sets rendering mode.
		/// </summary>
		public Pdf3DRenderingMode Mode
		{
			get
			{
				Pdf3DRenderingMode value = Pdf3DRenderingMode.Solid;
				// A missing subtype or an unknown name reads as Solid.
				string n = dictionary.SelectSolution("/Subtype", "/Solid");
				if (n == "/Solid")
				{
					value = Pdf3DRenderingMode.Solid;
				}
				else if (n == "/SolidWireframe")
				{
					value = Pdf3DRenderingMode.SolidWireframe;
				}
				else if (n == "/Transparent")
				{
					value = Pdf3DRenderingMode.Transparent;
				}
				else if (n == "/TransparentWireframe")
				{
					value = Pdf3DRenderingMode.TransparentWireframe;
				}
				else if (n == "/BoundingBox")
				{
					value = Pdf3DRenderingMode.BoundingBox;
				}
				else if (n == "/TransparentBoundingBox")
				{
					value = Pdf3DRenderingMode.TransparentBoundingBox;
				}
				else if (n == "/TransparentBoundingBoxOutline")
				{
					value = Pdf3DRenderingMode.TransparentBoundingBoxOutline;
				}
				else if (n == "/Wireframe")
				{
					value = Pdf3DRenderingMode.Wireframe;
				}
				else if (n == "/ShadedWireframe")
				{
					value = Pdf3DRenderingMode.ShadedWireframe;
				}
				else if (n == "/HiddenWireframe")
				{
					value = Pdf3DRenderingMode.HiddenWireframe;
				}
				else if (n == "/Vertices")
				{
					value = Pdf3DRenderingMode.Vertices;
				}
				else if (n == "/ShadedVertices")
				{
					value = Pdf3DRenderingMode.ShadedVertices;
				}
				else if (n == "/Illustration")
				{
					value = Pdf3DRenderingMode.Illustration;
				}
				else if (n == "/SolidOutline")
				{
					value = Pdf3DRenderingMode.SolidOutline;
				}
				else if (n == "/ShadedIllustration")
				{
					value = Pdf3DRenderingMode.ShadedIllustration;
				}
				return value;
			}
			set
			{

				// The enum member name becomes the PDF name, so member names must match the
				// subtype names checked in the getter.
				dictionary[PdfNames.Subtype] = PdfNames.GetMatchingName("/" + value.ToString());
			}
		}

		/// <summary>
		/// Gets or sets opacity for 3D rendering list. Valid only if <see cref="Pdf3DRenderingMode.Transparent"/> or <see cref="Pdf3DRenderingMode.TransparentWireframe"/> mode is set.
		/// </summary>
		public double Opacity
		{
			// Reads 0.5 when /O is absent, matching the constructor default.
			get { return dictionary.DeployNode("/O", 0.5); }
			set
			{
				// value must be between 0 and 1
				if (value < 0)
				{
					value = 0;
				}
				if (value > 1)
				{
					value = 1;
				}
				dictionary[PdfNames.O] = new PdfCosNumber(value);
			}
		}

		/// <summary>
		/// Gets or sets crease value, valid only if <see cref="Pdf3DRenderingMode.TransparentWireframe"/> mode is set.
		/// </summary>
		public double CreaseValue
		{
			// Reads 45 when /CV is absent, matching the constructor default.
			get { return dictionary.DeployNode("/CV", 45.0); }
			set
			{
				// value must be between 0 and 360
				if (value < 0)
				{
					value = 0;
				}
				if (value > 360)
				{
					value = 360;
				}
				dictionary[PdfNames.CV] = new PdfCosNumber(value);
			}
		}
	}
}
