/*
 * Keeps a redaction annotation's colors, border width and overlay in its dictionary, reached
 * through DisposeToolbar, and rebuilds its appearance streams whenever one of them changes. Each
 * setter writes its entry first and then calls DeployNode, so the rebuilt streams read the new
 * values. DeployNode draws the normal appearance as a bordered rectangle and gets the rollover and
 * down appearances from CreateOverlayAppearanceStream. That stream draws the overlayAppearance
 * form scaled to the box, or a rectangle filled with the interior color when no overlay is set.
 * Both builders share the inherited doubleBuffer for color components.
 */
using System;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Core.Filters;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.NetStandard;

namespace Mivoza.Pdf.Annotations
{
	/// <summary>Represents a (PDF 1.7) redaction annotation.</summary>
	public class PdfRedactionAnnotation : PdfMarkupAnnotation
	{
		/// <summary>
		/// Holds the form built from the RO stream. It is set when an annotation is loaded or
		/// through OverlayAppearance, and while it is non-null the overlay stream draws it instead
		/// of a filled rectangle.
		/// </summary>
		private PdfFormXObject overlayAppearance;

		/// <summary>Initializes a new instance of the PdfRedactionAnnotation class.</summary>
		public PdfRedactionAnnotation()
		{
			DisposeToolbar[PdfNames.Subtype] = PdfNames.Redact;
			// Defaults are a unit rectangle and black border and interior colors, so the
			// DeployNode call below has values to draw.
			DisposeToolbar[PdfNames.Rect] = new PdfCosArray(new double[] { 0.0, 0.0, 1.0, 1.0 });
			DisposeToolbar[PdfNames.C] = new PdfCosArray(new double[] { 0.0, 0.0, 0.0 });
			DisposeToolbar[PdfNames.IC] = new PdfCosArray(new double[] { 0.0, 0.0, 0.0 });

			annotationType = PdfAnnotationType.Redaction;

			DeployNode();
		}

		/// <summary>Initializes a new instance of the PdfRedactionAnnotation class from existing PDF page annotation.</summary>
		///   <param name="dictionary">The stream dictionary of PDF annotation.</param>
		internal PdfRedactionAnnotation(PdfCosDictionary dictionary)
			: base(dictionary)
		{
			annotationType = PdfAnnotationType.Redaction;

			// RO is used only when it is a stream; any other value leaves overlayAppearance null.
			// This constructor does not call DeployNode, so a loaded annotation keeps its existing
			// appearance.
			PdfCosStream roContent = dictionary[PdfNames.RO] as PdfCosStream;

			if (roContent != null)
			{
				overlayAppearance = new PdfFormXObject(roContent);
			}
		}

		/// <summary>Gets or sets redaction annotation overlay color.</summary>
		public PdfRgbColor OverlayInteriorColor
		{
			get
			{
				PdfRgbColor color = null;

				PdfCosArray colorArray = this.DisposeToolbar[PdfNames.IC] as PdfCosArray;

				if (colorArray != null)
				{
					double[] values = colorArray.ReplaceContext();

					// One component is gray and becomes equal RGB channels; for example 0.5 gives
					// (byte)(127.5 + 0.5) = 128 for each channel. With four components only the
					// first three are read as RGB. Any other length returns null.
					switch (values.Length)
					{
						case 1:
							color = new PdfRgbColor((byte)(values[0] * 255 + 0.5), (byte)(values[0] * 255 + 0.5), (byte)(values[0] * 255 + 0.5));
							break;
						case 3:
						case 4:
							color = new PdfRgbColor((byte)(values[0] * 255 + 0.5), (byte)(values[1] * 255 + 0.5), (byte)(values[2] * 255 + 0.5));
							break;
						default:
							break;
					}
				}

				return color;
			}
			set
			{
				// An equal value rewrites nothing. Null removes the IC entry.
				if (OverlayInteriorColor != value)
				{
					if (value != null)
					{
						double[] newValue = value.ShowServer;
						this.DisposeToolbar[PdfNames.IC] = new PdfCosArray(newValue);
					}
					else
					{
						this.DisposeToolbar[PdfNames.IC] = null;
					}

					DeployNode();
				}
			}
		}

		/// <summary>Gets or sets color for border elements.</summary>
		public PdfColor BorderColor
		{
			get
			{
				PdfColor color = null;

				PdfCosArray colorArray = this.DisposeToolbar[PdfNames.C] as PdfCosArray;

				if (colorArray != null)
				{
					double[] values = colorArray.ReplaceContext();

					// The color type follows the component count: 1 gives gray, 3 gives RGB bytes
					// and 4 gives CMYK. For example [1, 0, 0] gives RGB 255, 0, 0.
					switch (values.Length)
					{
						case 1:
							color = new PdfGrayColor(values[0]);
							break;
						case 3:
							color = new PdfRgbColor((byte)(values[0] * 255 + 0.5), (byte)(values[1] * 255 + 0.5), (byte)(values[2] * 255 + 0.5));
							break;
						case 4:
							color = new PdfCmykColor(values[0], values[1], values[2], values[3]);
							break;
						default:
							break;
					}
				}

				return color;
			}
			set
			{
				if (value != null)
				{
					// Only these spaces are accepted, matching the 1, 3 or 4 component counts the
					// getter can read back.
					if (value.ColorSpace.Type != PdfColorSpaceType.Gray && value.ColorSpace.Type != PdfColorSpaceType.Rgb && value.ColorSpace.Type != PdfColorSpaceType.Cmyk)
					{
						throw new ArgumentOutOfRangeException("BorderColor", "BorderColor must be Gray, RGB or CMYK.");
					}

					double[] newValue = value.ShowServer;
					this.DisposeToolbar[PdfNames.C] = new PdfCosArray(newValue);
				}
				else
				{
					this.DisposeToolbar[PdfNames.C] = null;
				}

				// Unlike the other setters, this one rebuilds even when the value is unchanged.
				DeployNode();
			}
		}

		/// <summary>Gets or sets width of border elements. Not less than 0.</summary>
		public double BorderWidth
		{
			get
			{
				// Returns 1 when there is no BS dictionary. Otherwise the /W entry is read, with 1
				// passed along as well.
				double borderWidth = 1;
				PdfCosDictionary borderDictionary = this.DisposeToolbar[PdfNames.BS] as PdfCosDictionary;

				if (borderDictionary != null)
				{
					borderWidth = borderDictionary.DeployNode("/W", 1);
				}

				return borderWidth;
			}
			set
			{
				// Zero is allowed; it makes DeployNode skip both the line width and the stroke.
				if (value < 0)
				{
					throw new ArgumentOutOfRangeException("BorderWidth");
				}

				if (value != BorderWidth)
				{
					PdfCosDictionary borderDictionary = this.DisposeToolbar[PdfNames.BS] as PdfCosDictionary;

					if (borderDictionary == null)
					{
						// A BS dictionary is created only when one is missing, with its S entry
						// set before W is written.
						borderDictionary = new PdfCosDictionary();
						this.DisposeToolbar[PdfNames.BS] = borderDictionary;
						borderDictionary[PdfNames.S] = PdfNames.S;
					}

					borderDictionary[PdfNames.W] = new PdfCosNumber(value);
					DeployNode();
				}
			}
		}

		/// <summary>Gets or sets the form XObject drawn over the redacted area.</summary>
		public PdfFormXObject OverlayAppearance
		{
			get
			{
				return overlayAppearance;
			}
			set
			{
				overlayAppearance = value;

				if (overlayAppearance != null)
				{
					// Storing the form's content stream under RO makes the overlay part of the
					// annotation dictionary.
					this.DisposeToolbar[PdfNames.RO] = overlayAppearance.ContentStreamContainer;
				}
				else
				{
					this.DisposeToolbar[PdfNames.RO] = null;
				}

				// The rollover and down appearances draw the overlay, so they are rebuilt with it.
				DeployNode();
			}
		}

		/// <summary>Gets or sets annotation position and dimensions in default user space.</summary>
		internal override PdfStandardRectangle HideServer
		{
			get
			{
				return base.HideServer;
			}
			set
			{
				// The box and matrix of both appearance streams come from this rectangle, so it is
				// redrawn after each change.
				base.HideServer = value;
				DeployNode();
			}
		}

		internal override void DeployNode()
		{
			PdfCosStream stream = new PdfCosStream();

			stream[PdfNames.Type] = PdfNames.XObject;
			stream[PdfNames.Subtype] = PdfNames.Form;
			stream[PdfNames.FormType] = new PdfCosNumber(1);

			PdfCosArray procSet = new PdfCosArray();
			procSet.Add(PdfNames.PDF);

			PdfCosDictionary resources = new PdfCosDictionary();
			resources[PdfNames.ProcSet] = procSet;

			string initString = "";

			// Opacity is applied only in the range [0, 1). It is stored as an ExtGState named
			// /Opacity, and its gs operator is written first so it applies to everything drawn
			// after it.
			if (Opacity < 1 && Opacity >= 0)
			{
				PdfCosDictionaryContainer graphicStateContainer = new PdfCosDictionaryContainer();
				graphicStateContainer[PdfNames.Type] = PdfNames.ExtGState;
				graphicStateContainer[PdfNames.CA] = new PdfCosNumber(Opacity);
				graphicStateContainer[PdfNames.ca] = new PdfCosNumber(Opacity);

				PdfCosDictionary extGState = new PdfCosDictionary();
				extGState["/Opacity"] = graphicStateContainer;

				resources[PdfNames.ExtGState] = extGState;

				initString = "/Opacity gs\r\n";
			}

			stream[PdfNames.Resources] = resources;

			PdfStandardRectangle rect = HideServer;

			double width = rect.Width;
			double height = rect.Height;
			int rotation = Rotation;
			// Quarter-turn rotations swap the sides. For example, a 100 by 20 rectangle rotated 90
			// gives BBox 0 0 20 100, and the matrix built from the BBox and rotation turns it back
			// onto the page.
			if (rotation == 90 || rotation == -90 || rotation == 270 || rotation == -270)
			{
				width = rect.Height;
				height = rect.Width;
			}

			double[] bbox = { 0, 0, width, height };
			stream[PdfNames.BBox] = new PdfCosArray(bbox);

			double[] matrix = PdfCommandsTreeNode.CreateTransformationMatrix(bbox, rotation);
			stream[PdfNames.Matrix] = new PdfCosArray(matrix);
			stream.InternalStream = new PdfBlockStream();

			PdfAnnotationEncodingWorker.WriteString(stream.InternalStream, initString);

			double borderWidth = BorderWidth;

			// The index selects no painting, f, S or B. Here it only ever reaches 0 or 2, so the
			// border is stroked only when it has a color and a positive width; otherwise the path
			// is left unpainted.
			string[] paintOperators = { "", "f", "S", "B" };

			int paintOperatorIndex = 0;

			if (BorderColor != null && borderWidth > 0)
			{
				// The color components go into doubleBuffer, and the returned count tells
				// WriteColor how many to write. The flag is true here and false for the interior
				// fill in the overlay stream.
				int index = BorderColor.AllocateAspect(doubleBuffer, 0);
				PdfAnnotationEncodingWorker.WriteColor(stream.InternalStream, doubleBuffer, 0, index, true);
				paintOperatorIndex += 2;
			}

			if (borderWidth > 0)
			{
				PdfAnnotationEncodingWorker.WriteNumbers(stream.InternalStream, new double[] { borderWidth });
				PdfAnnotationEncodingWorker.WriteString(stream.InternalStream, "w\n");
			}

			// The rectangle is inset by half the border width so the stroke stays inside the BBox.
			// For example, a 100 by 40 box with width 2 gives re 1 1 98 38.
			PdfAnnotationEncodingWorker.WriteNumbers(stream.InternalStream, new double[] { borderWidth / 2, borderWidth / 2, width - borderWidth, height - borderWidth });
			PdfAnnotationEncodingWorker.WriteString(stream.InternalStream, "re\n");

			PdfAnnotationEncodingWorker.WriteString(stream.InternalStream, paintOperators[paintOperatorIndex] + "\n");

			// The Filter entry declares FlateDecode for the data produced by Filter.QuoteResource.
			stream.InternalStream = Filter.QuoteResource(stream.InternalStream);
			stream[PdfNames.Filter] = PdfNames.FlateDecode;

			PdfCosDictionary ap = new PdfCosDictionary();
			ap[PdfNames.N] = stream;

			PdfCosStream overlayStream = CreateOverlayAppearanceStream();

			// Rollover and down share one overlay stream, while the normal appearance shows only
			// the border.
			ap[PdfNames.R] = overlayStream;
			ap[PdfNames.D] = overlayStream;

			DisposeToolbar[PdfNames.AP] = ap;

			appearance = new PdfAnnotationAppearance(stream);
		}

		internal PdfCosStream CreateOverlayAppearanceStream()
		{
			PdfCosStream stream = new PdfCosStream();

			stream[PdfNames.Type] = PdfNames.XObject;
			stream[PdfNames.Subtype] = PdfNames.Form;
			stream[PdfNames.FormType] = new PdfCosNumber(1);

			PdfCosArray procSet = new PdfCosArray();
			procSet.Add(PdfNames.PDF);

			PdfCosDictionary resources = new PdfCosDictionary();
			resources[PdfNames.ProcSet] = procSet;

			stream[PdfNames.Resources] = resources;

			PdfStandardRectangle rect = HideServer;

			double width = rect.Width;
			double height = rect.Height;
			int rotation = Rotation;
			if (rotation == 90 || rotation == -90 || rotation == 270 || rotation == -270)
			{
				width = rect.Height;
				height = rect.Width;
			}

			double[] bbox = { 0, 0, width, height };
			stream[PdfNames.BBox] = new PdfCosArray(bbox);

			double[] matrix = PdfCommandsTreeNode.CreateTransformationMatrix(bbox, rotation);
			stream[PdfNames.Matrix] = new PdfCosArray(matrix);
			stream.InternalStream = new PdfBlockStream();

			if (overlayAppearance != null)
			{
				PdfCosDictionary xobject = new PdfCosDictionary();
				resources[PdfNames.XObject] = xobject;
				xobject["/OverlayAppearance"] = overlayAppearance.ContentStreamContainer;

				// The overlay is scaled to fill the box. For example, a 200 by 50 box with a 100
				// by 100 overlay writes 2 0 0 0.5 0 0 cm.
				PdfAnnotationEncodingWorker.WriteNumbers(stream.InternalStream, new double[] { width / overlayAppearance.Width, 0, 0, height / overlayAppearance.Height, 0, 0 });
				PdfAnnotationEncodingWorker.WriteString(stream.InternalStream, " cm\n/OverlayAppearance Do");
			}
			else
			{
				// With zero border width the rectangle covers the whole box. It is filled with f
				// in the interior color, or left unpainted when there is no interior color.
				double borderWidth = 0;

				string[] paintOperators = { "", "f", "S", "B" };

				int paintOperatorIndex = 0;

				if (OverlayInteriorColor != null)
				{
					int index = OverlayInteriorColor.AllocateAspect(doubleBuffer, 0);
					PdfAnnotationEncodingWorker.WriteColor(stream.InternalStream, doubleBuffer, 0, index, false);
					paintOperatorIndex++;
				}

				PdfAnnotationEncodingWorker.WriteNumbers(stream.InternalStream, new double[] { borderWidth / 2, borderWidth / 2, width - borderWidth, height - borderWidth });
				PdfAnnotationEncodingWorker.WriteString(stream.InternalStream, "re\n");

				PdfAnnotationEncodingWorker.WriteString(stream.InternalStream, paintOperators[paintOperatorIndex] + "\n");
			}

			stream.InternalStream = Filter.QuoteResource(stream.InternalStream);
			stream[PdfNames.Filter] = PdfNames.FlateDecode;

			return stream;
		}
	}
}
