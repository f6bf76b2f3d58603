/*
 * Replays a linked list of render nodes onto a raster surface through an IGraphicRenderer. For a
 * full page, RenderSurface calls CopyStream to clear the surface and initialise the renderer,
 * SplitControl to walk the nodes, and CopyAction to release the renderer, in that order.
 * RenderTile does the same setup for one tile of an int[] buffer. SplitControl scales each node's
 * matrix from points to device pixels, skips nodes the settings turn off, and keeps scaled images
 * in a dictionary shared across calls. CancelRendering may be called from another thread to stop
 * the walk between nodes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Rendering.Core;
using Mivoza.Pdf.Rendering.RenderingSurfaces;

namespace Mivoza.Pdf.Rendering
{
	[EditorBrowsable(EditorBrowsableState.Never)]
	public class PdfTileRenderer
	{
		/// <summary>
		/// Caching is off, so every scaled image is dropped from the dictionary right after use.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public PdfTileRenderer()
		{
			_enableRenderingCache = false;
			_renderingCache = new Dictionary<object, object>();
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public PdfTileRenderer(bool enableRenderingCache)
			: this()
		{
			_enableRenderingCache = enableRenderingCache;
		}

		/// <summary>
		/// This constructor does not chain to this(), so _enableRenderingCache keeps its default of
		/// false and the given dictionary is cleared after each image node. _graphicRenderer stays
		/// null until CopyStream or RenderTile creates one.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public PdfTileRenderer(Dictionary<object, object> renderingCache)
		{
			_renderingCache = renderingCache;
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public IGraphicRenderer GraphicRenderer
		{
			get
			{
				return _graphicRenderer;
			}
			// Clearing _defaultTileRenderer makes RenderTile keep this renderer and ask it for its
			// preferred surface, instead of replacing it.
			set
			{
				_graphicRenderer = value;
				_defaultTileRenderer = false;
			}
		}

		private int _lastPageNumber;
		private Dictionary<object, object> _renderingCache;
		private bool _enableRenderingCache;
		private IGraphicRenderer _graphicRenderer;
		/// <summary>
		/// True only while _graphicRenderer is the SurfaceGraphicRenderer that RenderTile built
		/// itself; RenderTile then replaces it with a new one on each call.
		/// </summary>
		private bool _defaultTileRenderer;
		/// <summary>
		/// Volatile because CancelRendering may run on another thread. Once set it stays set, so
		/// later SplitControl calls stop before their first node.
		/// </summary>
		private volatile bool _cancel;
		/// <summary>
		/// Holds the visible box corners in LLX, LLY, URX, URY order; CopyStream and RenderTile
		/// refresh it.
		/// </summary>
		private double[] _searchPageBox;

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void RenderSurface(
			PdfRenderingSurface rs,
			BoundingBox pageImageBounds,
			PdfStandardRectangle pageBox,
			PdfStandardRectangle visibleBox,
			PdfRendererSettings settings,
			PdfRenderList renderList,
			int rotation,
			double userUnit)
		{
			// CopyStream must run first: it creates the renderer if needed and calls Init, which
			// SplitControl relies on. CopyAction then releases the renderer.
			CopyStream(rs, pageImageBounds, pageBox, visibleBox, settings, rotation, userUnit);			
			SplitControl(renderList.Builder, settings);
			CopyAction();
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void RenderTile(
			int tileID,
			int[] tileSurface,
			BoundingBox pageImageBounds,
			PdfStandardRectangle pageBox,
			int pageRotation,
			PdfStandardRectangle visibleBox,
			int x, int y,
			int width, int height,
			double scale,
			PdfRenderList renderList,
			Dictionary<object, object> threadLocalStorage)
		{
			_lastPageNumber = tileID;
			_searchPageBox = new double[] { visibleBox.LLX, visibleBox.LLY, visibleBox.URX, visibleBox.URY };

			PdfRenderingSurface renderingSurface;

			// With no renderer, or with one that RenderTile made earlier, the tile gets a surface
			// wrapping tileSurface at x, y, width, height and a fresh renderer with its own empty
			// dictionary.
			if (_graphicRenderer == null || _defaultTileRenderer)
			{
				renderingSurface = new PdfArgbIntRenderingSurface(tileSurface, x, y, width, height);

				_graphicRenderer = new Mivoza.Pdf.Render.NetStandard.SurfaceGraphicRenderer(new Dictionary<object, object>());
				_defaultTileRenderer = true;
			}
			else
			{
				renderingSurface = _graphicRenderer.CreatePreferredSurface(tileSurface, x, y, width, height);

				// A custom renderer gets rotation 0 for its matrix, but Init below still receives
				// renderList.Rotation.
				pageRotation = 0;
			}

			renderingSurface.Clear(-1);

			var rendererMatrix = _graphicRenderer.GetRenderingMatrix(pageBox.LLX, pageBox.LLY, pageBox.URX, pageBox.URY, pageRotation);

			_graphicRenderer.Init(renderingSurface, rendererMatrix, pageImageBounds, pageBox, renderList.Rotation, scale, scale, true);
			
			// Passing scale * 72 cancels the division by 72 in SplitControl, so node matrices are
			// multiplied by scale itself: scale 2 gives 144, which becomes a factor of 2.
			SplitControl(renderList.Builder, new PdfRendererSettings(scale * 72, scale * 72));
			
			_graphicRenderer.Release();
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void CancelRendering()
		{
			_cancel = true;
		}

		internal void CopyStream(PdfRenderingSurface renderingSurface, BoundingBox pageImageBounds, PdfStandardRectangle pageBox, PdfStandardRectangle visibleBox, PdfRendererSettings settings, int pageRotation, double userUnit)
		{
			_searchPageBox = new double[] { visibleBox.LLX, visibleBox.LLY, visibleBox.URX, visibleBox.URY };

			renderingSurface.Clear(settings.BackgroundColor);

			renderingSurface.TestStream = !settings.OverrideBackground;

			// Turns the bounds into a size at the origin: X1 100, X2 700 becomes X1 0, X2 600, and
			// Y is handled the same way.
			pageImageBounds.X2 -= pageImageBounds.X1;
			pageImageBounds.Y2 -= pageImageBounds.Y1;

			pageImageBounds.X1 = 0;
			pageImageBounds.Y1 = 0;

			renderingSurface.Bounds = pageImageBounds;

			// A renderer created here does not set _defaultTileRenderer, so a later RenderTile
			// keeps it and uses CreatePreferredSurface.
			if (_graphicRenderer == null)
			{
				_graphicRenderer = new Mivoza.Pdf.Render.NetStandard.SurfaceGraphicRenderer(new Dictionary<object, object>());
			}

			var rendererMatrix = _graphicRenderer.GetRenderingMatrix(pageBox.LLX, pageBox.LLY, pageBox.URX, pageBox.URY, pageRotation);

			// The scale factors are device pixels per point times the page's user unit: userUnit 1
			// at DpiX 144 gives 2.
			_graphicRenderer.Init(renderingSurface, rendererMatrix, pageImageBounds, pageBox, pageRotation, userUnit * settings.DpiX / 72, userUnit * settings.DpiY / 72, settings.SnapRectanglesToGrid);
		}

		/// <summary>
		/// Ends a pass that CopyStream started; call it after SplitControl.
		/// </summary>
		internal void CopyAction()
		{
			_graphicRenderer.Release();
		}

		internal void SplitControl(PdfRenderNode renderNode, PdfRendererSettings settings)
		{
			PdfMatrix dpiAdjustedMatrix;

			PdfMatrix scaledImageMatrix = null;
			PdfMatrix scaledImageMatrixWithMask = null;
			PdfMatrix clipMaskImageMatrix = null;

			// Points are 1/72 inch, so DPI / 72 gives pixels per point: 96 DPI gives about 1.333.
			double dpix = settings.DpiX / 72.0, dpiy = settings.DpiY / 72.0;

			while (renderNode != null)
			{
				if (_cancel)
					break;

				// The scaled values are written to a new PdfMatrix built from the node's matrix,
				// not to renderNode.RenderingMatrix. M11, M21 and TX are multiplied by dpix, and
				// M12, M22 and TY by dpiy, so output x and y are scaled separately, for example
				// both by 2 at 144 DPI.
				dpiAdjustedMatrix = new PdfMatrix(renderNode.RenderingMatrix);

				dpiAdjustedMatrix.M11 *= dpix;
				dpiAdjustedMatrix.M12 *= dpiy;

				dpiAdjustedMatrix.M21 *= dpix;
				dpiAdjustedMatrix.M22 *= dpiy;

				dpiAdjustedMatrix.TX *= dpix;
				dpiAdjustedMatrix.TY *= dpiy;

				switch (renderNode.Command)
				{
					case PdfRenderCommand.SaveGraphicsState:

						_graphicRenderer.SaveGraphicsState(renderNode, dpiAdjustedMatrix);
						break;

					case PdfRenderCommand.RestoreGraphicsState:

						_graphicRenderer.RestoreGraphicsState(renderNode, dpiAdjustedMatrix);
						break;

					case PdfRenderCommand.SetBlendMode:

						_graphicRenderer.SetBlendMode(renderNode);
						break;

					case PdfRenderCommand.StrokePath:

						// Flag bit 0x1 marks the path as text, so it obeys RenderText; other paths
						// obey RenderGraphics. Skipped nodes advance here and then continue,
						// because continue bypasses the shared advance at the bottom of the loop.
						if ((renderNode.Flags & 0x1) == 0x1)
						{
							if (!settings.RenderText)
							{
								renderNode = renderNode.Next;

								continue;
							}
						}
						else
						{
							if (!settings.RenderGraphics)
							{
								renderNode = renderNode.Next;

								continue;
							}
						}

						_graphicRenderer.StrokePath(renderNode, dpiAdjustedMatrix);
						break;

					case PdfRenderCommand.FillPath:

						if ((renderNode.Flags & 0x1) == 0x1)
						{
							if (!settings.RenderText)
							{
								renderNode = renderNode.Next;

								continue;
							}
						}
						else
						{
							if (!settings.RenderGraphics)
							{
								renderNode = renderNode.Next;

								continue;
							}
						}

						_graphicRenderer.FillPath(renderNode, dpiAdjustedMatrix);
						break;

					case PdfRenderCommand.ClipPath:

						_graphicRenderer.ClipPath(renderNode, dpiAdjustedMatrix);
						break;

					case PdfRenderCommand.ClipStrokePath:

						_graphicRenderer.ClipStrokePath(renderNode, dpiAdjustedMatrix);
						break;

					case PdfRenderCommand.EndClip:

						_graphicRenderer.ApplyClipPath();
						break;

					case PdfRenderCommand.FillShading:

						if (!settings.RenderGraphics)
						{
							renderNode = renderNode.Next;

							continue;
						}

						_graphicRenderer.FillShading(renderNode, dpiAdjustedMatrix);
						break;

					case PdfRenderCommand.FillImage:

						if (!settings.RenderImages)
						{
							renderNode = renderNode.Next;

							continue;
						}

						// The cache holds two entries per image, node to scaled image and scaled
						// image to its matrix, so a cache hit returns both.
						object scaledImage = null;

						// Locking the node lets only one thread scale a given node; locking the
						// cache keeps lookups, writes and clears from other threads apart. The
						// inner lock guards the dictionary writes themselves.
						lock (renderNode)
						lock (_renderingCache)
						{
							if (!_renderingCache.TryGetValue(renderNode, out scaledImage))
							{
								scaledImageMatrix = new PdfMatrix(dpiAdjustedMatrix);

								scaledImage = _graphicRenderer.ScaleImage(renderNode, dpiAdjustedMatrix, scaledImageMatrix);

								lock (_renderingCache)
								{
									_renderingCache[renderNode] = scaledImage;

									_renderingCache[scaledImage] = scaledImageMatrix;
								}
							}

							scaledImageMatrix = (PdfMatrix)_renderingCache[scaledImage];

							// With caching off the dictionary is emptied right after the read, so
							// the next pass scales the image again; this also empties anything
							// else stored in the shared dictionary.
							if (!_enableRenderingCache)
								_renderingCache.Clear();

							_graphicRenderer.PrepareImage((GraphicImage)scaledImage);
						}

						// Drawing happens outside the locks; only scaling, the cache and
						// PrepareImage run under them.
						_graphicRenderer.RenderImage(renderNode, (GraphicImage)scaledImage, dpiAdjustedMatrix, scaledImageMatrix);
						break;

					// Clip masks are applied even when RenderImages is false, and they get no
					// PrepareImage call.
					case PdfRenderCommand.ClipImageMask:

						object clipMask = null;

						lock (renderNode)
						lock (_renderingCache)
						{
							if (!_renderingCache.TryGetValue(renderNode, out clipMask))
							{
								clipMaskImageMatrix = new PdfMatrix(dpiAdjustedMatrix);

								clipMask = _graphicRenderer.ScaleClipImageMask(renderNode, dpiAdjustedMatrix, clipMaskImageMatrix);

								lock (_renderingCache)
								{
									_renderingCache[renderNode] = clipMask;

									_renderingCache[clipMask] = clipMaskImageMatrix;
								}
							}

							clipMaskImageMatrix = (PdfMatrix)_renderingCache[clipMask];

							if (!_enableRenderingCache)
								_renderingCache.Clear();
						}

						_graphicRenderer.RenderClipImageMask(renderNode, (GraphicImage)clipMask, dpiAdjustedMatrix, clipMaskImageMatrix);
						break;

					case PdfRenderCommand.FillImageWithMask:

						if (!settings.RenderImages)
						{
							renderNode = renderNode.Next;

							continue;
						}

						object scaledImageMask = null;

						object clipMaskImage = null;

						lock (renderNode)
						lock (_renderingCache)
						{
							if (!_renderingCache.TryGetValue(renderNode, out scaledImageMask))
							{
								// DisplayItem holds two images. items[0] is scaled as an ordinary
								// image and items[1] as a clip mask, each through a node built
								// from renderNode carrying the command that scale method handles,
								// so renderNode itself is left unchanged.
								object[] items = renderNode.DisplayItem as object[];

								GraphicImage mask = items[0] as GraphicImage;

								GraphicImage image = items[1] as GraphicImage;

								scaledImageMatrix = new PdfMatrix(dpiAdjustedMatrix);

								PdfRenderNode auxNode = new PdfRenderNode(renderNode);
								auxNode.Command = PdfRenderCommand.FillImage;
								auxNode.DisplayItem = mask;

								scaledImageMask = _graphicRenderer.ScaleImage(auxNode, dpiAdjustedMatrix, scaledImageMatrix);

								scaledImageMatrixWithMask = new PdfMatrix(dpiAdjustedMatrix);

								PdfRenderNode maskAuxNode = new PdfRenderNode(renderNode);
								maskAuxNode.Command = PdfRenderCommand.ClipImageMask;
								maskAuxNode.DisplayItem = image;

								clipMaskImage = _graphicRenderer.ScaleClipImageMask(maskAuxNode, dpiAdjustedMatrix, scaledImageMatrixWithMask);

								lock (_renderingCache)
								{
									_renderingCache[renderNode] = scaledImageMask;

									// The scaled image's entry holds an array of its matrix, the
									// mask's matrix and the scaled clip image, unpacked below in
									// that order.
									_renderingCache[scaledImageMask] = new object[]
									{
										scaledImageMatrix, scaledImageMatrixWithMask, clipMaskImage
									};
								}
							}

							object[] itemsAux = (object[])_renderingCache[scaledImageMask];

							scaledImageMatrix = (PdfMatrix)itemsAux[0];

							scaledImageMatrixWithMask = (PdfMatrix)itemsAux[1];

							clipMaskImage = itemsAux[2];

							if (!_enableRenderingCache)
								_renderingCache.Clear();

							_graphicRenderer.PrepareImage((GraphicImage)scaledImageMask);
						}

						_graphicRenderer.RenderImageWithMask(renderNode, (GraphicImage)scaledImageMask, (GraphicImage)clipMaskImage, dpiAdjustedMatrix, scaledImageMatrix, scaledImageMatrixWithMask);
						break;

					case PdfRenderCommand.FillImageMask:

						if (!settings.RenderImages)
						{
							renderNode = renderNode.Next;

							continue;
						}

						object scaledMask = null;

						lock (renderNode)
						lock (_renderingCache)
						{
							if (!_renderingCache.TryGetValue(renderNode, out scaledMask))
							{
								scaledImageMatrix = new PdfMatrix(dpiAdjustedMatrix);

								// Stencil masks go through ScaleImageMask and, unlike FillImage
								// nodes, are not passed to PrepareImage.
								scaledMask = _graphicRenderer.ScaleImageMask(renderNode, dpiAdjustedMatrix, scaledImageMatrix);

								lock (_renderingCache)
								{
									_renderingCache[renderNode] = scaledMask;

									_renderingCache[scaledMask] = scaledImageMatrix;
								}
							}

							scaledImageMatrix = (PdfMatrix)_renderingCache[scaledMask];

							if (!_enableRenderingCache)
								_renderingCache.Clear();
						}

						_graphicRenderer.RenderImageMask(renderNode, (GraphicImage)scaledMask, dpiAdjustedMatrix, scaledImageMatrix);
						break;

					case PdfRenderCommand.BeginPatternTile:

						_graphicRenderer.BeginPatternTile(renderNode, dpiAdjustedMatrix);
						break;

					case PdfRenderCommand.EndPatternTile:

						_graphicRenderer.EndPatternTile(renderNode, _renderingCache);
						break;

					case PdfRenderCommand.RenderPattern:

						_graphicRenderer.RenderPattern(renderNode, dpiAdjustedMatrix, _renderingCache);
						break;

					case PdfRenderCommand.BeginSoftMask:

						// Group, soft mask and Type 3 glyph starts take the raw dpix and dpiy
						// factors instead of a matrix.
						_graphicRenderer.BeginSoftMask(renderNode, dpix, dpiy);
						break;

					case PdfRenderCommand.EndSoftMask:

						_graphicRenderer.EndSoftMask(renderNode);
						break;

					case PdfRenderCommand.SetSoftMask:

						_graphicRenderer.SetSoftMask(renderNode);
						break;

					case PdfRenderCommand.BeginTransparencyGroup:

						_graphicRenderer.BeginTransparencyGroup(renderNode, dpix, dpiy);
						break;

					case PdfRenderCommand.EndTransparencyGroup:

						_graphicRenderer.EndTransparencyGroup(renderNode);
						break;

					case PdfRenderCommand.BeginGroup:

						_graphicRenderer.BeginGroup(renderNode, dpix, dpiy);
						break;

					case PdfRenderCommand.EndGroup:

						_graphicRenderer.EndGroup(renderNode.SoftMask, renderNode.BlendMode);
						break;

					case PdfRenderCommand.BeginType3Glyph:

						_graphicRenderer.BeginType3Glyph(renderNode, dpix, dpiy);
						break;

					case PdfRenderCommand.EndType3Glyph:

						_graphicRenderer.EndType3Glyph(renderNode);
						break;

					case PdfRenderCommand.RenderType3Text:

						_graphicRenderer.RenderType3Text(renderNode, dpiAdjustedMatrix);
						break;
				}

				// Every handled node, and any command with no case, reaches this line; nodes
				// filtered out above advance themselves instead.
				renderNode = renderNode.Next;
			}
		}
	}
}
