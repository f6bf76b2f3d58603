/*
 * Accumulates the device-space bounding box of the content drawn on a page. Each drawing call
 * combines the graphics state's CTM with the page CTM, computes bounds and unions them into
 * boundingBox. Stroke and Fill measure the path through ResourceManager.LoadMenu and differ only
 * in its fifth argument, while images, forms and text contribute the transformed unit square.
 * Clipping, shading, transparency groups and ExtGState calls do nothing.
 */
namespace Mivoza.Pdf.Render.NetStandard
{
	using Mivoza.Pdf.Core.Cos;
	using Mivoza.Pdf.Graphics;
	using Mivoza.Pdf.Rendering.Core;
	using Mivoza.Pdf.Rendering;

	/// <summary>
	/// A class that computes the bounding box of the content drawn on a page.
	/// </summary>
	internal class PaneFactory
	{
		/// <summary>
		/// Begins as an empty-constructed BoundingBox and only grows through Union; the setter lets
		/// a caller replace it.
		/// </summary>
		private BoundingBox boundingBox;
		private PdfMatrix pageCtm;


		/// <summary>
		/// Initializes new instance of PaneFactory class.
		/// </summary>
		internal PaneFactory(PdfMatrix pageCtm)
		{
			this.pageCtm = pageCtm;
			boundingBox = new BoundingBox();
		}

		internal BoundingBox BoundingBox
		{
			get
			{
				return boundingBox;
			}
			set
			{
				boundingBox = value;
			}
		}

		internal void Stroke(GraphicPath path, PdfGraphicsState state)
		{
			PdfMatrix resultingMatrix = new PdfMatrix(state.CTM);
			resultingMatrix.Multiply(pageCtm, true);

			// The four returned values are passed to the BoundingBox constructor in order.
			double[] bounds = ResourceManager.LoadMenu(path.Start, resultingMatrix, state.LineWidth, state.MiterLimit, true, false);
			BoundingBox newBounds = new BoundingBox(bounds[0], bounds[1], bounds[2], bounds[3]);

			boundingBox = BoundingBox.Union(boundingBox, newBounds);
		}

		internal void Fill(GraphicPath path, PdfGraphicsState state, PdfFillMode fillMode, bool isShading)
		{
			PdfMatrix resultingMatrix = new PdfMatrix(state.CTM);
			resultingMatrix.Multiply(pageCtm, true);

			double[] bounds = ResourceManager.LoadMenu(path.Start, resultingMatrix, state.LineWidth, state.MiterLimit, false, false);
			BoundingBox newBounds = new BoundingBox(bounds[0], bounds[1], bounds[2], bounds[3]);

			boundingBox = BoundingBox.Union(boundingBox, newBounds);
		}

		/// <summary>
		/// Clips do not narrow the box, which stays the union of everything drawn.
		/// </summary>
		internal void ClipPath(GraphicPath path, PdfGraphicsState state, PdfFillMode fillMode, bool isShading)
		{
		}

		internal void ClipPath()
		{
		}

		internal void Shade(GraphicShading shading, PdfGraphicsState state)
		{
		}

		internal void DrawImage(GraphicImage image, PdfGraphicsState state)
		{
			PdfMatrix resultingMatrix = new PdfMatrix(state.CTM);
			resultingMatrix.Multiply(pageCtm, true);

			// Images are painted into the unit square of their user space, so the transformed
			// square is their footprint on the page.
			double[] bounds = resultingMatrix.TransformRectangle(0, 0, 1, 1);
			BoundingBox newBounds = new BoundingBox(bounds[0], bounds[1], bounds[2], bounds[3]);

			boundingBox = BoundingBox.Union(boundingBox, newBounds);
		}

		internal void DrawForm(GraphicImage image, PdfGraphicsState state)
		{
			PdfMatrix resultingMatrix = new PdfMatrix(state.CTM);
			resultingMatrix.Multiply(pageCtm, true);

			double[] bounds = resultingMatrix.TransformRectangle(0, 0, 1, 1);
			BoundingBox newBounds = new BoundingBox(bounds[0], bounds[1], bounds[2], bounds[3]);

			boundingBox = BoundingBox.Union(boundingBox, newBounds);
		}

		internal void DrawText(GraphicImage image, PdfGraphicsState state)
		{
			PdfMatrix resultingMatrix = new PdfMatrix(state.CTM);
			resultingMatrix.Multiply(pageCtm, true);

			double[] bounds = resultingMatrix.TransformRectangle(0, 0, 1, 1);
			BoundingBox newBounds = new BoundingBox(bounds[0], bounds[1], bounds[2], bounds[3]);

			boundingBox = BoundingBox.Union(boundingBox, newBounds);
		}

		/// <summary>
		/// Transparency groups and graphics state changes leave the box unchanged.
		/// </summary>
		internal void BeginTransparencyGroup(PdfCosStream group, PdfGraphicsState initialState)
		{
		}

		internal void EndTransparencyGroup(PdfCosDictionary group, PdfRenderingGraphicsState state, bool isolated)
		{
		}

		internal void ApplyExtGState(PdfRenderingGraphicsState state)
		{
		}
	}
}
