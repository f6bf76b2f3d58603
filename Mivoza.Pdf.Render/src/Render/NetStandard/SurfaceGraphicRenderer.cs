/*
 * Draws PDF render nodes (paths, clips, images, shadings, patterns, soft masks and transparency
 * groups) onto a pixel rendering surface through a SurfaceCanvas. Init must run before any drawing
 * call, because it binds the surface, creates the canvas and scratch color buffer, and builds
 * deviceMatrix from the rendering matrix and the sx, sy scale. Drawing calls set the node CTM on
 * the current canvas, whose base matrix is deviceMatrix. Pattern tiles, soft masks and
 * transparency groups push the current surface and canvas onto two parallel stacks and redirect
 * drawing to an offscreen surface. The matching End call pops both stacks and reloads deviceMatrix
 * from the restored canvas's BaseMatrix. Soft mask surfaces pass from BeginSoftMask to EndSoftMask
 * and SetSoftMask through the options dictionary when one was supplied, and otherwise through
 * fields on the GraphicSoftMask itself.
 */
using System.ComponentModel;
using System.Collections.Generic;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Rendering.Core;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Rendering.RenderingSurfaces;

namespace Mivoza.Pdf.Render.NetStandard
{
	internal class SurfaceGraphicRenderer : IGraphicRenderer
	{
		/// <summary>
		/// Returns the same dictionary instance the constructor filled, so entries a caller adds or
		/// removes change this renderer's capabilities.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public Dictionary<string, string> Capabilities =>
			m_Capabilities;

		/// <summary>
		/// Dictionary given to the constructor and keyed by GraphicSoftMask. Between BeginSoftMask
		/// and EndSoftMask it holds an object array of surface and bounds, and afterwards the
		/// converted mask surface. When it is null, the mask object carries these values itself.
		/// </summary>
		private Dictionary<object, object> options;

		private int rotation;

		private double scaleX;

		private double scaleY;

		/// <summary>
		/// Page rectangle from Init; BeginPatternTile uses it to clip pattern boxes whose
		/// transformed upper-right corner lies beyond the page.
		/// </summary>
		private PdfStandardRectangle pageBox;

		/// <summary>
		/// Current drawing target. It is replaced while a pattern tile, soft mask or transparency
		/// group is open, and put back by the matching End call.
		/// </summary>
		private SurfaceCanvas canvas;

		private PdfRenderingSurface surface;

		/// <summary>
		/// Pushed together with surfaceStack in every Begin method and popped together in the
		/// matching End. Calls must stay balanced, since Stack.Pop throws InvalidOperationException
		/// when the stack is empty.
		/// </summary>
		private Stack<SurfaceCanvas> canvasStack;

		private Stack<PdfRenderingSurface> surfaceStack;

		/// <summary>
		/// User-to-device matrix for the current target. For offscreen targets its translation is
		/// shifted so the target's corner sits at 0,0.
		/// </summary>
		private PdfMatrix deviceMatrix;

		private PdfMatrix baseDeviceMatrix;

		/// <summary>
		/// Shared scratch buffer that is overwritten by every stroke, fill and image-mask call. The
		/// code here reads bytes 0 to 2 as RGB and writes byte 3 as alpha.
		/// </summary>
		private byte[] colorBuffer;

		/// <summary>
		/// When set, FillPath tests whether the path is a rectangle whose edges stay axis-aligned
		/// in device space, and passes the result to canvas.FillPath.
		/// </summary>
		private bool snapRectanglesToGrid;

		private Dictionary<string, string> m_Capabilities;

		/// <summary>
		/// The argument becomes options and may be null, which switches soft mask bookkeeping to
		/// the mask objects. The stacks are created here, but the canvas and color buffer are
		/// created only by Init.
		/// </summary>
		internal SurfaceGraphicRenderer(Dictionary<object, object> lastVariable)
		{
			m_Capabilities = new Dictionary<string, string>();
			m_Capabilities["Quadrifoglio"] = "true";
			canvasStack = new Stack<SurfaceCanvas>();
			surfaceStack = new Stack<PdfRenderingSurface>();
			this.options = lastVariable;
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public PdfMatrix GetRenderingMatrix(double llx, double lly, double urx, double ury, int rotation)
		{
			double scalingX = 1.0;
			double scalingY = 1.0;
			PdfMatrix matrix = new PdfMatrix();
			switch (rotation)
			{
			case -270:
			case 90:
				matrix.Rotate(90.0);
				matrix.Scale(scalingX, 0.0 - scalingY);
				matrix.Translate(0.0 - llx, 0.0 - lly);
				break;
			case 0:
				matrix.Translate(0.0 - llx, 0.0 - ury);
				matrix.Multiply(PdfMatrix.ScaledMatrix(scalingX, 0.0 - scalingY), true);
				break;
			case -90:
			case 270:
				matrix.Rotate(-90.0);
				matrix.Scale(scalingX, 0.0 - scalingY);
				matrix.Translate(0.0 - urx, 0.0 - ury);
				break;
			case -180:
			case 180:
				matrix.Scale(0.0 - scalingX, scalingY);
				matrix.Translate(0.0 - urx, 0.0 - lly);
				break;
			}
			return matrix;
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public PdfRenderingSurface CreatePreferredSurface(int x, int y, int width, int height)
		{
			int[] surface = new int[width * height];
			return CreatePreferredSurface(surface, x, y, width, height);
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public PdfRenderingSurface CreatePreferredSurface(int[] surface, int x, int y, int width, int height)
		{
			return new PdfArgbIntRenderingSurface(width, height);
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void Init(PdfRenderingSurface renderingSurface, PdfMatrix renderingMatrix, BoundingBox pageImageBounds, PdfStandardRectangle pageBox, int rotation, double sx, double sy, bool snapRectanglesToGrid)
		{
			surface = renderingSurface;
			canvas = new SurfaceCanvas(renderingSurface);
			canvas.ClipRect(renderingSurface.Bounds.X1, renderingSurface.Bounds.Y1, renderingSurface.Bounds.Width, renderingSurface.Bounds.Height);
			deviceMatrix = new PdfMatrix(renderingMatrix);
			deviceMatrix.Multiply(PdfMatrix.ScaledMatrix(sx, sy), true);
			// Keep an unchanged copy of the base matrix. Pattern tiles and transparency groups
			// reuse it while deviceMatrix is replaced for nested surfaces.
			baseDeviceMatrix = new PdfMatrix(deviceMatrix);
			canvas.SetBaseMatrix(deviceMatrix);
			canvas.SetPatternMatrix(baseDeviceMatrix);
			this.snapRectanglesToGrid = snapRectanglesToGrid;
			this.rotation = rotation;
			this.pageBox = pageBox;
			scaleX = sx;
			scaleY = sy;
			// Allocated once per Init and reused by every later color conversion in this renderer.
			colorBuffer = new byte[65536];
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void Release()
		{
			surface.ChangePlugin();
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void SaveGraphicsState(PdfRenderNode node, PdfMatrix renderingMatrix)
		{
			canvas.SaveState(node.DisplayItem as string);
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void RestoreGraphicsState(PdfRenderNode node, PdfMatrix renderingMatrix)
		{
			canvas.RestoreState(node.DisplayItem as string);
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void SetBlendMode(PdfRenderNode node)
		{
			canvas.SetBlendMode(node.BlendMode);
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public double[] ComputePathBounds(GraphicPath path, PdfGraphicsState gs, PdfMatrix renderingMatrix, bool isStroke)
		{
			return null;
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void StrokePath(PdfRenderNode node, PdfMatrix renderingMatrix)
		{
			node.ColorSpace.ConvertToRgb(node.Color, 0, colorBuffer, 0);
			colorBuffer[3] = (byte)(node.Alpha * 255.0);
			canvas.SetMatrix(node.CTM);
			canvas.StrokePath(node.DisplayItem as GraphicPath, node.StrokeCtx, (node.Flags & 1) == 1, colorBuffer);
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void ClipStrokePath(PdfRenderNode node, PdfMatrix renderingMatrix)
		{
			canvas.SetMatrix(node.CTM);
			canvas.ClipPath(node.DisplayItem as GraphicPath, node.StrokeCtx, PdfFillMode.Nonzero, false);
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FillPath(PdfRenderNode node, PdfMatrix renderingMatrix)
		{
			node.ColorSpace.ConvertToRgb(node.Color, 0, colorBuffer, 0);
			colorBuffer[3] = (byte)(node.Alpha * 255.0);
			bool v = false;
			if (snapRectanglesToGrid)
			{
				double minX = 0.0;
				double minY = 0.0;
				double maxX = 0.0;
				double maxY = 0.0;
				v = TryGetRectangleBounds(node.DisplayItem as GraphicPath, out minX, out minY, out maxX, out maxY);
				if (v)
				{
					// Overwrites the parameter with deviceMatrix combined with the node CTM so the
					// rectangle corners can be tested in device pixels; the canvas itself still
					// receives only node.CTM.
					renderingMatrix = new PdfMatrix(deviceMatrix);
					renderingMatrix.Multiply(node.CTM);
					PdfPoint p1 = renderingMatrix.TransformPoint(minX, minY);
					PdfPoint p2 = renderingMatrix.TransformPoint(minX, maxY);
					PdfPoint p3 = renderingMatrix.TransformPoint(maxX, maxY);
					PdfPoint p4 = renderingMatrix.TransformPoint(maxX, minY);
					// p1 to p2 is the rectangle's left edge and p2 to p3 its top edge, compared
					// with exact equality. With no rotation, the second test holds (equal X, then
					// equal Y); a 90 degree turn satisfies the first; a 45 degree turn satisfies
					// neither, so the fill is drawn unsnapped.
					v = (p1.Y == p2.Y && p2.X == p3.X) || (p1.X == p2.X && p2.Y == p3.Y);
				}
			}
			canvas.SetMatrix(node.CTM);
			canvas.FillPath(node.DisplayItem as GraphicPath, ((node.Flags & 2) == 2) ? PdfFillMode.EvenOdd : PdfFillMode.Nonzero, v, colorBuffer);
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void ClipPath(PdfRenderNode node, PdfMatrix renderingMatrix)
		{
			byte evenOdd = (byte)(node.Flags & 1);
			double minX = 0.0;
			double minY = 0.0;
			double maxX = 0.0;
			double maxY = 0.0;
			bool v = false;
			if (evenOdd == 0)
			{
				v = TryGetRectangleBounds(node.DisplayItem as GraphicPath, out minX, out minY, out maxX, out maxY);
			}
			if (v)
			{
				renderingMatrix = new PdfMatrix(deviceMatrix);
				renderingMatrix.Multiply(node.CTM);
				PdfPoint p1 = renderingMatrix.TransformPoint(minX, minY);
				PdfPoint p2 = renderingMatrix.TransformPoint(minX, maxY);
				PdfPoint p3 = renderingMatrix.TransformPoint(maxX, maxY);
				PdfPoint p4 = renderingMatrix.TransformPoint(maxX, minY);
				// Only the left edge is tested, with tolerances of 1E-05 in x and 0.0001 in y, so
				// small floating error from the matrices still counts as axis-aligned.
				v = (System.Math.Abs(p1.X - p2.X) < 1E-05 || System.Math.Abs(p1.Y - p2.Y) < 0.0001);
				if (v)
				{
					// The min and max over all four transformed corners give the device rectangle
					// whatever the rotation or flip.
					minX = System.Math.Min(System.Math.Min(p1.X, p2.X), System.Math.Min(p3.X, p4.X));
					minY = System.Math.Min(System.Math.Min(p1.Y, p2.Y), System.Math.Min(p3.Y, p4.Y));
					maxX = System.Math.Max(System.Math.Max(p1.X, p2.X), System.Math.Max(p3.X, p4.X));
					maxY = System.Math.Max(System.Math.Max(p1.Y, p2.Y), System.Math.Max(p3.Y, p4.Y));
				}
			}
			if (v)
			{
				// Rounds by adding 0.5 and truncating toward zero, and a zero size is raised to 1
				// so a thin clip keeps one pixel. Example: minX 10.2 and maxX 10.4 give (int)0.7 =
				// 0, raised to 1, at x = (int)10.7 = 10.
				int x = (int)(maxX - minX + 0.5);
				if (x == 0)
				{
					x = 1;
				}
				int y = (int)(maxY - minY + 0.5);
				if (y == 0)
				{
					y = 1;
				}
				canvas.ClipRect((int)(minX + 0.5), (int)(minY + 0.5), x, y);
			}
			else
			{
				canvas.SetMatrix(node.CTM);
				canvas.ClipPath(node.DisplayItem as GraphicPath, null, ((node.Flags & 2) == 2) ? PdfFillMode.EvenOdd : PdfFillMode.Nonzero, evenOdd != 0);
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void ApplyClipPath()
		{
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FillShading(PdfRenderNode node, PdfMatrix renderingMatrix)
		{
			GraphicShading shading = node.DisplayItem as GraphicShading;
			if (shading.ColorSpace == null)
			{
				return;
			}
			// Maps shading space to device pixels: deviceMatrix combined with the shading's own
			// CTM.
			PdfMatrix shadingMatrix = new PdfMatrix(deviceMatrix);
			shadingMatrix.Multiply(shading.CTM);
			int ax = 0;
			int ay = 0;
			int x = 0;
			int y = 0;
			canvas.GetClipBounds(ref ax, ref ay, ref x, ref y);
			if (x == 0 || y == 0)
			{
				return;
			}
			BoundingBox pageImageBounds = new BoundingBox(ax, ay, ax + x, ay + y);
			byte[] background = null;
			// With a background, the offscreen surface is later cleared to that color at full
			// opacity before the shading is drawn over it.
			if (shading.UseBackground)
			{
				background = new byte[3];
				shading.ColorSpace.ConvertToRgb(shading.Background, 0, background, 0);
			}
			// The Bbox narrows the area only when it is well ordered (x0 < x2 and y0 < y2);
			// otherwise the whole clip area is rendered.
			if (shading.Bbox[0] < shading.Bbox[2] && shading.Bbox[1] < shading.Bbox[3])
			{
				double[] bbroxTC = shadingMatrix.TransformRectangle(shading.Bbox[0], shading.Bbox[1], shading.Bbox[2], shading.Bbox[3]);
				BoundingBox bb = new BoundingBox(bbroxTC[0], bbroxTC[1], bbroxTC[2], bbroxTC[3]);
				pageImageBounds = BoundingBox.Intersect(pageImageBounds, bb);
				if (pageImageBounds.Width == 0 || pageImageBounds.Height == 0)
				{
					return;
				}
			}
			// Shifts device coordinates so the visible area starts at 0,0. Example: bounds
			// (100,50)-(300,150) give a drawbox of (0,0)-(200,100), sizing the offscreen surface
			// at 200 by 100.
			PdfMatrix translateMatrix = PdfMatrix.TranslatedMatrix(-pageImageBounds.X1, -pageImageBounds.Y1);
			double[] rec = translateMatrix.TransformRectangle(pageImageBounds.X1, pageImageBounds.Y1, pageImageBounds.X2, pageImageBounds.Y2);
			BoundingBox drawbox = new BoundingBox(rec[0], rec[1], rec[2], rec[3]);
			PdfRenderingSurface portioner = null;
			bool be8Bit = false;
			// Gray targets get an RGBA byte surface, strip or whole, so the shading renderers can
			// write color; be8Bit marks that GenerateDomain must convert it before drawing. Other
			// targets get a compatible surface.
			if (surface is PdfGray8StripRenderingSurface || surface is GrayAlphaStripRenderingSurface)
			{
				be8Bit = true;
				portioner = new PdfRgbaStripRenderingSurface<byte>(0, 0, drawbox.Width, drawbox.Height);
			}
			else if (surface is PdfGray8RenderingSurface || surface is GrayAlphaRenderingSurface)
			{
				be8Bit = true;
				portioner = new PdfRgbaByteRenderingSurface(0, 0, drawbox.Width, drawbox.Height);
			}
			else
			{
				portioner = surface.CreateCompatibleSurface(0, 0, drawbox.Width, drawbox.Height);
			}
			// After this step translateMatrix combines the origin shift with shadingMatrix, taking
			// shading space straight to offscreen pixels.
			translateMatrix.Multiply(shadingMatrix);
			if (background != null)
			{
				portioner.Clear(background[0], background[1], background[2], byte.MaxValue);
			}
			// The ShadingType key defaults to 0 when absent. Values 1 to 5 pick the function,
			// axial, radial, free-form and lattice mesh renderers; other values leave the
			// offscreen surface as cleared, which is still drawn.
			int shadingType = (int)shading.CosShading.GetKeyValueAsNumber(PdfNames.ShadingType, 0.0);
			// Strip surfaces need the typed overloads, chosen by pixel element type int or byte.
			// Alpha is passed as node.Alpha*255 rounded, so 0.5 becomes 128.
			if (portioner is PdfStripRenderingSurface<int> || portioner is PdfStripRenderingSurface<byte>)
			{
				switch (shadingType)
				{
				case 1:
					if (portioner is PdfStripRenderingSurface<int>)
					{
						ShadingRenderer.RenderFunctionShading(shading, portioner as PdfStripRenderingSurface<int>, translateMatrix, (int)(node.Alpha * 255.0 + 0.5));
					}
					else
					{
						ShadingRenderer.RenderFunctionShading(shading, portioner as PdfStripRenderingSurface<byte>, translateMatrix, (int)(node.Alpha * 255.0 + 0.5));
					}
					break;
				case 2:
					if (portioner is PdfStripRenderingSurface<int>)
					{
						ShadingRenderer.RenderAxialShading(shading, portioner as PdfStripRenderingSurface<int>, translateMatrix, (int)(node.Alpha * 255.0 + 0.5));
					}
					else
					{
						ShadingRenderer.RenderAxialShading(shading, portioner as PdfStripRenderingSurface<byte>, translateMatrix, (int)(node.Alpha * 255.0 + 0.5));
					}
					break;
				case 3:
					if (portioner is PdfStripRenderingSurface<int>)
					{
						ShadingRenderer.RenderRadialShading(shading, portioner as PdfStripRenderingSurface<int>, translateMatrix, (int)(node.Alpha * 255.0 + 0.5));
					}
					else
					{
						ShadingRenderer.RenderRadialShading(shading, portioner as PdfStripRenderingSurface<byte>, translateMatrix, (int)(node.Alpha * 255.0 + 0.5));
					}
					break;
				case 4:
					if (portioner is PdfStripRenderingSurface<int>)
					{
						ShadingRenderer.RenderFreeFormMeshShading(shading, portioner as PdfStripRenderingSurface<int>, translateMatrix, (int)(node.Alpha * 255.0 + 0.5));
					}
					else
					{
						ShadingRenderer.RenderFreeFormMeshShading(shading, portioner as PdfStripRenderingSurface<byte>, translateMatrix, (int)(node.Alpha * 255.0 + 0.5));
					}
					break;
				case 5:
					if (portioner is PdfStripRenderingSurface<int>)
					{
						ShadingRenderer.RenderLatticeMeshShading(shading, portioner as PdfStripRenderingSurface<int>, translateMatrix, (int)(node.Alpha * 255.0 + 0.5));
					}
					else
					{
						ShadingRenderer.RenderLatticeMeshShading(shading, portioner as PdfStripRenderingSurface<byte>, translateMatrix, (int)(node.Alpha * 255.0 + 0.5));
					}
					break;
				case 6:
				case 7:
					break;
				}
			}
			else
			{
				switch (shadingType)
				{
				case 1:
					ShadingRenderer.RenderFunctionShading(shading, portioner, translateMatrix, (int)(node.Alpha * 255.0 + 0.5));
					break;
				case 2:
					ShadingRenderer.RenderAxialShading(shading, portioner, translateMatrix, (int)(node.Alpha * 255.0 + 0.5));
					break;
				case 3:
					ShadingRenderer.RenderRadialShading(shading, portioner, translateMatrix, (int)(node.Alpha * 255.0 + 0.5));
					break;
				case 4:
					ShadingRenderer.RenderFreeFormMeshShading(shading, portioner, translateMatrix, (int)(node.Alpha * 255.0 + 0.5));
					break;
				case 5:
					ShadingRenderer.RenderLatticeMeshShading(shading, portioner, translateMatrix, (int)(node.Alpha * 255.0 + 0.5));
					break;
				case 6:
				case 7:
					break;
				}
			}
			if (be8Bit)
			{
				if (portioner is PdfRgbaStripRenderingSurface<byte>)
				{
					portioner = (portioner as PdfRgbaStripRenderingSurface<byte>).GenerateDomain();
				}
				else
				{
					portioner = (portioner as PdfRgbaByteRenderingSurface).GenerateDomain();
				}
			}
			IMaskRenderingSurface softMask = canvas.GetSoftMask();
			// The offscreen result is placed at the visible area's device corner.
			canvas.DrawSurface(portioner, 0, 0, portioner.parentColor, portioner.nodePosition, pageImageBounds.X1, pageImageBounds.Y1, softMask, 0);
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public GraphicImage ScaleImage(PdfRenderNode node, PdfMatrix renderingMatrix, PdfMatrix imageMatrix)
		{
			return node.DisplayItem as GraphicImage;
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void RenderImage(PdfRenderNode node, GraphicImage img, PdfMatrix renderingMatrix, PdfMatrix imageMatrix)
		{
			bool fillMask = true;
			ImageRenderingSurface isg = img.Image as ImageRenderingSurface;
			PdfImageStream image = isg.PixelProvider.Image.ImageStream as PdfImageStream;
			canvas.SetMatrix(node.CTM);
			if (image.Strips[0].Length == isg.Width * isg.Height * 4)
			{
				canvas.DrawMaskedImage(isg.PixelProvider.Image, node.Alpha, fillMask);
			}
			else if (isg.PixelProvider.Image.Palette == null)
			{
				canvas.DrawColorImage(isg.PixelProvider.Image, node.Alpha, fillMask);
			}
			else if (isg.PixelProvider.Image.BitsPerComponent == 8)
			{
				canvas.Draw8BitImage(isg.PixelProvider.Image, node.Alpha, fillMask);
			}
			else
			{
				byte[] palette = isg.PixelProvider.Image.Palette;
				switch (isg.PixelProvider.Image.BitsPerComponent)
				{
				case 4:
				case 2:
					canvas.DrawPaletteImage(isg.PixelProvider.Image, isg.PixelProvider.Image.Palette, node.Alpha, false);
					break;
				case 1:
					// The palette holds 4 bytes per entry. A 1-bit palette whose entry 0 is opaque
					// black (0,0,0,255) and entry 1 opaque white takes the bilevel path; any other
					// 1-bit palette is drawn as a general palette image.
					if (palette[0] == 0 && palette[1] == 0 && palette[2] == 0 && palette[3] == byte.MaxValue && palette[4] == byte.MaxValue && palette[5] == byte.MaxValue && palette[6] == byte.MaxValue && palette[7] == byte.MaxValue)
					{
						canvas.DrawBilevelImage(isg.PixelProvider.Image, isg.PixelProvider.Image.Palette, node.Alpha, false);
					}
					else
					{
						canvas.DrawPaletteImage(isg.PixelProvider.Image, isg.PixelProvider.Image.Palette, node.Alpha, false);
					}
					break;
				}
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public GraphicImage ScaleClipImageMask(PdfRenderNode node, PdfMatrix renderingMatrix, PdfMatrix imageMatrix)
		{
			return node.DisplayItem as GraphicImage;
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void RenderClipImageMask(PdfRenderNode node, GraphicImage imgMask, PdfMatrix renderingMatrix, PdfMatrix imageMatrix)
		{
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void RenderImageWithMask(PdfRenderNode node, GraphicImage image, GraphicImage mask, PdfMatrix renderingMatrix, PdfMatrix imageMatrix, PdfMatrix maskMatrix)
		{
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public GraphicImage ScaleImageMask(PdfRenderNode node, PdfMatrix renderingMatrix, PdfMatrix imageMatrix)
		{
			return node.DisplayItem as GraphicImage;
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void RenderImageMask(PdfRenderNode node, GraphicImage img, PdfMatrix renderingMatrix, PdfMatrix imageMatrix)
		{
			node.ColorSpace.ConvertToRgb(node.Color, 0, colorBuffer, 0);
			byte[] palette = new byte[8]
			{
				255,
				255,
				255,
				0,
				colorBuffer[0],
				colorBuffer[1],
				colorBuffer[2],
				byte.MaxValue
			};
			canvas.SetMatrix(node.CTM);
			ImageRenderingSurface isg = img.Image as ImageRenderingSurface;
			canvas.DrawPaletteImage(isg.PixelProvider.Image, palette, node.Alpha, false);
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void SortConnection(PdfRenderNode lastVariable, PdfMatrix valuesPosition)
		{
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void BeginPatternTile(PdfRenderNode node, PdfMatrix renderingMatrix)
		{
			canvasStack.Push(canvas);
			surfaceStack.Push(surface);
			GraphicPattern pattern = node.DisplayItem as GraphicPattern;
			bool allocJobSummary = false;
			double[] bbroxOG = pattern.Bbox;
			bbroxOG = pattern.Matrix.TransformRectangle(bbroxOG[0], bbroxOG[1], bbroxOG[2], bbroxOG[3]);
			if (bbroxOG[2] > pageBox.URX || bbroxOG[3] > pageBox.URY)
			{
				bbroxOG = pattern.GetBboxClippedByPage(pageBox);
				bbroxOG = pattern.Matrix.TransformRectangle(bbroxOG[0], bbroxOG[1], bbroxOG[2], bbroxOG[3]);
				allocJobSummary = true;
			}
			bbroxOG = deviceMatrix.TransformRectangle(bbroxOG[0], bbroxOG[1], bbroxOG[2], bbroxOG[3]);
			PdfMatrix ctmOG = new PdfMatrix(deviceMatrix);
			ctmOG.Multiply(pattern.Matrix);
			double[] mbbroxTC = pattern.Bbox;
			if (allocJobSummary)
			{
				mbbroxTC = pattern.GetBboxClippedByPage(pageBox);
			}
			double[] bbox = ctmOG.TransformRectangle(mbbroxTC[0], mbbroxTC[1], mbbroxTC[2], mbbroxTC[3]);
			// Moves the device box so its first corner is 0,0, making the remaining values the
			// tile size. Example: (40,60,240,160) becomes (0,0,200,100), so the tile is 200 by 100
			// pixels.
			bbox[2] -= bbox[0];
			bbox[0] = 0.0;
			bbox[3] -= bbox[1];
			bbox[1] = 0.0;
			// Maps the device box onto the tile box, then combines the result with deviceMatrix to
			// form the tile's base matrix, which replaces deviceMatrix until EndPatternTile.
			PdfMatrix matrix = RectangleMappingMatrix(bbroxOG, bbox);
			matrix.Multiply(deviceMatrix);
			int x = (int)(bbox[2] - bbox[0] + 0.5);
			int y = (int)(bbox[3] - bbox[1] + 0.5);
			surface = surface.CreateCompatibleSurface(0, 0, x, y);
			canvas = new SurfaceCanvas(surface);
			canvas.ClipRect(0, 0, x, y);
			canvas.SetPatternMatrix(baseDeviceMatrix);
			canvas.SetBaseMatrix(matrix);
			// The tile starts as transparent white, so areas the pattern does not paint stay
			// transparent.
			canvas.Clear(byte.MaxValue, byte.MaxValue, byte.MaxValue, 0);
			deviceMatrix = matrix;
		}

		private PdfMatrix RectangleMappingMatrix(double[] lastVariable, double[] valuesPosition)
		{
			int llx = 0;
			int lly = 1;
			int urx = 2;
			int ury = 3;
			PdfMatrix matrix = new PdfMatrix();
			double wf = lastVariable[llx] - lastVariable[urx];
			matrix.M11 = ((!(System.Math.Abs(wf) < 0.001f)) ? ((valuesPosition[llx] - valuesPosition[urx]) / wf) : 1.0);
			wf = lastVariable[lly] - lastVariable[ury];
			matrix.M22 = ((!(System.Math.Abs(wf) < 0.001f)) ? ((valuesPosition[lly] - valuesPosition[ury]) / wf) : 1.0);
			matrix.TX = valuesPosition[llx] - lastVariable[llx] * matrix.M11;
			matrix.TY = valuesPosition[lly] - lastVariable[lly] * matrix.M22;
			matrix.M21 = 0.0;
			matrix.M12 = 0.0;
			return matrix;
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void EndPatternTile(PdfRenderNode node, Dictionary<object, object> renderingCache)
		{
			GraphicPattern pattern = node.DisplayItem as GraphicPattern;
			pattern.Tile = surface;
			renderingCache[pattern] = surface;
			surface = surfaceStack.Pop();
			canvas = canvasStack.Pop();
			deviceMatrix = canvas.BaseMatrix;
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void RenderPattern(PdfRenderNode node, PdfMatrix renderingMatrix, Dictionary<object, object> renderingCache)
		{
			// DisplayItem is an object array with the pattern at index 1; a missing pattern or one
			// without a tile is skipped.
			object[] parameters = node.DisplayItem as object[];
			GraphicPattern pattern = parameters[1] as GraphicPattern;
			if (pattern == null || pattern.Tile == null)
			{
				return;
			}
			canvas.FillPattern(pattern, node.Alpha);
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void BeginSoftMask(PdfRenderNode node, double sx, double sy)
		{
			surfaceStack.Push(surface);
			canvasStack.Push(canvas);
			object[] parameters = node.DisplayItem as object[];
			GraphicSoftMask mask = parameters[0] as GraphicSoftMask;
			double[] bbox = parameters[1] as double[];
			double minX = System.Math.Min(bbox[0], bbox[2]);
			double maxX = System.Math.Max(bbox[0], bbox[2]);
			double minY = System.Math.Min(bbox[1], bbox[3]);
			double maxY = System.Math.Max(bbox[1], bbox[3]);
			PdfPoint p1 = new PdfPoint(minX, minY);
			PdfPoint p2 = new PdfPoint(maxX, minY);
			PdfPoint p3 = new PdfPoint(minX, maxY);
			PdfPoint p4 = new PdfPoint(maxX, maxY);
			p1 = node.CTM.TransformPoint(p1);
			p2 = node.CTM.TransformPoint(p2);
			p3 = node.CTM.TransformPoint(p3);
			p4 = node.CTM.TransformPoint(p4);
			p1 = deviceMatrix.TransformPoint(p1);
			p2 = deviceMatrix.TransformPoint(p2);
			p3 = deviceMatrix.TransformPoint(p3);
			p4 = deviceMatrix.TransformPoint(p4);
			double optimizeSg = System.Math.Min(System.Math.Min(p1.X, p2.X), System.Math.Min(p3.X, p4.X));
			double y = System.Math.Min(System.Math.Min(p1.Y, p2.Y), System.Math.Min(p3.Y, p4.Y));
			double width = System.Math.Max(System.Math.Max(p1.X, p2.X), System.Math.Max(p3.X, p4.X));
			double height = System.Math.Max(System.Math.Max(p1.Y, p2.Y), System.Math.Max(p3.Y, p4.Y));
			BoundingBox boundingBox = new BoundingBox(optimizeSg, y, width, height);
			BoundingBox aBox = new BoundingBox();
			canvas.GetClipBounds(ref aBox.X1, ref aBox.Y1, ref aBox.X2, ref aBox.Y2);
			// Converts the width and height from GetClipBounds into corner coordinates before
			// intersecting.
			aBox.X2 += aBox.X1;
			aBox.Y2 += aBox.Y1;
			boundingBox = BoundingBox.Intersect(boundingBox, aBox);
			// Copy the matrix before shifting it. The outer state keeps its own instance, which
			// End restores through BaseMatrix.
			deviceMatrix = new PdfMatrix(deviceMatrix);
			// An empty intersection gets a zero-size surface and records nothing for the mask, so
			// EndSoftMask finds no mask surface in options, and with null options it reuses
			// whatever the mask object already holds.
			if (boundingBox.Width <= 0 || boundingBox.Height <= 0)
			{
				surface = surface.CreateCompatibleSurface(0, 0, 0, 0);
				canvas = new SurfaceCanvas(surface);
			}
			else
			{
				// The mask surface covers only the visible box. deviceMatrix is shifted by the box
				// corner so that corner maps to pixel 0,0, and the pattern matrix follows the same
				// shift.
				surface = surface.DeployClient(0, 0, boundingBox.Width, boundingBox.Height);
				canvas = new SurfaceCanvas(surface);
				deviceMatrix.TX -= boundingBox.X1;
				deviceMatrix.TY -= boundingBox.Y1;
				canvas.SetBaseMatrix(deviceMatrix);
				canvas.SetPatternMatrix(deviceMatrix);
				canvas.ClipRect(0, 0, boundingBox.Width, boundingBox.Height);
				mask.SoftMaskSurface = surface;
				mask.SoftMaskBounds = boundingBox;
				if (options != null)
				{
					options[mask] = new object[2]
					{
						surface,
						boundingBox
					};
				}
			}
			// Luminosity masks start from an opaque backdrop in the group's color space, or in
			// gray when the group has none.
			if (mask.Luminosity)
			{
				PdfColorSpace csb = (mask.Mask.TransparencyGroup as PdfTransparencyGroup).ColorSpace;
				if (csb == null)
				{
					csb = new PdfGrayColorSpace();
				}
				byte[] bc = new byte[3];
				csb.ConvertToRgb(mask.BackdropColor, 0, bc, 0);
				canvas.Clear(bc[0], bc[1], bc[2], byte.MaxValue);
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void EndSoftMask(PdfRenderNode node)
		{
			GraphicSoftMask mask = node.DisplayItem as GraphicSoftMask;
			SurfaceCanvas oldClient = canvasStack.Pop();
			PdfRenderingSurface surface = surfaceStack.Pop();
			PdfRenderingSurface maskSurface = null;
			BoundingBox boundingBox = null;
			if (options != null)
			{
				if (options.ContainsKey(mask) && options[mask] is object[])
				{
					object[] obj = options[mask] as object[];
					maskSurface = (obj[0] as PdfRenderingSurface);
					boundingBox = (obj[1] as BoundingBox);
				}
			}
			else
			{
				maskSurface = mask.SoftMaskSurface;
				boundingBox = mask.SoftMaskBounds;
			}
			if (maskSurface != null)
			{
				IMaskRenderingSurface sm = maskSurface.ConvertToSoftMask(mask.Luminosity);
				(sm as PdfRenderingSurface).Bounds = boundingBox;
				// Before the transfer function is applied, the mask is expanded to the outer
				// canvas's clip bounds, so the function also covers the area outside the mask's
				// own box.
				if (mask.TransferFunction != null)
				{
					BoundingBox box = new BoundingBox();
					oldClient.GetClipBounds(ref box.X1, ref box.Y1, ref box.X2, ref box.Y2);
					box.X2 += box.X1;
					box.Y2 += box.Y1;
					sm = sm.Expand(box);
					sm.ApplyTransferFunction(mask.TransferFunction);
				}
				if (options != null)
				{
					options[mask] = sm;
				}
				mask.SoftMaskSurface = (sm as PdfRenderingSurface);
			}
			// The local surface shadows the field here, which is why the field is assigned through
			// this.
			canvas = oldClient;
			this.surface = surface;
			deviceMatrix = canvas.BaseMatrix;
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void SetSoftMask(PdfRenderNode node)
		{
			IMaskRenderingSurface mask = null;
			GraphicSoftMask t3Mask = node.DisplayItem as GraphicSoftMask;
			if (t3Mask != null)
			{
				if (options != null)
				{
					if (options.ContainsKey(t3Mask))
					{
						mask = (options[t3Mask] as IMaskRenderingSurface);
					}
				}
				else
				{
					mask = (t3Mask.SoftMaskSurface as IMaskRenderingSurface);
				}
			}
			canvas.SetSoftMask(mask);
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void BeginGroup(PdfRenderNode node, double sx, double sy)
		{
			double[] bbox = node.DisplayItem as double[];
			BeginGroup(bbox, node.SoftMask, node.BlendMode, sx, sy);
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void BeginGroup(double[] bbox, GraphicSoftMask softMask, PdfBlendMode blendMode)
		{
			BeginGroup(bbox, softMask, blendMode, 1.0, 1.0);
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void BeginGroup(double[] bbox, GraphicSoftMask softMask, PdfBlendMode blendMode, double sx, double sy)
		{
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void EndGroup(GraphicSoftMask softMask, PdfBlendMode blendMode)
		{
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void BeginTransparencyGroup(PdfRenderNode node, double sx, double sy)
		{
			surfaceStack.Push(surface);
			canvasStack.Push(canvas);
			object[] parameters = node.DisplayItem as object[];
			PdfTransparencyGroup group = parameters[0] as PdfTransparencyGroup;
			double[] bbox = parameters[2] as double[];
			double minX = System.Math.Min(bbox[0], bbox[2]);
			double maxX = System.Math.Max(bbox[0], bbox[2]);
			double minY = System.Math.Min(bbox[1], bbox[3]);
			double maxY = System.Math.Max(bbox[1], bbox[3]);
			PdfPoint p1 = new PdfPoint(minX, minY);
			PdfPoint p2 = new PdfPoint(maxX, minY);
			PdfPoint p3 = new PdfPoint(minX, maxY);
			PdfPoint p4 = new PdfPoint(maxX, maxY);
			p1 = node.CTM.TransformPoint(p1);
			p2 = node.CTM.TransformPoint(p2);
			p3 = node.CTM.TransformPoint(p3);
			p4 = node.CTM.TransformPoint(p4);
			p1 = deviceMatrix.TransformPoint(p1);
			p2 = deviceMatrix.TransformPoint(p2);
			p3 = deviceMatrix.TransformPoint(p3);
			p4 = deviceMatrix.TransformPoint(p4);
			double P = System.Math.Min(System.Math.Min(p1.X, p2.X), System.Math.Min(p3.X, p4.X));
			double x1 = System.Math.Min(System.Math.Min(p1.Y, p2.Y), System.Math.Min(p3.Y, p4.Y));
			double x2 = System.Math.Max(System.Math.Max(p1.X, p2.X), System.Math.Max(p3.X, p4.X));
			double y1 = System.Math.Max(System.Math.Max(p1.Y, p2.Y), System.Math.Max(p3.Y, p4.Y));
			BoundingBox boundingBox = new BoundingBox(P, x1, x2, y1);
			BoundingBox aBox = new BoundingBox();
			canvas.GetClipBounds(ref aBox.X1, ref aBox.Y1, ref aBox.X2, ref aBox.Y2);
			aBox.X2 += aBox.X1;
			aBox.Y2 += aBox.Y1;
			boundingBox = BoundingBox.Intersect(boundingBox, aBox);
			deviceMatrix = new PdfMatrix(deviceMatrix);
			if (boundingBox.Width <= 0 || boundingBox.Height <= 0)
			{
				surface = surface.CreateCompatibleSurface(0, 0, 0, 0);
				canvas = new SurfaceCanvas(surface);
			}
			else
			{
				// A backdrop copy is requested only for non-isolated groups, and only when
				// GetBlendMode on the outer state returns 0.
				bool needBackdrop = !group.Isolated && canvas.GetBlendMode() == 0;
				surface = surface.CreateCompatibleSurface(boundingBox.X1, boundingBox.Y1, boundingBox.Width, boundingBox.Height, needBackdrop);
				// The surface is created at its page position to capture the backdrop and then
				// re-anchored at 0,0 for drawing. The position is kept in GroupBounds.
				surface.SetLocation(0, 0);
				canvas = new SurfaceCanvas(surface);
				deviceMatrix.TX -= boundingBox.X1;
				deviceMatrix.TY -= boundingBox.Y1;
				canvas.SetBaseMatrix(deviceMatrix);
				canvas.SetPatternMatrix(baseDeviceMatrix);
				canvas.ClipRect(0, 0, boundingBox.Width, boundingBox.Height);
			}
			// Stored even for an empty group, because EndTransparencyGroup reads it back from the
			// group canvas before popping.
			canvas.GroupBounds = boundingBox;
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void EndTransparencyGroup(PdfRenderNode node)
		{
			BoundingBox bbox = canvas.GroupBounds as BoundingBox;
			SurfaceCanvas oldClient = canvasStack.Pop();
			PdfRenderingSurface surface = surfaceStack.Pop();
			IMaskRenderingSurface mask = null;
			IMaskRenderingSurface sm = oldClient.GetSoftMask();
			if (sm != null)
			{
				mask = sm.Extract(bbox);
			}
			if (node.Alpha != 1.0)
			{
				this.surface.AdjustAlpha((byte)(node.Alpha * 255.0 + 0.5));
			}
			oldClient.DrawSurface(this.surface, 0, 0, this.surface.parentColor, this.surface.nodePosition, bbox.X1, bbox.Y1, mask, 0);
			canvas = oldClient;
			this.surface = surface;
			deviceMatrix = canvas.BaseMatrix;
		}

		public void RenderType3Text(PdfRenderNode node, PdfMatrix renderingMatrix)
		{
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public int BeginType3Glyph(PdfRenderNode node, double sx, double sy)
		{
			return 0;
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void EndType3Glyph(PdfRenderNode node)
		{
		}

		public void PrepareImage(GraphicImage img)
		{
		}

		private bool TryGetRectangleBounds(GraphicPath lastVariable, out double valuesPosition, out double variableCache, out double variableLength, out double userDataID)
		{
			valuesPosition = (variableCache = 999999.0);
			variableLength = (userDataID = -999999.0);
			GraphicPathItem node = lastVariable.Start;
			if (node.ItemCommand != 1)
			{
				return false;
			}
			double X1 = node.Points[0];
			double Y1 = node.Points[1];
			if (X1 < valuesPosition)
			{
				valuesPosition = X1;
			}
			if (Y1 < variableCache)
			{
				variableCache = Y1;
			}
			if (X1 > variableLength)
			{
				variableLength = X1;
			}
			if (Y1 > userDataID)
			{
				userDataID = Y1;
			}
			double startX = X1;
			double startY = Y1;
			double lastX = 0.0;
			double lastY = 0.0;
			int commandCount = 0;
			for (node = node.Next; node != null; node = node.Next)
			{
				if (node.ItemCommand != 2)
				{
					return false;
				}
				lastX = node.Points[0];
				lastY = node.Points[1];
				if (lastX < valuesPosition)
				{
					valuesPosition = lastX;
				}
				if (lastY < variableCache)
				{
					variableCache = lastY;
				}
				if (lastX > variableLength)
				{
					variableLength = lastX;
				}
				if (lastY > userDataID)
				{
					userDataID = lastY;
				}
				// A segment that changes both coordinates or neither fails the test. Example:
				// (0,0), (10,0), (10,5), (0,5) passes with count 3, and the final check sees x
				// equal to the start, giving bounds 0,0,10,5.
				if ((X1 == lastX && Y1 != lastY) || (X1 != lastX && Y1 == lastY))
				{
					X1 = lastX;
					Y1 = lastY;
					commandCount++;
					if (commandCount == 3)
					{
						node = node.Next;
						break;
					}
					continue;
				}
				return false;
			}
			if (commandCount != 3)
			{
				return false;
			}
			// Three segments with nothing after them fail, since an open path does not count as a
			// rectangle.
			if (node == null)
			{
				return false;
			}
			if (node.ItemCommand == 6)
			{
				if ((X1 == startX && Y1 != startY) || (X1 != startX && Y1 == startY))
				{
					// After command 6, the path may end, or have one more item: command 6, or
					// command 1 alone, or command 1 followed by command 6.
					bool flag = node.Next == null;
					bool flag2 = false;
					bool flag3 = false;
					bool flag4 = false;
					if (!flag)
					{
						flag2 = (node.Next.ItemCommand == 6 && node.Next.Next == null);
						flag3 = (node.Next.ItemCommand == 1 && node.Next.Next == null);
						if (node.Next.Next != null)
						{
							flag4 = (node.Next.ItemCommand == 1 && node.Next.Next.ItemCommand == 6 && node.Next.Next.Next == null);
						}
					}
					return flag | flag2 | flag3 | flag4;
				}
			}
			else if (node.ItemCommand == 2 && node.Points[0] == startX && node.Points[1] == startY && (node.Next == null || (node.Next.ItemCommand == 6 && node.Next.Next == null)))
			{
				return true;
			}
			return false;
		}
	}
}
