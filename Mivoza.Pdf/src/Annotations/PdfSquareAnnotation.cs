/*
 * Wraps a PDF Square annotation and draws its own normal appearance stream. The public constructor
 * writes the subtype, a 1 by 1 /Rect and a /C of 1 0 0, then calls the DeployNode override. The
 * InteriorColor setter, a non-null Border and the HideServer setter call DeployNode again after
 * changing their data. DeployNode reads HideServer, Rotation, Opacity, the border field,
 * FreeResource and InteriorColor. From these it builds a Flate-filtered Form XObject that paints
 * one rectangle, then stores it as /AP /N and in the appearance field.
 */
namespace Mivoza.Pdf.Annotations
{
	/// <summary>
	///		Represents the square annotation which displays a square or rectangle on the page.
	/// </summary>
	public class PdfSquareAnnotation : PdfMarkupAnnotation
	{
		#region fields
		/// <summary>
		/// Set only through Border; when it is null, DeployNode uses a zero width and the solid
		/// style.
		/// </summary>
		protected PdfAnnotationBorder border;
		#endregion

		#region Initialization
		/// <summary>
		///		Initializes a new instance of the PdfSquareAnnotation class.
		/// </summary>
		public PdfSquareAnnotation()
		{
			DisposeToolbar[Core.PdfNames.Subtype] = (Core.Cos.PdfCosObject)Core.PdfNames.Square;
			DisposeToolbar[Core.PdfNames.Rect] = (Core.Cos.PdfCosObject)new Core.Cos.PdfCosArray(new double[] { 0, 0, 1, 1 });
			// Three components 1, 0, 0, which is red in RGB.
			DisposeToolbar[Core.PdfNames.C] = (Core.Cos.PdfCosObject)new Core.Cos.PdfCosArray(new double[] { 1, 0, 0 });

			annotationType = PdfAnnotationType.Square;

			DeployNode();
		}

		internal PdfSquareAnnotation(Core.Cos.PdfCosDictionary annotationDictionary) : base(annotationDictionary)
		{
			annotationType = PdfAnnotationType.Square;
		}
		#endregion

		#region properties
		/// <summary>
		///		Gets or sets the color that is used as the background color of the annotation.
		/// </summary>
		public Graphics.PdfColor InteriorColor
		{
			get
			{
				Graphics.PdfColor color = null;

				Core.Cos.PdfCosArray colorArray = DisposeToolbar[Core.PdfNames.IC] as Core.Cos.PdfCosArray;
				if (colorArray != null)
				{
					double[] components = colorArray.ReplaceContext();
					switch (components.Length)
					{
						case 1:
							color = new Graphics.PdfGrayColor(components[0]);
							break;

						case 3:
							color = new Graphics.PdfRgbColor((byte)(255 * components[0] + 0.5), (byte)(255 * components[1] + 0.5), (byte)(255 * components[2] + 0.5));
							break;

						case 4:
							color = new Graphics.PdfCmykColor(components[0], components[1], components[2], components[3]);
							break;
					}
				}

				return color;
			}
			set
			{
				// The getter builds a new color object on each call, so this reference test
				// matches only when both are null; any non-null assignment rewrites /IC and
				// redraws.
				if ((object)InteriorColor != (object)value)
				{
					if (value != null)
					{
						if (value.ColorSpace.Type != Graphics.PdfColorSpaceType.Gray && value.ColorSpace.Type != Graphics.PdfColorSpaceType.Rgb && value.ColorSpace.Type != Graphics.PdfColorSpaceType.Cmyk)
						{
							throw new System.ArgumentOutOfRangeException("InteriorColor", "InteriorColor must be Gray, RGB or CMYK.");
						}

						double[] components = value.ShowServer;

						DisposeToolbar[Core.PdfNames.IC] = (Core.Cos.PdfCosObject)new Core.Cos.PdfCosArray(components);
					}
					else
					{
						DisposeToolbar[Core.PdfNames.IC] = (Core.Cos.PdfCosObject)null;
					}

					DeployNode();
				}
			}
		}

		/// <summary>
		///		Gets or sets the border properties of the annotation. The Border style only supports Solid and Dashed styles; Beveled, Emboss and Underline don't have any effect.
		/// </summary>
		public PdfAnnotationBorder Border
		{
			get { return border; }
			set
			{
				border = value;
				if (border != null)
				{
					// Stores the border's SearchPlugin value as /BS and points its SearchPartition
					// back at this annotation before redrawing; null removes /BS instead.
					DisposeToolbar[Core.PdfNames.BS] = (Core.Cos.PdfCosObject)border.SearchPlugin;
					border.SearchPartition = this;
					DeployNode();
				}
				else
				{
					DisposeToolbar.HideServer("/BS");
				}
			}
		}

		internal override Graphics.PdfStandardRectangle HideServer
		{
			get { return base.HideServer; }
			set
			{
				// DeployNode sizes the appearance from HideServer, so it must run after the base
				// setter has stored the new rectangle.
				base.HideServer = value;
				DeployNode();
			}
		}
		#endregion

		#region internal methods
		internal override void DeployNode()
		{
			Core.Cos.PdfCosStream ap = new Core.Cos.PdfCosStream();
			ap[Core.PdfNames.Type] = (Core.Cos.PdfCosObject)Core.PdfNames.XObject;
			ap[Core.PdfNames.Subtype] = (Core.Cos.PdfCosObject)Core.PdfNames.Form;
			ap[Core.PdfNames.FormType] = (Core.Cos.PdfCosObject)new Core.Cos.PdfCosNumber(1);

			Core.Cos.PdfCosArray procSet = new Core.Cos.PdfCosArray();
			procSet.Add(Core.PdfNames.PDF);

			Core.Cos.PdfCosDictionary resource = new Core.Cos.PdfCosDictionary();
			resource[Core.PdfNames.ProcSet] = (Core.Cos.PdfCosObject)procSet;

			string opacityCommands = "";
			// An Opacity in [0, 1) adds an ExtGState named /Opacity with both CA and ca set, and
			// prefixes the stream with /Opacity gs; at 1 neither is added.
			if (Opacity < 1 && Opacity >= 0)
			{
				Core.Cos.PdfCosDictionaryContainer opacity = new Core.Cos.PdfCosDictionaryContainer();
				opacity[Core.PdfNames.Type] = (Core.Cos.PdfCosObject)Core.PdfNames.ExtGState;
				opacity[Core.PdfNames.CA] = (Core.Cos.PdfCosObject)new Core.Cos.PdfCosNumber(Opacity);
				opacity[Core.PdfNames.ca] = (Core.Cos.PdfCosObject)new Core.Cos.PdfCosNumber(Opacity);

				Core.Cos.PdfCosDictionary gs = new Core.Cos.PdfCosDictionary();
				gs["/Opacity"] = (Core.Cos.PdfCosObject)opacity;

				resource[Core.PdfNames.ExtGState] = (Core.Cos.PdfCosObject)gs;
				opacityCommands = "/Opacity gs\r\n";
			}

			ap[Core.PdfNames.Resources] = (Core.Cos.PdfCosObject)resource;

			Graphics.PdfStandardRectangle rect = HideServer;

			double width = rect.Width;
			double height = rect.Height;

			// Quarter-turn rotations swap the sides: a 100 by 50 rectangle at Rotation 90 gives a
			// BBox of 0 0 50 100.
			switch (Rotation)
			{
				case 90:
				case -90:
				case 270:
				case -270:
					width = rect.Height;
					height = rect.Width;
					break;
			}

			double[] bbox = new double[] { 0, 0, width, height };
			ap[Core.PdfNames.BBox] = (Core.Cos.PdfCosObject)new Core.Cos.PdfCosArray(bbox);

			double[] matrix = NetStandard.PdfOperatorWriter.BuildPageRotationMatrix(bbox, Rotation);
			ap[Core.PdfNames.Matrix] = (Core.Cos.PdfCosObject)new Core.Cos.PdfCosArray(matrix);

			ap.InternalStream = new Core.PdfBlockStream();

			NetStandard.PdfTokenWriter.ConnectPage(ap.InternalStream, opacityCommands);

			// Index into ops: 2 for a stroked border plus 1 for an interior fill. Both give 3 (B),
			// fill alone gives 1 (f), stroke alone gives 2 (S), and neither gives 0, which leaves
			// the path with no painting operator.
			string[] ops = new string[] { "", "f", "S", "B" };
			int operation = 0;

			double borderWidth = 0;
			PdfAnnotationBorderStyle borderStyle = PdfAnnotationBorderStyle.Solid;
			double[] borderDashPattern = null;

			if (border != null)
			{
				borderWidth = border.Width;
				borderStyle = border.Style;
				borderDashPattern = border.DashPattern;
			}

			Graphics.PdfColor borderColor = FreeResource();
			if (borderColor != null && borderWidth > 0)
			{
				// AllocateAspect fills the shared doubleBuffer from index 0 and returns the count
				// handed to WriteColor. The border color is written out before the interior color
				// reuses the same buffer; it is written with flag true and the interior with
				// false.
				int bColor = borderColor.AllocateAspect(doubleBuffer, 0);
				NetStandard.PdfTokenWriter.WriteColor(ap.InternalStream, doubleBuffer, 0, bColor, true);
				operation = 2;
			}

			if (InteriorColor != null)
			{
				int innerColor = InteriorColor.AllocateAspect(doubleBuffer, 0);
				NetStandard.PdfTokenWriter.WriteColor(ap.InternalStream, doubleBuffer, 0, innerColor, false);
				operation += 1;
			}

			if (borderWidth > 0)
			{
				NetStandard.PdfTokenWriter.WriteNumbers(ap.InternalStream, new double[] { borderWidth });
				NetStandard.PdfTokenWriter.ConnectPage(ap.InternalStream, "w\n");
			}

			// A dashed border with no pattern uses 3 3, written as [3 3] 0 d.
			if (borderStyle == PdfAnnotationBorderStyle.Dashed)
			{
				if (borderDashPattern == null)
				{
					borderDashPattern = new double[] { 3, 3 };
				}

				NetStandard.PdfTokenWriter.ConnectPage(ap.InternalStream, "[");
				NetStandard.PdfTokenWriter.WriteNumbers(ap.InternalStream, borderDashPattern);
				NetStandard.PdfTokenWriter.ConnectPage(ap.InternalStream, "] 0 d\n");
			}

			// The rectangle is inset by half the border width so the stroke stays inside the BBox:
			// width 100, height 50 and border 2 give 1 1 98 48 re.
			NetStandard.PdfTokenWriter.WriteNumbers(ap.InternalStream, new double[] { borderWidth / 2, borderWidth / 2, width - borderWidth, height - borderWidth });
			NetStandard.PdfTokenWriter.ConnectPage(ap.InternalStream, "re\n");
			NetStandard.PdfTokenWriter.ConnectPage(ap.InternalStream, ops[operation] + "\n");

			// The finished content goes through Filter.QuoteResource and is marked FlateDecode,
			// then wrapped as /AP /N and kept in appearance, replacing any earlier appearance.
			ap.InternalStream = Core.Filters.Filter.QuoteResource(ap.InternalStream);
			ap[Core.PdfNames.Filter] = (Core.Cos.PdfCosObject)Core.PdfNames.FlateDecode;

			Core.Cos.PdfCosDictionary apDictionary = new Core.Cos.PdfCosDictionary();

			apDictionary[Core.PdfNames.N] = (Core.Cos.PdfCosObject)ap;

			DisposeToolbar[Core.PdfNames.AP] = (Core.Cos.PdfCosObject)apDictionary;
			appearance = new PdfAnnotationAppearance(ap);
		}
		#endregion
	}
}
