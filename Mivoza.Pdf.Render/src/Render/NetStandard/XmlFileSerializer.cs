using System;
using System.Collections.Generic;
using Mivoza.Pdf.Rendering.RenderingSurfaces;
using Mivoza.Pdf.Rendering.Core;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Rendering.Core.Fonts;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Core;
using System.ComponentModel;

namespace Mivoza.Pdf.Render.NetStandard
{
	[EditorBrowsable(EditorBrowsableState.Never)]
	internal class XmlFileSerializer : IGraphicRenderer
	{
		private BoundingBox graphicsBounds;
		private PdfRenderingSurface renderModel;
		private DeviceEditor graphicRenderer;
		private Stack<SolutionScope> renderSettings;
		private byte[] colors;
		private bool subscribeActivity;
		private Dictionary<string, string> _capabilities;

		internal XmlFileSerializer(PdfRenderingSurface renderModel, BoundingBox bounds)
		{
			this.graphicRenderer = new DeviceEditor();
			this.renderModel = renderModel;
			this.graphicsBounds = new BoundingBox(bounds.X1, bounds.Y1, bounds.X2, bounds.Y2);
			this.renderSettings = new Stack<SolutionScope>();
			this.colors = new byte[1 << 16];
			_capabilities = new Dictionary<string, string>();
		}

		/// <summary>
		/// Gets capabilities of graphic renderer.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public Dictionary<string, string> Capabilities => _capabilities;

		/// <summary>
		/// Creates 32 bit ARGB rendering surface.
		/// </summary>
		/// <param name="x">The x coordinate of the top left corner of the rendering surface in device pixels.</param>
		/// <param name="y">The y coordinate of the top left corner of the rendering surface in device pixels.</param>
		/// <param name="width">The width of the rendering surface in device pixels.</param>
		/// <param name="height">The height of the rendering surface in device pixels.</param>
		/// <returns>32 bit ARGB rendering surface.</returns>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public PdfRenderingSurface CreatePreferredSurface(int x, int y, int width, int height)
		{
			var bitmap = new int[width * height];
			return CreatePreferredSurface(bitmap, x, y, width, height);
		}

		/// <summary>
		/// Creates 32 bit ARGB rendering surface.
		/// </summary>
		/// <param name="surface">The 32bit bitmap to use as rendering surface.</param>
		/// <param name="x">The x coordinate of the top left corner of the rendering surface in device pixels.</param>
		/// <param name="y">The y coordinate of the top left corner of the rendering surface in device pixels.</param>
		/// <param name="width">The width of the rendering surface in device pixels.</param>
		/// <param name="height">The height of the rendering surface in device pixels.</param>
		/// <returns>32 bit ARGB rendering surface.</returns>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public PdfRenderingSurface CreatePreferredSurface(int[] surface, int x, int y, int width, int height)
		{
			var renderingSurface = new PdfArgbIntRenderingSurface(surface, x, y, width, height);
			return renderingSurface;
		}

		/// <summary>
		/// Initializes graphic rendering library for rendering.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void Init(PdfRenderingSurface renderingSurface, BoundingBox pageImageBox, PdfStandardRectangle pageBox, int rotation, double sx, double sy, bool snapRectanglesToGrid)
		{
			this.subscribeActivity = snapRectanglesToGrid;
		}

		/// <summary>
		/// Releases allocated managed and native resources.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void Release()
		{
		}

		/// <summary>
		/// Calculates and returns bound of specified path as double 4 array using specified parameters.
		/// </summary>
		/// <param name="path">Path to calculate bound.</param>
		/// <param name="gs">Graphic state of the path.</param>
		/// <param name="renderingMatrix">Rendering matrix. Combined Ctm and Base matrix.</param>
		/// <param name="isStroke">True if bounds are calculated for stroke otherwise false.</param>
		/// <returns>Bound of specified path as double 4 array.</returns>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public double[] ComputePathBounds(GraphicPath path, PdfGraphicsState gs, PdfMatrix renderingMatrix, bool isStroke)
		{
			// Curves are flattened to a tolerance of 0.3 device pixels, e.g. a scale of 2 gives
			// 0.15 user units.
			var scale = FileQueue.LoadMenu(renderingMatrix);
			var flatness = 0.3 / scale;

			this.graphicRenderer.DetachBitmap(this.graphicsBounds);
			if (isStroke)
			{
				var lineWidth = gs.LineWidth;
				// A stroke thinner than 0.3 device pixels is widened to exactly one device pixel,
				// so hairlines stay visible; e.g. at scale 4 a width of 0.05 becomes 0.25.
				if ((lineWidth * scale) < 0.3)
					lineWidth = 1 / scale;

				// A dash pattern takes the dashed outline builder; a null or empty pattern means a
				// solid stroke.
				if ((gs.DashPattern != null) && (gs.DashPattern.Length > 0))
					this.graphicRenderer.RebuildContext(path.Start, gs, renderingMatrix, flatness, lineWidth);
				else
					this.graphicRenderer.SplitStore(path.Start, gs, renderingMatrix, flatness, lineWidth);
			}
			else
				this.graphicRenderer.FormatMenuItem(path.Start, renderingMatrix, flatness);

			this.graphicRenderer.OpenTreeNode();

			return this.graphicRenderer.ReplaceBookmark.ToArray();
		}

		/// <summary>
		/// Executes strokePath render command.
		/// </summary>
		/// <param name="node">Render node to render.</param>
		/// <param name="renderingMatrix">Rendering matrix. Combined Ctm and Base matrix.</param>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void StrokePath(PdfRenderNode node, PdfMatrix renderingMatrix)
		{
			var scale = FileQueue.LoadMenu(renderingMatrix);
			var flatness = 0.3 / scale;

			var lineWidth = node.StrokeCtx.LineWidth;
			if ((lineWidth * scale) < 0.3)
				lineWidth = 1 / scale;

			node.StrokeCtx.Flatness = flatness;

			this.graphicRenderer.DetachBitmap(this.graphicsBounds);

			node.StrokeCtx.Ctm = renderingMatrix;
			var strkCtx = new StrokeContext(node.StrokeCtx);
			if ((node.StrokeCtx.DashPattern != null) && (node.StrokeCtx.DashPattern.Length > 0))
				this.graphicRenderer.SearchServer((node.DisplayItem as GraphicPath).Start, strkCtx, renderingMatrix, flatness, lineWidth);
			else
				this.graphicRenderer.RemoveActivator((node.DisplayItem as GraphicPath).Start, strkCtx, renderingMatrix, flatness, lineWidth);

			this.graphicRenderer.OpenTreeNode();

			var strokedRect = this.graphicRenderer.ReplaceBookmark;
			var bbox = strokedRect.ToArray();
			// The group box comes from the full stroked outline before clipping, so a blend or
			// soft-mask group matches the outline and not the visible part.
			BeginGroup(bbox, node.SoftMask, node.BlendMode);

			var rect = BoundingBox.Intersect(strokedRect, this.graphicsBounds);

			// An empty intersection skips painting, but EndGroup still runs so the group push and
			// pop stay balanced.
			if (rect.X1 < rect.X2)
			{
				node.ColorSpace.ConvertToRgb(node.Color, 0, this.colors, 0);
				// Index 3 of the color buffer holds alpha in 0 to 255, e.g. an alpha of 0.5 stores
				// 127.
				this.colors[3] = (byte)(node.Alpha * 255);
				// Gray targets take the converted value in index 0 and the alpha in index 1,
				// overwriting the first two RGB bytes.
				if ((this.renderModel.Type == PdfRenderingSurfaceType.GrayscaleByte)
					|| (this.renderModel.SearchServer == 2))
				{
					this.colors[0] = XmlFileFactory.OpenEmulator(colors, 0);
					this.colors[1] = (byte)(node.Alpha * 255);
				}

				ProjectLayout.LoadMenu(graphicRenderer, PdfFillMode.Nonzero, rect, this.renderModel, this.colors, false);
			}

			EndGroup(node.SoftMask, node.BlendMode);
		}

		/// <summary>
		/// Executes clipStrokePath render command, i.e. realizes stroke of rendering path and uses it as clipping path.
		/// </summary>
		/// <param name="node">Render node to render.</param>
		/// <param name="renderingMatrix">Rendering matrix. Combined Ctm and Base matrix.</param>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void ClipStrokePath(PdfRenderNode node, PdfMatrix renderingMatrix)
		{
			var scale = FileQueue.LoadMenu(renderingMatrix);
			var flatness = 0.3 / scale;

			var lineWidth = node.StrokeCtx.LineWidth;
			if ((lineWidth * scale) < 0.3)
				lineWidth = 1 / scale;

			node.StrokeCtx.Flatness = flatness;

			this.graphicRenderer.DetachBitmap(this.graphicsBounds);

			node.StrokeCtx.Ctm = renderingMatrix;
			var strkCtx = new StrokeContext(node.StrokeCtx);
			if ((node.StrokeCtx.DashPattern != null) && (node.StrokeCtx.DashPattern.Length > 0))
				this.graphicRenderer.SearchServer((node.DisplayItem as GraphicPath).Start, strkCtx, renderingMatrix, flatness, lineWidth);
			else
				this.graphicRenderer.RemoveActivator((node.DisplayItem as GraphicPath).Start, strkCtx, renderingMatrix, flatness, lineWidth);

			this.graphicRenderer.OpenTreeNode();

			// A stroke used as a clip pushes a context holding the stroke mask and the outer
			// surface and bounds; drawing then goes to a new surface the size of the clipped
			// stroke until ApplyClipPath merges it back.
			var newCtx = new SolutionScope();
			this.renderSettings.Push(newCtx);

			BoundingBox strokedRect = this.graphicRenderer.ReplaceBookmark;

			// Intesect bounding box of stroked shape with clipping box and regular bounding box  
			// use bounding box for double buffered context
			strokedRect = BoundingBox.Intersect(strokedRect, this.graphicsBounds);
			newCtx.FormatMenuItem = new SingleChannelRenderingSurface(strokedRect.X1, strokedRect.Y1,
				strokedRect.X2 - strokedRect.X1, strokedRect.Y2 - strokedRect.Y1);

			var ss = this.renderModel.CreateCompatibleSurface(strokedRect.X1, strokedRect.Y1, strokedRect.X2 - strokedRect.X1, strokedRect.Y2 - strokedRect.Y1);

			ProjectLayout.LoadMenu(graphicRenderer, PdfFillMode.Nonzero, strokedRect, newCtx.FormatMenuItem, null, false);

			newCtx.ListWindow = this.graphicsBounds;
			newCtx.DeleteSelection = this.renderModel;
			// Bounds and surface are swapped only after both are saved in the context, so
			// ApplyClipPath can restore the outer state.
			this.graphicsBounds = strokedRect;
			this.renderModel = ss;
		}

		/// <summary>
		/// Executes fill render command.
		/// </summary>
		/// <param name="node">Render node to render.</param>
		/// <param name="renderingMatrix">Rendering matrix. Combined Ctm and Base matrix.</param>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FillPath(PdfRenderNode node, PdfMatrix renderingMatrix)
		{
			var scale = FileQueue.LoadMenu(renderingMatrix);
			var flatness = 0.3 / scale;

			this.graphicRenderer.DetachBitmap(this.graphicsBounds);
			this.graphicRenderer.FormatMenuItem((node.DisplayItem as GraphicPath).Start, renderingMatrix, flatness);

			this.graphicRenderer.OpenTreeNode();

			var filledRect = this.graphicRenderer.ReplaceBookmark;

			var bbox = filledRect.ToArray();
			BeginGroup(bbox, node.SoftMask, node.BlendMode);

			var rect = BoundingBox.Intersect(filledRect, this.graphicsBounds);

			if (rect.X1 < rect.X2)
			{
				// Flag bit 0 marks an inner path, which never takes the coverage calculation.
				bool inerPath = (node.Flags & 1u) == 1u;

				bool calcCoverage = this.graphicRenderer.QuoteActivity
					&& this.subscribeActivity
					&& !inerPath;

				node.ColorSpace.ConvertToRgb(node.Color, 0, this.colors, 0);
				this.colors[3] = (byte)(node.Alpha * 255);

				if ((this.renderModel.Type == PdfRenderingSurfaceType.GrayscaleByte)
					|| (this.renderModel.SearchServer == 2))
				{
					this.colors[0] = XmlFileFactory.OpenEmulator(colors, 0);
					this.colors[1] = (byte)(node.Alpha * 255);
				}

				// Flag bit 1 chooses nonzero winding; without it the fill uses the even-odd rule.
				var fillMode = ((node.Flags & 2u) == 2u) ? PdfFillMode.Nonzero : PdfFillMode.Alternate;
				ProjectLayout.LoadMenu(graphicRenderer, fillMode, rect, this.renderModel, this.colors, calcCoverage);
			}

			EndGroup(node.SoftMask, node.BlendMode);
		}

		/// <summary>
		/// Executes clipPath render node.
		/// </summary>
		/// <param name="node">Render node to render.</param>
		/// <param name="renderingMatrix">Rendering matrix. Combined Ctm and Base matrix.</param>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void ClipPath(PdfRenderNode node, PdfMatrix renderingMatrix)
		{
			var scale = FileQueue.LoadMenu(renderingMatrix);
			var flatness = 0.3 / scale;

			// Nonzero clip paths are flattened against a fixed box of plus or minus 65536 pixels
			// rather than the current bounds, because later paths in the same run grow the clip
			// area by union.
			bool nonZeroWinding = (node.Flags & 1u) == 1u;
			if (nonZeroWinding)
				this.graphicRenderer.DetachBitmap(new BoundingBox(-65536, -65536, 65536, 65536));
			else
				this.graphicRenderer.DetachBitmap(this.graphicsBounds);

			this.graphicRenderer.FormatMenuItem((node.DisplayItem as GraphicPath).Start, renderingMatrix, flatness);
			this.graphicRenderer.OpenTreeNode();

			BoundingBox rect = this.graphicRenderer.ReplaceBookmark;

			SolutionScope ctx = null;
			if (nonZeroWinding)
			{
				// reuse the top double buffered context when it tracks a wind count
				if (this.renderSettings.Count > 0)
				{
					ctx = this.renderSettings.Peek();
					if (ctx.SortNetwork == 0)
						ctx = null;
				}
			}

			// Bits 24 to 31 of the flags hold a wind count; the context stores it plus one so that
			// a stored value of zero can mean a context that tracks no wind count.
			int windCount = (int)((node.Flags >> 24) & 0xFF);

			// An even-odd clip, or a nonzero clip with no reusable context on the stack, always
			// pushes a fresh context and narrows the bounds to the intersection with the path.
			if (((nonZeroWinding == false) || (ctx == null)))
			{
				// allocating double buffered context
				ctx = new SolutionScope();
				this.renderSettings.Push(ctx);

				ctx.SortNetwork = nonZeroWinding ? windCount + 1 : 0;

				// save rendering data
				ctx.ListWindow = this.graphicsBounds;

				// Intesect bounding box of clipping path with rendering bounding box  
				rect = BoundingBox.Intersect(rect, this.graphicsBounds);
				this.graphicsBounds = rect;

				// An empty intersection, or a set QuoteActivity flag, ends an even-odd clip here;
				// the pushed context then holds only the saved bounds, and ApplyClipPath restores
				// them without compositing.
				if ((rect.X1 == rect.X2) || this.graphicRenderer.QuoteActivity)
				{
					if (!nonZeroWinding)
						return;
				}

				ctx.DeleteSelection = this.renderModel;
				ctx.FormatMenuItem = new SingleChannelRenderingSurface(rect.X1, rect.Y1, rect.X2 - rect.X1, rect.Y2 - rect.Y1);

				// use bounding box for double buffered context
				this.renderModel = this.renderModel.CreateCompatibleSurface(rect.X1, rect.Y1, rect.X2 - rect.X1, rect.Y2 - rect.Y1, true);
			}
			else
			{
				// A nonzero clip reuses the top context only when its stored count equals this
				// wind count plus one; any other count pushes a new context.
				if ((ctx == null) || (ctx.SortNetwork != (windCount + 1)))
				{
					// allocating double buffered context
					ctx = new SolutionScope();
					this.renderSettings.Push(ctx);

					ctx.SortNetwork = windCount + 1;
					ctx.DeleteSelection = this.renderModel;
					ctx.ListWindow = this.graphicsBounds;
				}

				// Consecutive nonzero clip paths accumulate by union, and both the mask and the
				// working surface are grown to the joined box instead of being rebuilt.
				rect = BoundingBox.Union(rect, this.graphicsBounds);
				this.graphicsBounds = rect;

				if (ctx.FormatMenuItem == null)
				{
					ctx.FormatMenuItem = new SingleChannelRenderingSurface(rect.X1, rect.Y1, rect.X2 - rect.X1, rect.Y2 - rect.Y1);
					this.renderModel = this.renderModel.CreateCompatibleSurface(rect.X1, rect.Y1, rect.X2 - rect.X1, rect.Y2 - rect.Y1, true);
				}
				else
				{
					ctx.FormatMenuItem.JoinBitmap(rect);
					this.renderModel.JoinBitmap(rect);
				}


				// Intesect bounding box of clipping path with rendering bounding box  
				// use bounding box for double buffered context
				rect = BoundingBox.Intersect(this.graphicRenderer.ReplaceBookmark, ctx.ListWindow);
			}

			var fillMode = ((node.Flags & 2u) == 2u) ? PdfFillMode.Nonzero : PdfFillMode.Alternate;
			ProjectLayout.LoadMenu(graphicRenderer, fillMode, rect, ctx.FormatMenuItem, null, false);
		}

		/// <summary>
		/// Executes ApplyClipPath render node to apply clipping path.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void ApplyClipPath()
		{
			// Pops the context pushed by a clip, a mask or a soft-mask group and restores the
			// outer bounds; the working surface is merged back through the mask only when both the
			// saved surface and the mask exist.
			if (this.renderSettings.Count > 0)
			{
				var ctx = this.renderSettings.Pop();

				// A context with null ListWindow carries nothing to restore, so it is dropped
				// without any merge.
				if (ctx.ListWindow != null)
				{
					this.graphicsBounds = ctx.ListWindow;

					var clip = ctx.FormatMenuItem;
					var savedModel = ctx.DeleteSelection;

					if ((savedModel != null) && (clip != null))
					{
						var disposeModel = this.renderModel;

						PartitionCollection.SplitStore(savedModel, disposeModel, clip);

						this.renderModel = savedModel;
					}
				}
			}
		}

		/// <summary>
		/// Executes FillShading render node.
		/// </summary>
		/// <param name="node">Render node to render.</param>
		/// <param name="renderingMatrix">Rendering matrix. Combined Ctm and Base matrix.</param>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FillShading(PdfRenderNode node, PdfMatrix renderingMatrix)
		{
			var shading = node.DisplayItem as GraphicShading;

			var bb = shading.GetBounds(renderingMatrix);
			var bbox = BoundingBox.Intersect(bb, this.graphicsBounds);
			if (bbox.X1 == bbox.X2)
				return;

			// Flag bit 2 wraps the shading in a group; without it the soft mask and blend mode are
			// not applied.
			bool clipShading = (node.Flags & 4u) == 4u;
			if (clipShading)
				BeginGroup(bbox.ToArray(), node.SoftMask, node.BlendMode);

			PdfRenderingSurface renderingModel = this.renderModel;

			// A shading with alpha below one paints onto a side surface the size of the clipped
			// box, which is then blended onto the page at alpha times 255.
			if (node.Alpha < 1)
				renderingModel = this.renderModel.CreateCompatibleSurface(bbox.X1, bbox.Y1, bbox.X2 - bbox.X1, bbox.Y2 - bbox.Y1);

			if (shading.UseBackground)
			{
				shading.ColorSpace.ConvertToRgb(shading.Background, 0, this.colors, 0);
				// The alpha byte goes right after the three RGB bytes, at index 3.
				this.colors[3] = 255;
				if ((renderingModel.Type == PdfRenderingSurfaceType.GrayscaleByte)
					|| (renderingModel.SearchServer == 2))
				{
					this.colors[0] = XmlFileFactory.OpenEmulator(colors, 0);
					this.colors[1] = 255;
				}

				// The background fills the whole current bounds, not only the shading box, and
				// pixels are addressed relative to the bounds origin.
				for (int y = this.graphicsBounds.Y1; y < this.graphicsBounds.Y2; y++)
				{
					for (int x = this.graphicsBounds.X1; x < this.graphicsBounds.X2; x++)
					{
						renderingModel.SetPixel(x - this.graphicsBounds.X1, y - this.graphicsBounds.Y1, this.colors, 0);
					}
				}
			}

			StubTree.DetachBitmap(shading, renderingMatrix, renderingModel, bbox);
			if (node.Alpha < 1)
				PartitionCollection.LoadMenu(this.renderModel, renderingModel, (int)(node.Alpha * 255), this.colors);

			if (clipShading)
				EndGroup(node.SoftMask, node.BlendMode);
		}

		/// <summary>
		/// Scales image according to image optimization rules.
		/// </summary>
		/// <param name="node">Render node to render.</param>
		/// <param name="renderingMatrix">Rendering matrix. Combined Ctm and Base matrix.</param>
		/// <param name="imageMatrix">Image matrix. Transform from unit box to user space.</param>		
		/// <returns>Scaled image.</returns>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public GraphicImage ScaleImage(PdfRenderNode node, PdfMatrix renderingMatrix, PdfMatrix imageMatrix)
		{
			var img = node.DisplayItem as GraphicImage;

			// An image with a zero-size dimension yields null and is not drawn.
			if ((img.Image.versionPosition == 0) || (img.Image.windowHandle == 0))
				return null;

			// The image surface is copied so that scaling or color conversion never changes the
			// image held by the node.
			img = new GraphicImage((img.Image as ImageRenderingSurface).Copy());

			var mat = imageMatrix;

			var cs = img.Image.ColorSpace;
			var indexedColorSpace = false;

			if (cs.Type == PdfColorSpaceType.Indexed)
				indexedColorSpace = true;

			if ((this.renderModel.ColorSpace.Type != cs.Type) && (indexedColorSpace == false))
			{
				img.ConvertToColorSpace(this.renderModel.ColorSpace);
				cs = img.Image.ColorSpace;
			}

			// we use only rotation an scale parts of rendering matrix for transformation
			int scaleX = (int)Math.Sqrt((mat.M11 * mat.M11) + (mat.M12 * mat.M12));
			int scaleY = (int)Math.Sqrt((mat.M21 * mat.M21) + (mat.M22 * mat.M22));

			// The image is resampled ahead of time only when it shrinks in both directions, and
			// the target size is at least one pixel.
			if (scaleX < img.Image.versionPosition)
			{
				if (scaleY < img.Image.windowHandle)
				{
					if (scaleX < 1)
						scaleX = 1;
					if (scaleY < 1)
						scaleY = 1;

					var bbox = this.renderModel.Bounds;
					img = img.TransformImage(mat, bbox.X1, bbox.Y1, scaleX, scaleY);
				}
			}

			// An indexed image drawn on a gray surface keeps its indexed space; every other
			// mismatch is converted to the surface's color space.
			if (cs.Type != this.renderModel.ColorSpace.Type)
				if ((cs.Type != PdfColorSpaceType.Indexed) || (this.renderModel.ColorSpace.Type != PdfColorSpaceType.Gray))
					img.ConvertToColorSpace(this.renderModel.ColorSpace);

			return img;
		}

		/// <summary>
		/// Renders scaled image using position given by image matrix.
		/// </summary>
		/// <param name="node">Render node to render.</param>
		/// <param name="img">Scaled image.</param>
		/// <param name="renderingMatrix">Rendering matrix. Combined Ctm and Base matrix.</param>
		/// <param name="imageMatrix">Image matrix. Transform from unit box to user space.</param>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void RenderImage(PdfRenderNode node, GraphicImage img, PdfMatrix renderingMatrix, PdfMatrix imageMatrix)
		{
			var bb = renderingMatrix.TransformRectangle(0, 0, 1, 1);
			BeginGroup(bb, node.SoftMask, node.BlendMode);

			ProjectService.ClearImage(img, this.renderModel, this.graphicsBounds, imageMatrix, null, 0, (int)(node.Alpha * 255));
			EndGroup(node.SoftMask, node.BlendMode);
		}

		/// <summary>
		/// Scales clip image mask using snap options to keep image vertical and horizontal edges on pixels edges. 
		/// </summary>
		/// <param name="node">Render node to render.</param>
		/// <param name="renderingMatrix">Rendering matrix. Combined Ctm and Base matrix.</param>
		/// <param name="imageMatrix">Image matrix. Transform from unit box to user space.</param>		
		/// <returns>Scaled image mask.</returns>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public GraphicImage ScaleClipImageMask(PdfRenderNode node, PdfMatrix renderingMatrix, PdfMatrix imageMatrix)
		{
			var img = node.DisplayItem as GraphicImage;

			if ((img.Image.versionPosition == 0) || (img.Image.windowHandle == 0))
				return null;

			img = new GraphicImage((img.Image as ImageRenderingSurface).Copy());

			var mat = imageMatrix;

			var bb = mat.TransformRectangle(0, 0, 1, 1); //expected border
			var rectToFill = BoundingBox.Intersect(new BoundingBox(bb[0], bb[1], bb[2], bb[3]), this.graphicsBounds);

			// we use only rotation an scale parts of rendering matrix for transformation
			int scaleX = (int)Math.Sqrt((mat.M11 * mat.M11) + (mat.M12 * mat.M12));
			int scaleY = (int)Math.Sqrt((mat.M21 * mat.M21) + (mat.M22 * mat.M22));

			if (scaleX < img.Image.versionPosition)
			{
				if (scaleY < img.Image.windowHandle)
				{
					var bbox = this.renderModel.Bounds;
					if (scaleX < 1)
						scaleX = 1;
					if (scaleY < 1)
						scaleY = 1;
					img = img.TransformImage(mat, bbox.X1, bbox.Y1, scaleX, scaleY);
				}
			}

			return img;
		}

		/// <summary>
		/// Executes ClipImageMask render node to clip image mask.
		/// </summary>
		/// <param name="node">Render node to render.</param>
		/// <param name="imgMask">Image mask used for clipping.</param>
		/// <param name="renderingMatrix">Rendering matrix. Combined Ctm and Base matrix.</param>
		/// <param name="imageMatrix">Image matrix. Transform from unit box to user space.</param>		
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void RenderClipImageMask(PdfRenderNode node, GraphicImage imgMask, PdfMatrix renderingMatrix, PdfMatrix imageMatrix)
		{
			var newCtx = new SolutionScope();
			this.renderSettings.Push(newCtx);

			// A null mask still pushes a context with the outer bounds saved and sets empty
			// bounds, so everything drawn before ApplyClipPath is clipped away.
			if (imgMask == null)
			{
				newCtx.ListWindow = this.graphicsBounds;
				newCtx.FormatMenuItem = null;
				newCtx.DeleteSelection = null;

				this.graphicsBounds = new BoundingBox(0, 0, 0, 0);
				return;
			}

			var mat = imageMatrix;

			var bb = mat.TransformRectangle(0, 0, 1, 1); //expected border
			var rectToFill = new BoundingBox(bb[0], bb[1], bb[2], bb[3]);
			rectToFill = BoundingBox.Intersect(rectToFill, this.graphicsBounds);
			newCtx.FormatMenuItem = new SingleChannelRenderingSurface(rectToFill.X1, rectToFill.Y1,
				rectToFill.X2 - rectToFill.X1, rectToFill.Y2 - rectToFill.Y1);

			var afterCtxRenderingModel = this.renderModel.CreateCompatibleSurface(rectToFill.X1,
				rectToFill.Y1, rectToFill.X2 - rectToFill.X1, rectToFill.Y2 - rectToFill.Y1);

			// The mask is drawn at full opacity, 255, into a one-channel surface that later serves
			// as the clip in ApplyClipPath.
			ProjectService.ClearImage(imgMask, newCtx.FormatMenuItem, newCtx.FormatMenuItem.Bounds, imageMatrix, null, 0, 255);

			newCtx.ListWindow = this.graphicsBounds;
			newCtx.DeleteSelection = this.renderModel;
			this.graphicsBounds = rectToFill;
			this.renderModel = afterCtxRenderingModel;
		}

		/// <summary>
		/// Executes ClipImageMask render node to clip image.
		/// </summary>
		/// <param name="node">Render node to render.</param>
		/// <param name="image">Image to render.</param>
		/// <param name="mask">Mask used to clip image.</param>
		/// <param name="renderingMatrix">Rendering matrix. Combined Ctm and Base matrix.</param>
		/// <param name="imageMatrix">Image matrix. Transform from unit box to user space.</param>		
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void RenderImageWithMask(PdfRenderNode node, GraphicImage image, GraphicImage mask, PdfMatrix renderingMatrix, PdfMatrix imageMatrix, PdfMatrix maskMatrix)
		{
			var bb = renderingMatrix.TransformRectangle(0, 0, 1, 1);

			BeginGroup(bb, node.SoftMask, node.BlendMode);

			var renderNode = new PdfRenderNode(node);
			renderNode.Command = PdfRenderCommand.ClipImageMask;
			renderNode.DisplayItem = mask;
			// The mask context is pushed inside the group, and ApplyClipPath pops it before
			// EndGroup, so the order of pushes and pops must match.
			RenderClipImageMask(renderNode, mask, renderingMatrix, maskMatrix);

			RenderImage(node, image, renderingMatrix, imageMatrix);

			// apply mask
			ApplyClipPath();
			EndGroup(node.SoftMask, node.BlendMode);
		}

		/// <summary>
		/// Scales ImageMask image according to image optimization rules.
		/// </summary>
		/// <param name="node">Render node to render.</param>
		/// <param name="renderingMatrix">Rendering matrix. Combined Ctm and Base matrix.</param>
		/// <param name="imageMatrix">Image matrix. Transform from unit box to user space.</param>		
		/// <returns>Scaled image mask.</returns>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public GraphicImage ScaleImageMask(PdfRenderNode node, PdfMatrix renderingMatrix, PdfMatrix imageMatrix)
		{
			var img = node.DisplayItem as GraphicImage;

			if ((img.Image.versionPosition == 0) || (img.Image.windowHandle == 0))
				return null;

			img = new GraphicImage((img.Image as ImageRenderingSurface).Copy());

			var mat = imageMatrix;
			var bb = mat.TransformRectangle(0, 0, 1, 1);

			int scaleX = (int)Math.Sqrt((mat.M11 * mat.M11) + (mat.M12 * mat.M12));
			int scaleY = (int)Math.Sqrt((mat.M21 * mat.M21) + (mat.M22 * mat.M22));

			if (scaleX < img.Image.versionPosition)
			{
				if (scaleY < img.Image.windowHandle)
				{
					var bbox = this.renderModel.Bounds;
					if (scaleX < 1)
						scaleX = 1;
					if (scaleY < 1)
						scaleY = 1;
					img = img.TransformImage(mat, bbox.X1, bbox.Y1, scaleX, scaleY);
				}
			}

			return img;
		}

		/// <summary>
		/// Executes RenderImageMask render node to render image mask with non stroking color.
		/// </summary>
		/// <param name="node">Render node to render.</param>
		/// <param name="img">Image mask to render.</param>
		/// <param name="renderingMatrix">Rendering matrix. Combined Ctm and Base matrix.</param>
		/// <param name="imageMatrix">Image matrix. Transform from unit box to user space.</param>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void RenderImageMask(PdfRenderNode node, GraphicImage img, PdfMatrix renderingMatrix, PdfMatrix imageMatrix)
		{
			if (img == null)
				return;

			var mat = imageMatrix;
			double[] bb = mat.TransformRectangle(0, 0, 1, 1);
			BeginGroup(bb, node.SoftMask, node.BlendMode);

			PdfColorSpace cs = node.ColorSpace;

			cs.ConvertToRgb(node.Color, 0, this.colors, 0);
			this.colors[3] = (byte)(node.Alpha * 255);
			if ((this.renderModel.Type == PdfRenderingSurfaceType.GrayscaleByte)
				|| (this.renderModel.ColorSpace.Type == PdfColorSpaceType.Indexed))
			{
				this.colors[0] = XmlFileFactory.OpenEmulator(colors, 0);
				this.colors[1] = (byte)(node.Alpha * 255);
			}

			ProjectService.ClearImage(img, this.renderModel, this.renderModel.Bounds, imageMatrix, colors, 0, (int)(node.Alpha * 255));

			EndGroup(node.SoftMask, node.BlendMode);
		}

		/// <summary>
		/// Executes coverage calculation render node.
		/// </summary>
		/// <param name="node">Render node to render.</param>
		/// <param name="imageMatrix">Trasformation between rectangle defined by double[4] and device space.</param>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void QuoteActivity(PdfRenderNode node, PdfMatrix imageMatrix)
		{
			var img = node.DisplayItem as GraphicImage;

			if ((img.Image.versionPosition == 0) || (img.Image.windowHandle == 0))
				return;

			var mat = new PdfMatrix(imageMatrix);

			var bbox = mat.TransformRectangle(0, 0, 1, 1);
			BeginGroup(bbox, node.SoftMask, node.BlendMode);

			// we use only rotation an scale parts of rendering matrix for transformation
			int scaleX = (int)Math.Sqrt((mat.M11 * mat.M11) + (mat.M12 * mat.M12));
			int scaleY = (int)Math.Sqrt((mat.M21 * mat.M21) + (mat.M22 * mat.M22));

			if ((scaleX < img.Image.versionPosition) && (scaleY < img.Image.windowHandle))
			{
				var bb = this.renderModel.Bounds;
				if (scaleX < 1)
					scaleX = 1;
				if (scaleY < 1)
					scaleY = 1;
				img = img.TransformImage(mat, bb.X1, bb.Y1, scaleX, scaleY);
			}

			PdfColorSpace cs = node.ColorSpace;

			cs.ConvertToRgb(node.Color, 0, this.colors, 0);
			this.colors[3] = (byte)(node.Alpha * 255);
			if ((this.renderModel.Type == PdfRenderingSurfaceType.GrayscaleByte)
				|| (this.renderModel.ColorSpace.Type == PdfColorSpaceType.Indexed))
			{
				this.colors[0] = XmlFileFactory.OpenEmulator(colors, 0);
				this.colors[1] = (byte)(node.Alpha * 255);
			}

			ProjectService.ClearImage(img, this.renderModel, this.renderModel.Bounds, mat, this.colors, 0, (int)(node.Alpha * 255));
			EndGroup(node.SoftMask, node.BlendMode);
		}

		/// <summary>
		/// Executes BeginPatternTile render command.
		/// </summary>
		/// <param name="node">Render node to render.</param>
		/// <param name="renderingMatrix">Rendering matrix. Combined Ctm and Base matrix.</param>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void BeginPatternTile(PdfRenderNode node, PdfMatrix renderingMatrix)
		{
			var pattern = node.DisplayItem as GraphicPattern;

			// calculate pattern bounding box in rendering matrix space instead of pattern matrix space
			var bbox = pattern.Bbox;
			bbox = renderingMatrix.TransformRectangle(bbox[0], bbox[1], bbox[2], bbox[3]);

			var savedCtx = new SolutionScope();
			this.renderSettings.Push(savedCtx);

			var patternBounds = new BoundingBox(bbox[0], bbox[1], bbox[2], bbox[3]);

			// The tile is drawn on a surface the size of the pattern box in device space;
			// EndPatternTile pops this context and stores the surface as the pattern's tile.
			var patternTile = this.renderModel.CreateCompatibleSurface(patternBounds.X1, patternBounds.Y1,
				patternBounds.X2 - patternBounds.X1, patternBounds.Y2 - patternBounds.Y1);

			savedCtx.ListWindow = this.graphicsBounds;
			savedCtx.DeleteSelection = this.renderModel;
			this.graphicsBounds = patternBounds;
			this.renderModel = patternTile;
		}

		/// <summary>
		/// Executes EndPatternTile render command.
		/// </summary>
		/// <param name="node">Render node to render.</param>
		/// <param name="renderingCache">Rendering cache.</param>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void EndPatternTile(PdfRenderNode node, Dictionary<object, object> renderingCache)
		{
			var pattern = node.DisplayItem as GraphicPattern;

			PdfRenderingSurface result = null;
			if (this.renderSettings.Count > 0)
			{
				var fc = this.renderSettings.Pop();


				this.graphicsBounds = fc.ListWindow;

				result = this.renderModel;
				if (fc.DeleteSelection != null)
					this.renderModel = fc.DeleteSelection;
			}

			// The tile stays null when no context is on the stack, and RenderPattern then draws
			// nothing for this pattern.
			pattern.Tile = result;
			renderingCache[pattern] = result;
		}

		/// <summary>
		/// Executes RenderPattern render node.
		/// </summary>
		/// <param name="node">Render node to render.</param>
		/// <param name="renderingMatrix">Rendering matrix. Combined Ctm and Base matrix.</param>
		/// <param name="renderingCache">Rendering cache.</param>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void RenderPattern(PdfRenderNode node, PdfMatrix renderingMatrix, Dictionary<object, object> renderingCache)
		{
			object[] nodeItem = node.DisplayItem as object[];
			GraphicPath path = nodeItem[0] as GraphicPath;
			GraphicPattern pattern = nodeItem[1] as GraphicPattern;

			if ((pattern == null) || (pattern.Tile == null))
				return;

			var patternTile = pattern.Tile;

			bool innerContents = (node.Flags & 8u) == 8u;

			// The area to fill is taken back into pattern space with the inverted pattern matrix,
			// so the loop counts whole steps; e.g. bounds 0 to 25 with XStep 10 give tile columns
			// 0, 1 and 2.
			double[] bb = ResourceManager.LoadMenu(path.Start, node.CTM, node.StrokeCtx.LineWidth,
				node.StrokeCtx.MiterLimit, innerContents, true);

			var invMat = new PdfMatrix(pattern.Matrix);
			invMat.Invert();

			bb = invMat.TransformRectangle(bb[0], bb[1], bb[2], bb[3]);

			int xStart = (int)Math.Floor(bb[0] / pattern.XStep);
			int yStart = (int)Math.Floor(bb[1] / pattern.YStep);
			int xEnd = (int)Math.Ceiling(bb[2] / pattern.XStep);
			int yEnd = (int)Math.Ceiling(bb[3] / pattern.YStep);

			var resultMatrix = new PdfMatrix(renderingMatrix);
			resultMatrix.Multiply(pattern.Matrix);
			// The translation is set to the tile surface origin, so each tile is placed by its
			// step offset alone.
			resultMatrix.TX = patternTile.X;
			resultMatrix.TY = patternTile.Y;

			int j, i;

			var partBox = new BoundingBox(this.graphicsBounds);
			PdfRenderingSurface tileSurface = patternTile.ShallowClone();
			for (i = yStart; i < yEnd; i++)
			{
				for (j = xStart; j < xEnd; j++)
				{
					partBox.X1 = this.graphicsBounds.X1;
					partBox.Y1 = this.graphicsBounds.Y1;
					partBox.X2 = this.graphicsBounds.X2;
					partBox.Y2 = this.graphicsBounds.Y2;

					var m = PdfMatrix.TranslatedMatrix(j * pattern.XStep, i * pattern.YStep);
					m.Multiply(resultMatrix, true);
					tileSurface.SetLocation((int)m.TX, (int)m.TY);

					// Tiles lying fully outside the current bounds are skipped before compositing.
					if ((tileSurface.Bounds.Y2 < partBox.Y1) || (tileSurface.Bounds.Y1 > partBox.Y2) ||
						(tileSurface.Bounds.X2 < partBox.X1) || (tileSurface.Bounds.X1 > partBox.X2))
						continue;

					// for each tile we intersects it with
					// page rendering surface and the clipping path
					// so we render only visible and clipped parts of the tile
					PartitionCollection.ViewLine(this.renderModel, tileSurface, 255, partBox, this.colors);
				}
			}
		}

		/// <summary>
		/// Executes BeginSoftMask render command.
		/// BeginSoftMask pushes new  context for rendering.
		/// After BeginSoftMask all the rendering proceeds to new soft mask context.
		/// The context is popped on EndSoftMask 
		/// </summary>
		/// <param name="node">Render node to render.</param>
		/// <param name="sx">Horizontal scale of the rendering device.</param>
		/// <param name="sy">Vertical scale of the rendering device.</param>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void BeginSoftMask(PdfRenderNode node, double sx, double sy)
		{
			object[] nodeItem = node.DisplayItem as object[];
			GraphicSoftMask softMask = nodeItem[0] as GraphicSoftMask;
			double[] bbox = nodeItem[1] as double[];
			bbox = new double[4] {
				bbox[0] * sx, bbox[1] * sy, bbox[2] * sx, bbox[3] * sy
			};

			BoundingBox croppedRect = new BoundingBox(bbox[0], bbox[1], bbox[2], bbox[3]);
			croppedRect = BoundingBox.Intersect(croppedRect, graphicsBounds);

			PdfRenderingSurface tr = new NChannelRenderingSurface(croppedRect.X1, croppedRect.Y1,
				croppedRect.X2 - croppedRect.X1, croppedRect.Y2 - croppedRect.Y1, 2);

			// A luminosity mask starts from the backdrop color turned to gray, e.g. a gray of 0.5
			// fills the surface with 128; an alpha mask starts cleared.
			if (softMask.Luminosity)
			{
				PdfColorSpace srcCS = (softMask.Mask.TransparencyGroup as PdfTransparencyGroup).ColorSpace;
				if (srcCS == null)
					srcCS = new PdfGrayColorSpace();

				double[] bc = new double[1];
				XmlFileFactory.OpenTreeNode(srcCS, softMask.BackdropColor, 0, new PdfGrayColorSpace(), bc, 0);
				tr.Clear((int)(bc[0] * 255 + 0.5));
			}

			SolutionScope stc = new SolutionScope();
			renderSettings.Push(stc);

			stc.ListWindow = graphicsBounds;
			stc.DeleteSelection = this.renderModel;

			this.graphicsBounds = croppedRect;
			this.renderModel = tr;
		}

		/// <summary>
		/// Executes EndSoftMask render command.
		/// EndSoftMask pops context for rendering.
		/// </summary>
		/// <param name="node">Render node to render.</param>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void EndSoftMask(PdfRenderNode node)
		{
			GraphicSoftMask softMask = node.DisplayItem as GraphicSoftMask;

			NChannelRenderingSurface s2 = null;
			if (renderSettings.Count > 0)
			{
				SolutionScope padc = renderSettings.Pop();

				s2 = this.renderModel as NChannelRenderingSurface;

				SingleChannelRenderingSurface s1 = new SingleChannelRenderingSurface(s2.X, s2.Y, s2.Width, s2.Height);

				// The two-channel mask surface is interleaved; a luminosity mask reads channel 0
				// and an alpha mask reads channel 1.
				int sampleIndex = softMask.Luminosity ? 0 : 1;
				for (int i = 0; i < s1.Bitmap.Length; i++)
					s1.Bitmap[i] = s2.Bitmap[2 * i + sampleIndex];

				if (softMask.TransferFunction != null)
				{
					// Transfer function results are cached per byte value, so the function runs at
					// most 256 times however large the mask is.
					Dictionary<byte, byte> mem = new Dictionary<byte, byte>();

					byte prevVal = 0;

					PdfFunctions.PdfFunction f = softMask.TransferFunction;
					double[] argIn = new double[1];
					double[] argOut;

					for (int i = 0; i < s1.Bitmap.Length; ++i)
					{
						if (mem.ContainsKey(s1.Bitmap[i]))
							s1.Bitmap[i] = mem[s1.Bitmap[i]];
						else
						{
							prevVal = s1.Bitmap[i];
							argIn[0] = s1.Bitmap[i] / 255.0;
							argOut = f.Calculate(argIn);
							s1.Bitmap[i] = (byte)(argOut[0] * 255 + 0.5);
							mem[prevVal] = s1.Bitmap[i];
						}
					}
				}

				softMask.SoftMaskSurface = s1;

				graphicsBounds = padc.ListWindow;
				renderModel = padc.DeleteSelection;
			}
		}

		/// <summary>
		/// Executes BeginGroup render command.
		/// BeginGroup pushes new context for rendering.
		/// After BeginGroup all the rendering proceeds to new isolated context.
		/// The context is popped on EndGroup 
		/// </summary>
		/// <param name="node">Render node to render.</param>
		/// <param name="sx">Horizontal scale of the rendering device.</param>
		/// <param name="sy">Vertica scale of the rendering device.</param>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void BeginGroup(PdfRenderNode node, double sx, double sy)
		{
			double[] bbox = node.DisplayItem as double[];
			BeginGroup(bbox, node.SoftMask, node.BlendMode, sx, sy);
		}

		/// <summary>
		/// Executes BeginGroup render command.
		/// BeginGroup pushes new context for rendering.
		/// After BeginGroup all the rendering proceeds to new isolated context.
		/// The context is popped on EndGroup 
		/// </summary>
		/// <param name="bbox">Bounding box of the group.</param>
		/// <param name="softMask">Soft mask to use with the group.</param>
		/// <param name="blendMode">Blend mode to use with the group.</param>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void BeginGroup(double[] bbox, GraphicSoftMask softMask, PdfBlendMode blendMode)
		{
			BeginGroup(bbox, softMask, blendMode, 1, 1);
		}

		/// <summary>
		/// Executes BeginGroup render command.
		/// BeginGroup pushes new context for rendering.
		/// After BeginGroup all the rendering proceeds to new isolated context.
		/// The context is popped on EndGroup 
		/// </summary>
		/// <param name="bbox">Bounding box of the group.</param>
		/// <param name="softMask">Soft mask to use with the group.</param>
		/// <param name="blendMode">Blend mode to use with the group.</param>
		/// <param name="sx">Horizontal scale of the rendering device.</param>
		/// <param name="sy">Vertica scale of the rendering device.</param>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void BeginGroup(double[] bbox, GraphicSoftMask softMask, PdfBlendMode blendMode, double sx, double sy)
		{
			// A soft mask pushes its own context first, and the group context for a non-normal
			// blend mode sits on top of it, so EndGroup pops the blend context before the mask
			// context.
			if (softMask != null)
			{
				// pushes new saved context 
				var cm = new SolutionScope();
				this.renderSettings.Push(cm);

				cm.ListWindow = this.graphicsBounds;
				cm.FormatMenuItem = softMask.SoftMaskSurface;
				cm.DeleteSelection = this.renderModel;

				var maskBounds = softMask.SoftMaskSurface.Bounds;
				var renderingSurface = this.renderModel.CreateCompatibleSurface(maskBounds.X1, maskBounds.Y1, maskBounds.X2 - maskBounds.X1, maskBounds.Y2 - maskBounds.Y1);

				this.graphicsBounds = maskBounds;
				this.renderModel = renderingSurface;
			}

			// Normal and Copy blend modes draw straight onto the current surface; only other modes
			// get an isolated surface that EndGroup composites with the blend mode.
			if ((blendMode != PdfBlendMode.Copy) && (blendMode != PdfBlendMode.Normal))
			{
				bbox = new double[] { bbox[0] * sx, bbox[1] * sy, bbox[2] * sx, bbox[3] * sy };
				BoundingBox groupRect = new BoundingBox(bbox[0], bbox[1], bbox[2], bbox[3]);

				// pushes new saved context 
				var cm = new SolutionScope();
				this.renderSettings.Push(cm);

				// Intersect bounding box of group with visible area
				groupRect = BoundingBox.Intersect(groupRect, this.graphicsBounds);

				// use bounding box for tranp. group context
				var renderingModel =
					this.renderModel.CreateCompatibleSurface(groupRect.X1, groupRect.Y1, groupRect.X2 - groupRect.X1, groupRect.Y2 - groupRect.Y1);

				cm.ListWindow = this.graphicsBounds;
				cm.DeleteSelection = this.renderModel;
				this.graphicsBounds = groupRect;
				this.renderModel = renderingModel;
			}
		}

		/// <summary>
		/// Executes EndGroup render command.
		/// EndGroup pops context for rendering.
		/// </summary>
		/// <param name="softMask">Soft mask to use with the group.</param>
		/// <param name="blendMode">Blend mode to use with the group.</param>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void EndGroup(GraphicSoftMask softMask, PdfBlendMode blendMode)
		{
			if ((blendMode != PdfBlendMode.Copy) && (blendMode != PdfBlendMode.Normal))
			{
				PdfRenderingSurface groupContext = null;

				if (this.renderSettings.Count > 0)
				{
					SolutionScope cm = this.renderSettings.Pop();
					groupContext = this.renderModel;
					if (cm.DeleteSelection != null)
					{
						this.graphicsBounds = cm.ListWindow;
						this.renderModel = cm.DeleteSelection;

						PartitionCollection.ClearImage(this.renderModel, groupContext, (int)(groupContext.Alpha * 255 + 0.5), this.colors, blendMode);
					}
				}
			}

			if (softMask != null)
				ApplyClipPath();
		}

		/// <summary>
		/// Executes BeginTransparencyGroup render command.
		/// BeginTransparencyGroup pushes new isolated transparency group context for rendering.
		/// After BeginTransparencyGroup all the rendering proceeds to new isolated context.
		/// The context is popped on EndTransparencyGroup 
		/// </summary>
		/// <param name="node">Render node to render.</param>
		/// <param name="sx">Horizontal scale of the rendering device.</param>
		/// <param name="sy">Vertical scale of the rendering device.</param>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void BeginTransparencyGroup(PdfRenderNode node, double sx, double sy)
		{
			object[] nodeItem = node.DisplayItem as object[];
			PdfTransparencyGroup group = nodeItem[0] as PdfTransparencyGroup;
			double[] bbox = nodeItem[1] as double[];
			bbox = new double[4] {
				bbox[0] * sx, bbox[1] * sy, bbox[2] * sx, bbox[3] * sy
			};
			// pushes new saved context 
			SolutionScope cm = new SolutionScope();
			this.renderSettings.Push(cm);

			// Intersect bounding box of group with visible area
			BoundingBox groupRect = new BoundingBox(bbox[0], bbox[1], bbox[2], bbox[3]);
			groupRect = BoundingBox.Intersect(groupRect, this.graphicsBounds);
			// An empty group box leaves a pushed context with null DeleteSelection, which
			// EndTransparencyGroup pops without restoring or compositing.
			if (groupRect.X1 == groupRect.X2)
				return;

			// use bounding box for tranp. group context
			PdfRenderingSurface ossan = this.renderModel.CreateCompatibleSurface(groupRect.X1, groupRect.Y1,
				groupRect.X2 - groupRect.X1, groupRect.Y2 - groupRect.Y1);
			ossan.IsIsolated = group.Isolated;
			ossan.IsKnockout = group.Knockout;
			// The group's alpha is kept on its surface and applied once when the group is
			// composited back.
			ossan.Alpha = node.Alpha;

			cm.ListWindow = this.graphicsBounds;
			cm.DeleteSelection = this.renderModel;
			this.graphicsBounds = groupRect;
			this.renderModel = ossan;
		}

		/// <summary>
		/// Executes EndTransparencyGroup render command.
		/// EndTransparencyGroup pops context for rendering.
		/// </summary>
		/// <param name="node">Render node to render.</param>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void EndTransparencyGroup(PdfRenderNode node)
		{
			PdfRenderingSurface ossan = null;
			if (this.renderSettings.Count > 0)
			{
				SolutionScope padc = this.renderSettings.Pop();

				ossan = this.renderModel;
				if (padc.DeleteSelection != null)
				{
					this.graphicsBounds = padc.ListWindow;
					this.renderModel = padc.DeleteSelection;

					PartitionCollection.LoadMenu(this.renderModel, ossan, (int)(ossan.Alpha * 255 + 0.5), this.colors);
				}
			}
		}

		/// <summary>
		/// Executes RenderType3Text render node.
		/// </summary>
		/// <param name="node">Render node to render.</param>
		/// <param name="renderingMatrix">Rendering matrix. Combined Ctm and Base matrix.</param>
		public void RenderType3Text(PdfRenderNode node, PdfMatrix renderingMatrix)
		{
			object[] nodeItem = node.DisplayItem as object[];
			List<GlyphDisplayContext> fm = nodeItem[1] as List<GlyphDisplayContext>;
			PdfMatrix m = nodeItem[2] as PdfMatrix;

			if (node.ColorSpace != null)
			{
				node.ColorSpace.ConvertToRgb(node.Color, 0, this.colors, 0);
				this.colors[3] = (byte)(node.Alpha * 255);
				if (this.renderModel.Type == PdfRenderingSurfaceType.GrayscaleByte)
				{
					this.colors[0] = XmlFileFactory.OpenEmulator(colors, 0);
					this.colors[1] = (byte)(node.Alpha * 255);
				}

				// render glyph shapes
				for (int s = 0; s < fm.Count; ++s)
				{

					// The glyph matrix is the font matrix with its origin moved to the glyph
					// position, then taken into device space; the integer part of the origin
					// becomes the blit position x, y.
					PdfMatrix gm = new PdfMatrix(new PdfMatrix(m) { TX = fm[s].X, TY = fm[s].Y });
					gm.Multiply(renderingMatrix, true);
					var x = (int)Math.Floor(gm.TX);
					var y = (int)Math.Floor(gm.TY);
					// The fractional offset is rounded down to fifths of a pixel, e.g. TX 12.73
					// gives x 12 and TX 0.6, so the sub-pixel part takes at most five distinct
					// values.
					gm.TX = ((int)((gm.TX - x) * 5)) / 5.0;
					gm.TY = ((int)((gm.TY - y) * 5)) / 5.0;


					// Glyphs with no cached bitmap are skipped, so a glyph whose BeginType3Glyph
					// and EndType3Glyph pair never ran draws nothing.
					if (fm[s].BitmapGlyph != null)
						PartitionCollection.ChangeTemplate(this.renderModel, fm[s].BitmapGlyph, x, y, this.colors);
				}
			}
		}

		/// <summary>
		/// Executes BeginType3Glyph render command.
		/// </summary>
		/// <param name="node">Render node to render.</param>
		/// <param name="sx">Scale in x direction for the rendering context.</param>
		/// <param name="sy">Scale in y direction for the rendering context.</param>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public int BeginType3Glyph(PdfRenderNode node, double sx, double sy)
		{
			object[] nodeItem = node.DisplayItem as object[];
			PdfStream glyphRenderSource = nodeItem[0] as PdfStream;
			PdfCosDictionaryContainer resource = nodeItem[1] as PdfCosDictionaryContainer;
			PdfMatrix glyphMatrix = nodeItem[2] as PdfMatrix;

			PdfContentStreamContainer container = new PdfContentStreamContainer(resource);

			glyphRenderSource.Position = 0;

			BoundingBox rectangle = this.ComputeGlyphBounds(container, glyphRenderSource.Clone(), glyphMatrix);

			// check if rendering of the glyph failed for some reason(bad resource dictionary)
			// if render operation failed all bounding box values must be set to 0
			if ((rectangle.X1 == 0) && (rectangle.Y1 == 0) && (rectangle.X2 == 0) && (rectangle.Y2 == 0))
			{
				PdfPoint[] pts = new PdfPoint[2]
				{
					new PdfPoint(-22,-22),
					new PdfPoint(22,22)
				};

				node.RenderingMatrix.TransformVectors(pts);
				pts[0].X = pts[0].X * sx;
				pts[0].Y = pts[0].Y * sy;

				pts[1].X = pts[1].X * sx;
				pts[1].Y = pts[1].Y * sy;

				rectangle.X1 = (int)Math.Min(pts[0].X, pts[1].X);
				rectangle.Y1 = (int)Math.Min(pts[0].Y, pts[1].Y);
				rectangle.X2 = (int)Math.Max(pts[0].X, pts[1].X);
				rectangle.Y2 = (int)Math.Max(pts[0].Y, pts[1].Y);

			}
			else
			{
				rectangle.X1 = (int)((rectangle.X1 * sx) - 0.5);
				rectangle.Y1 = (int)((rectangle.Y1 * sy) - 0.5);
				rectangle.X2 = (int)((rectangle.X2 * sx) + 0.5);
				rectangle.Y2 = (int)((rectangle.Y2 * sy) + 0.5);
			}

			// A one-pixel margin on each side guards against antialiased edges being cut off.
			rectangle.X1 = rectangle.X1 - 1;
			rectangle.Y1 = rectangle.Y1 - 1;
			rectangle.X2 = rectangle.X2 + 1;
			rectangle.Y2 = rectangle.Y2 + 1;

			// pushes new saved context 
			SolutionScope cm = new SolutionScope();
			this.renderSettings.Push(cm);

			PdfRenderingSurface type3GlyphContext = new NChannelRenderingSurface(rectangle.X1, rectangle.Y1,
				rectangle.X2 - rectangle.X1, rectangle.Y2 - rectangle.Y1, 2);

			cm.ListWindow = this.graphicsBounds;
			cm.DeleteSelection = this.renderModel;

			this.graphicsBounds = rectangle;
			this.renderModel = type3GlyphContext;

			// Returns the height of the glyph surface in device pixels.
			return (rectangle.Y2 - rectangle.Y1);
		}

		/// <summary>
		/// Executes EndType3Glyph render command.
		/// </summary>
		/// <param name="node">Render node to render.</param>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void EndType3Glyph(PdfRenderNode node)
		{
			NChannelRenderingSurface s2 = null;
			if (this.renderSettings.Count > 0)
			{
				SolutionScope padc = this.renderSettings.Pop();

				graphicsBounds = padc.ListWindow;

				s2 = this.renderModel as NChannelRenderingSurface;
				if (padc.DeleteSelection != null)
					this.renderModel = padc.DeleteSelection;

				SingleChannelRenderingSurface s1 = new SingleChannelRenderingSurface(s2.X, s2.Y, s2.Width, s2.Height);

				// Only channel 1 of the two-channel glyph surface is kept as the glyph mask.
				for (int i = 0; i < s1.Bitmap.Length; i++)
					s1.Bitmap[i] = s2.Bitmap[2 * i + 1];

				// normally it supposed that glyph shape stored in bitmap color
				// so rendering of this shape yield empty bitmap
				(node.DisplayItem as GlyphDisplayContext).BitmapGlyph = s1;
			}
		}

        private BoundingBox ComputeGlyphBounds(PdfContentStreamContainer contents, PdfStream content, PdfMatrix renderingMatrix)
        {
            PaneFactory helper = new PaneFactory(renderingMatrix);
            VectorService csProcessor = new VectorService() { Context = contents };
            // The handlers are detached after parsing so the measuring helper is not kept alive by
            // the processor.
            csProcessor.reasonDisposed += new GroupSerializer(helper.UnregisterStream);
            csProcessor.wrapperDisposed += new Editor(helper.AddStore);
            csProcessor.namesInstance += new BookmarkConverter(helper.UnregisterResource);
            csProcessor.childLock += new SelectionCollection(helper.ReplaceBookmark);
            csProcessor.lastValues += new DiskCollection(helper.QuoteActivity);
            csProcessor.uriLength += new EmulatorTable(helper.DetachBitmap);
            csProcessor.activeAddress += new EmulatorTable(helper.OpenTreeNode);
            csProcessor.generatorID += new EmulatorTable(helper.OpenEmulator);
            csProcessor.currentLine += new NetworkStack(helper.ListWindow);
            csProcessor.childCategory += new ActivatorToken(helper.DeleteSelection);
            csProcessor.firstTimer += new DatabaseLoader(helper.FormatMenuItem);

            csProcessor.ParseContent(content, true, true);

            csProcessor.reasonDisposed -= new GroupSerializer(helper.UnregisterStream);
            csProcessor.wrapperDisposed -= new Editor(helper.AddStore);
            csProcessor.namesInstance -= new BookmarkConverter(helper.UnregisterResource);
            csProcessor.childLock -= new SelectionCollection(helper.ReplaceBookmark);
            csProcessor.lastValues -= new DiskCollection(helper.QuoteActivity);
            csProcessor.uriLength -= new EmulatorTable(helper.DetachBitmap);
            csProcessor.activeAddress -= new EmulatorTable(helper.OpenTreeNode);
            csProcessor.generatorID -= new EmulatorTable(helper.OpenEmulator);
            csProcessor.currentLine -= new NetworkStack(helper.ListWindow);
            csProcessor.childCategory -= new ActivatorToken(helper.DeleteSelection);
            csProcessor.firstTimer -= new DatabaseLoader(helper.FormatMenuItem);

            return helper.ViewLine;
        }
    }
}
