/*
 * Holds the settings a pattern fill needs as plain get/set properties with no checks: a bounding
 * box, an area, a tile surface, a canvas, a shading, tiling steps, a matrix and an ARGB fill
 * value. GetBboxClippedByPage reads the stored box and returns a capped copy.
 */
using System.ComponentModel;
using Mivoza.Pdf;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Rendering.RenderingSurfaces;


namespace Mivoza.Pdf.Rendering.Core
{
	[EditorBrowsable(EditorBrowsableState.Never)]
	public class GraphicPattern
	{
		private double[] bbox;

		private double[] area;

		private PdfRenderingSurface tile;

		private object canvas;

		private GraphicShading shading;

		private double xStep;

		private double yStep;

		private PdfMatrix matrix;

		private int argbFill;

		internal GraphicPattern()
		{

		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public double[] Bbox
		{
			get
			{
				return bbox;
			}
			set
			{
				bbox = value;
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public double[] Area
		{
			get
			{
				return area;
			}
			set
			{
				area = value;
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public PdfRenderingSurface Tile
		{
			get
			{
				return tile;
			}
			set
			{
				tile = value;
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public object Canvas
		{
			get
			{
				return canvas;
			}
			set
			{
				canvas = value;
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public GraphicShading Shading
		{
			get
			{
				return shading;
			}
			set
			{
				shading = value;
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public double XStep
		{
			get
			{
				return xStep;
			}
			set
			{
				xStep = value;
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public double YStep
		{
			get
			{
				return yStep;
			}
			set
			{
				yStep = value;
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public PdfMatrix Matrix
		{
			get
			{
				return matrix;
			}
			set
			{
				matrix = value;
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public int ArgbFill
		{
			get
			{
				return argbFill;
			}
			set
			{
				argbFill = value;
			}
		}


		[EditorBrowsable(EditorBrowsableState.Never)]
		public double[] GetBboxClippedByPage(PdfStandardRectangle pageBox)
		{
			// Writing into a fresh array leaves the stored Bbox uncapped for other callers.
			double[] bbox = new double[4];
			bbox[0] = this.bbox[0];
			bbox[1] = this.bbox[1];
			bbox[2] = this.bbox[2];
			
			if (bbox[2] > (4.0 * pageBox.URX))
			{
				bbox[2] = (4.0 * pageBox.URX);
			}

			bbox[3] = this.bbox[3];
			
			if (bbox[3] > (4.0 * pageBox.URY))
			{
				bbox[3] = (4.0 * pageBox.URY);
			}

			return bbox;
		}
	}
}
