/*
 * Holds a soft mask read from a PDF soft-mask dictionary, together with slots for the surface,
 * bounds and canvas used when it is rendered. SplitControl does the parsing: it wraps the
 * dictionary's G stream as a form XObject, derives the backdrop color, reads whether the subtype
 * is luminosity and builds any transfer function. The surface, bounds and canvas properties are
 * plain storage that SplitControl leaves unset.
 */
namespace Mivoza.Pdf.Rendering.Core
{
	using Mivoza.Pdf;
	using Mivoza.Pdf.Core;
	using Mivoza.Pdf.Core.Cos;
	using Mivoza.Pdf.Graphics;
	using Mivoza.Pdf.PdfFunctions;
	using Mivoza.Pdf.Render.NetStandard;
	using Mivoza.Pdf.Rendering.RenderingSurfaces;

	/// <summary>
	/// Represents soft mask.
	/// </summary>
	[global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
	public class GraphicSoftMask
	{
		private PdfFormXObject xobject;
		private bool luminosity;
		/// <summary>
		/// Backdrop components, either read from BC or left as zeros.
		/// </summary>
		private double[] backdropColor;
		private PdfRenderingSurface softMaskSurface;
		private BoundingBox softMaskBounds;
		private object canvas;
		private int[] bounds;
		private PdfFunction transferFunction;

		[global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
		public PdfFormXObject Mask
		{
			get
			{
				return this.xobject;
			}
			set
			{
				this.xobject = value;
			}
		}

		[global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
		public bool Luminosity
		{
			get
			{
				return this.luminosity;
			}
			set
			{
				this.luminosity = value;
			}
		}

		[global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
		public double[] BackdropColor
		{
			get
			{
				return this.backdropColor;
			}
			set
			{
				this.backdropColor = value;
			}
		}

		[global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
		public PdfRenderingSurface SoftMaskSurface
		{
			get
			{
				return this.softMaskSurface;
			}
			set
			{
				this.softMaskSurface = value;
			}
		}

		[global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
		public BoundingBox SoftMaskBounds
		{
			get
			{
				return this.softMaskBounds;
			}
			set
			{
				this.softMaskBounds = value;
			}
		}

		[global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
		public object Canvas
		{
			get
			{
				return this.canvas;
			}
			set
			{
				this.canvas = value;
			}
		}

		[global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
		public int[] Bounds
		{
			get
			{
				return this.bounds;
			}
			set
			{
				this.bounds = value;
			}
		}

		[global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
		public PdfFunction TransferFunction
		{
			get
			{
				return this.transferFunction;
			}
			set
			{
				this.transferFunction = value;
			}
		}

		/// <summary>
		/// Returns null when the G entry is missing or is not a stream, so in that case no mask
		/// object exists at all.
		/// </summary>
		internal static GraphicSoftMask SplitControl(PdfCosDictionary aDictionary)
		{
			GraphicSoftMask result = null;
			PdfCosStream maskStream = aDictionary[PdfNames.G] as PdfCosStream;

			if (maskStream != null)
			{
				result = new GraphicSoftMask();
				result.Mask = new PdfFormXObject(maskStream);

				PdfTransparencyGroup tg = result.Mask.TransparencyGroup as PdfTransparencyGroup;
				// The color space matters only for the length of the default backdrop. Gray is
				// used unless the transparency group names its own color space.
				PdfColorSpace cs = new PdfGrayColorSpace();

				if (tg != null && tg.ColorSpace != null)
				{
					cs = tg.ColorSpace;
				}

				PdfCosArray bc = aDictionary[PdfNames.BC] as PdfCosArray;

				if (bc != null)
				{
					result.BackdropColor = CosArrayReader.ToDoubleArray(bc);
				}
				else
				{
					// Without BC, the backdrop is all zeros with one entry per component; for
					// example, a group whose space has three components gives {0, 0, 0}.
					result.BackdropColor = new double[cs.ColorComponentCount];
				}

				// The comparison includes the leading slash of the name text, and any other
				// subtype, or none, leaves Luminosity false.
				result.Luminosity = aDictionary.GetKeyValueAsString(PdfNames.S, "") == "/Luminosity";

				PdfCosDictionary f = aDictionary[PdfNames.TR] as PdfCosDictionary;

				// Only a dictionary-valued TR becomes a function; any other TR value leaves
				// TransferFunction null.
				if (f != null)
				{
					result.TransferFunction = PdfFunction.CreateFromCosFunction(f);
				}
			}

			return result;
		}
	}
}
