/*
 * Draws fills, strokes, clips, images, whole surfaces and tiled patterns onto one
 * PdfRenderingSurface, keeping a stack of CanvasState entries whose top supplies the clip box,
 * clip mask and blend mode for every operation. Geometry is flattened into a FlattenedPath,
 * rasterized by a PolygonRasterizer bounded by the top clip box, and swept by a ScanlineSweeper
 * into a SpanRenderer taken from the surface, with the compositor picked from blendRenderers. Clip
 * paths are swept into new mask surfaces and handed to the top ClipRegion through SetClip. All
 * rasterizers share one CellPool and one Scanline and ScanlineMask pair, so each drawing method
 * rewinds the pool and rebinds the mask before it renders, and those buffers hold the state of
 * only one operation at a time. SetMatrix combines baseMatrix with its argument when it is called,
 * so the base must be set first.
 */
using Mivoza.Pdf.Content;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Rendering.Core;
using Mivoza.Pdf.Rendering.RenderingSurfaces;
using System;
using System.Collections.Generic;

namespace Mivoza.Pdf.Render.NetStandard
{
    internal class SurfaceCanvas
    {
        /// <summary>
        /// Each entry holds a blend mode, a clip region with optional soft mask, and an optional
        /// name used by RestoreState.
        /// </summary>
        private Stack<CanvasState> stateStack;

        /// <summary>
        /// Shared by every sweep in this canvas; each drawing method sets its mask field before
        /// rendering, and FillPath and DrawImageSource set aliased only for their own sweep and put
        /// it back to false afterwards.
        /// </summary>
        private Scanline renderParams;
        /// <summary>
        /// Reused for every masked draw: Set rebinds it to the top clip's mask and box just before
        /// it is assigned to renderParams.mask.
        /// </summary>
        private ScanlineMask maskParams;
        /// <summary>
        /// One cell pool serves every PolygonRasterizer built here, so each method that rasterizes
        /// calls Rewind on it first to discard the cells of the previous operation.
        /// </summary>
        private CellPool scanBuffer;

        /// <summary>
        /// Starting transform for FillPattern, combined there with each pattern's own matrix; it is
        /// independent of currentMatrix and baseMatrix.
        /// </summary>
        private PdfMatrix patternMatrix;

        /// <summary>
        /// Indexed by the integer value of PdfBlendMode. Slots 12 to 15 reuse NormalCompositor, the same
        /// type as slot 0, so those mode values draw with the slot 0 renderer.
        /// </summary>
        private BlendCompositor[] blendRenderers;

        /// <summary>
        /// Only stored and returned through GroupBounds; no method in this class reads it.
        /// </summary>
        private object userData;
        internal object GroupBounds
        {
            get { return userData; }
            set { userData = value; }
        }

        /// <summary>
        /// Transform applied to geometry. SetMatrix always rebuilds it as baseMatrix times the
        /// given matrix.
        /// </summary>
        private PdfMatrix currentMatrix;
        /// <summary>
        /// Left side of every SetMatrix product; changing it has no effect on currentMatrix until
        /// SetMatrix runs again.
        /// </summary>
        private PdfMatrix baseMatrix;
        internal PdfMatrix BaseMatrix { get { return baseMatrix; } }

        private PdfRenderingSurface surface;
        internal PdfRenderingSurface Surface { get { return surface; } }

        /// <summary>
        /// Starts with one root state whose clip box and initial box are both the full target
        /// surface bounds and whose blend mode is Normal.
        /// </summary>
        internal SurfaceCanvas(PdfRenderingSurface targetSurface)
        {
            surface = targetSurface;

            currentMatrix = new PdfMatrix();
            baseMatrix = new PdfMatrix();
            patternMatrix = new PdfMatrix();

            renderParams = new Scanline();
            scanBuffer = new CellPool();
            maskParams = new ScanlineMask();

            stateStack = new Stack<CanvasState>();
            ClipRegion clipState = new ClipRegion();
            clipState.initialBounds = new BoundingBox(targetSurface.Bounds);
            clipState.bounds = new BoundingBox(targetSurface.Bounds);
            CanvasState rootState = new CanvasState();
            rootState.clip = clipState;
            // The root entry is never popped, because RestoreState keeps at least one entry, so
            // every Peek in this class has a state to read.
            stateStack.Push(rootState);

            // Sixteen slots so each blend mode value from 0 to 15 indexes a compositor; the
            // drawing methods index this array directly with (int)blendMode, so the mode's integer
            // value must lie in that range.
            blendRenderers = new BlendCompositor[16];
            blendRenderers[0] = new NormalCompositor();
            blendRenderers[1] = new MultiplyCompositor();
            blendRenderers[2] = new ScreenCompositor();
            blendRenderers[3] = new OverlayCompositor();
            blendRenderers[4] = new DarkenCompositor();
            blendRenderers[5] = new LightenCompositor();
            blendRenderers[6] = new ColorDodgeCompositor();
            blendRenderers[7] = new ColorBurnCompositor();
            blendRenderers[8] = new HardLightCompositor();
            blendRenderers[9] = new SoftLightCompositor();
            blendRenderers[10] = new DifferenceCompositor();
            blendRenderers[11] = new ExclusionCompositor();
            blendRenderers[12] = new NormalCompositor();
            blendRenderers[13] = new NormalCompositor();
            blendRenderers[14] = new NormalCompositor();
            blendRenderers[15] = new NormalCompositor();
        }

        /// <summary>
        /// Returns the top clip's mask field, which is null when that clip has none.
        /// </summary>
        internal IMaskRenderingSurface GetSoftMask()
        {
            return stateStack.Peek().clip.mask;
        }

        /// <summary>
        /// The product is rebuilt from a fresh copy of baseMatrix on each call, so calls do not
        /// accumulate: SetMatrix(A) then SetMatrix(B) leaves baseMatrix times B, not baseMatrix
        /// times A times B.
        /// </summary>
        internal void SetMatrix(PdfMatrix matrix)
        {
            currentMatrix = new PdfMatrix(baseMatrix);
            currentMatrix.Multiply(matrix);
        }

        /// <summary>
        /// Stores a new PdfMatrix built from the argument rather than the argument itself;
        /// currentMatrix keeps the old base until SetMatrix is called again.
        /// </summary>
        internal void SetBaseMatrix(PdfMatrix matrix)
        {
            baseMatrix = new PdfMatrix(matrix);    
        }

        internal void SetPatternMatrix(PdfMatrix matrix)
        {
            patternMatrix = new PdfMatrix(matrix);
        }

        /// <summary>
        /// Reports the top state's clip box as its left and top corner plus its width and height.
        /// </summary>
        internal void GetClipBounds(ref int x, ref int y, ref int width, ref int height)
        {
            CanvasState currentFOPS = stateStack.Peek();
            x = currentFOPS.clip.bounds.X1;
            y = currentFOPS.clip.bounds.Y1;
            width = currentFOPS.clip.bounds.Width;
            height = currentFOPS.clip.bounds.Height;
        }

        internal void Clear(byte channel0, byte channel1, byte channel2, byte channel3)
        {
            surface.Clear(channel0, channel1, channel2, channel3);
        }

        /// <summary>
        /// Pushes a copy of the top state, so clip and blend changes made afterwards affect only
        /// the copy; the name tags the entry so RestoreState(name) can unwind back past it.
        /// </summary>
        internal void SaveState(string name)
        {
            CanvasState state = new CanvasState(stateStack.Peek());
            state.name = name;
            stateStack.Push(state);
        }

        /// <summary>
        /// Changes only the top entry, so the previous mode returns once RestoreState pops that
        /// entry.
        /// </summary>
        internal void SetBlendMode(PdfBlendMode blendMode)
        {
            stateStack.Peek().blendMode = blendMode;    
        }

        internal PdfBlendMode GetBlendMode()
        {
            return stateStack.Peek().blendMode;    
        }

        /// <summary>
        /// Never pops the root. A null name pops one entry; otherwise entries are popped until one
        /// carrying that name has been removed. With the stack root, A, B named "x", C,
        /// RestoreState("x") pops C and B and leaves root and A; a name that matches no entry pops
        /// everything down to the root.
        /// </summary>
        internal void RestoreState(String name)
        {
            if(stateStack.Count > 1)
            {
                CanvasState currentFOPS;

                if(name != null)
                {
                    currentFOPS = stateStack.Pop();
                    for (; currentFOPS.name != name;)
                    {
                        // Stops with only the root left even when no popped entry carried the
                        // name.
                        if(stateStack.Count <= 1)
                        {
                            break;
                        }

                        currentFOPS = stateStack.Pop();
                    }
                }
                else
                {
                    stateStack.Pop();
                }
            }
        }

        /// <summary>
        /// Strokes the path in a solid colour with the top blend mode. The outline is flattened in
        /// path coordinates with the identity matrix, and currentMatrix is handed to AddStroke
        /// together with the stroke settings. renderFlag goes to AddStroke, not to
        /// renderParams.aliased.
        /// </summary>
        internal void StrokePath(GraphicPath path, StrokeContext stroke, Boolean renderFlag, Byte[] color)
        {
            scanBuffer.Rewind();

            Double expansion = currentMatrix.Expansion;
            if (expansion < 1) // cannot go less than 1 as this would create blurry lines
            {
                expansion = 1;
            }

            FlattenedPath clippingPath = new FlattenedPath(expansion);
            clippingPath.Flatten(path.Start, new PdfMatrix(), false);

            CanvasState currentFOPS = stateStack.Peek();
            // The rasterizer is bounded by the top clip's box; the clip mask, if any, is applied
            // separately through renderParams during the sweep.
            PolygonRasterizer rasterizer = new PolygonRasterizer(scanBuffer);
            rasterizer.SetClipBox(currentFOPS.clip.bounds.X1, currentFOPS.clip.bounds.Y1, currentFOPS.clip.bounds.X2, currentFOPS.clip.bounds.Y2);          
            rasterizer.AddStroke(clippingPath, stroke, currentMatrix, 1.0f, false, renderFlag);

            // Packs color[3] into the top byte, then color[0], color[1] and color[2]: {255, 128,
            // 0, 255} gives 0xFFFF8000. When color[3] is 128 or more the int is negative but keeps
            // the same bit pattern.
            int argb = (color[3] << 24) + (color[0] << 16) + (color[1] << 8) + color[2];

            SpanRenderer spanRenderer = surface.DisableForm(argb);
            // The compositor for the top blend mode replaces whatever the renderer returned by
            // DisableForm held.
            spanRenderer.compositor = blendRenderers[(int)currentFOPS.blendMode];

            // Binds the shared maskParams to the clip mask, positioned at the clip box's corner
            // and sized by its width and height; with no mask the sweep runs without one.
            if (currentFOPS.clip.mask != null)
            {
                maskParams.Set(currentFOPS.clip.mask, currentFOPS.clip.bounds.X1, currentFOPS.clip.bounds.Y1, currentFOPS.clip.bounds.Width, currentFOPS.clip.bounds.Height);
                renderParams.mask = maskParams;
            }
            else
            {
                renderParams.mask = null;
            }

            ScanlineSweeper renderer = new ScanlineSweeper();
            renderer.RenderSolid(rasterizer, renderParams, spanRenderer, false);
        }

        /// <summary>
        /// Fills the path with a solid colour. Unlike StrokePath, the path is flattened straight
        /// through currentMatrix into device space with tolerance 1, and renderFlag sets
        /// renderParams.aliased for this sweep only.
        /// </summary>
        internal void FillPath(GraphicPath path, PdfFillMode fillMode, Boolean renderFlag, Byte[] color)
        {
            scanBuffer.Rewind();

            FlattenedPath clippingPath = new FlattenedPath(1);
            clippingPath.Flatten(path.Start, currentMatrix, true);

            CanvasState currentFOPS = stateStack.Peek();
            PolygonRasterizer rasterizer = new PolygonRasterizer(scanBuffer);
            rasterizer.SetClipBox(currentFOPS.clip.bounds.X1, currentFOPS.clip.bounds.Y1, currentFOPS.clip.bounds.X2, currentFOPS.clip.bounds.Y2);
            rasterizer.AddPolylines(clippingPath, 0);
            rasterizer.SetFillMode(fillMode);

            Int32 argb = (color[3] << 24) + (color[0] << 16) + (color[1] << 8) + color[2];
            SpanRenderer spanRenderer = surface.DisableForm(argb);
            renderParams.aliased = renderFlag;
            spanRenderer.compositor = blendRenderers[(int)currentFOPS.blendMode];

            if (currentFOPS.clip.mask != null)
            {
                maskParams.Set(currentFOPS.clip.mask, currentFOPS.clip.bounds.X1, currentFOPS.clip.bounds.Y1, currentFOPS.clip.bounds.Width, currentFOPS.clip.bounds.Height);
                renderParams.mask = maskParams;
            }
            else
            {
                renderParams.mask = null;
            }

            ScanlineSweeper renderer = new ScanlineSweeper();
            renderer.RenderSolid(rasterizer, renderParams, spanRenderer, false);
            // Resets the shared flag so later strokes, clips and images do not inherit this fill's
            // setting.
            renderParams.aliased = false;
        }

        /// <summary>
        /// Narrows the top state's clip to the path, or to its stroke outline when stroke is not
        /// null, by sweeping coverage into a new mask surface and passing it with its box to
        /// ClipRegion.SetClip. When the clip is collecting and clipFlag is set, the new shape is
        /// neither limited by the current clip box nor rendered through the current mask.
        /// </summary>
        internal void ClipPath(GraphicPath path, StrokeContext stroke, PdfFillMode fillMode, Boolean clipFlag)
        {
            scanBuffer.Rewind();

            FlattenedPath clippingPath = new FlattenedPath(1);
            // As in StrokePath, a stroked clip is flattened untransformed and currentMatrix goes
            // to AddStroke; a filled clip is flattened into device space.
            if (stroke != null)
            {
                clippingPath.Flatten(path.Start, new PdfMatrix(), false);
            }
            else
            {
                clippingPath.Flatten(path.Start, currentMatrix, true);
            }

            CanvasState currentFOPS = stateStack.Peek();
            PolygonRasterizer rasterizer = new PolygonRasterizer(scanBuffer);
            if (currentFOPS.clip.collecting && clipFlag)
            {
                // A box far wider than any surface, so the shape keeps its full extent instead of
                // being cut to the current clip box.
                rasterizer.SetClipBox(-999999.0f, -999999.0f, 999999.0f, 999999.0f);
            }
            else
            {
                rasterizer.SetClipBox(currentFOPS.clip.bounds.X1, currentFOPS.clip.bounds.Y1, currentFOPS.clip.bounds.X2, currentFOPS.clip.bounds.Y2);
            }

            IMaskRenderingSurface maskSurface;

            if (stroke != null)
            {
                // Scale passed to AddStroke in place of the fixed 1 that StrokePath uses: |M11|,
                // or |M12| when M11 is nearly zero. For a 90 degree rotation with M11 = 0 and M12
                // = -2 the scale is 2.
                Double lineScale = Math.Abs(currentMatrix.M11);
                if (lineScale < 0.0001)
                {
                    lineScale = Math.Abs(currentMatrix.M12);
                }

                rasterizer.AddStroke(clippingPath, stroke, currentMatrix, lineScale, false, false);
            }
            else
            {
                rasterizer.AddPolylines(clippingPath, 0);
                rasterizer.SetFillMode(fillMode);
            }

            maskSurface = null;
            // The box comes from the cells actually produced, with the maxima made exclusive:
            // cells from x 10 to 19 and y 5 to 8 give 10,5 to 20,9, which is 10 wide and 4 high.
            // Without cells the box is default-constructed.
            BoundingBox bounds = rasterizer.cells.HasCells ? new BoundingBox(rasterizer.cells.minX, rasterizer.cells.minY, rasterizer.cells.maxX + 1, rasterizer.cells.maxY + 1) : new BoundingBox();

            // Outside the collecting case only the right and bottom edges are pulled in to the
            // current clip box.
            if (!(currentFOPS.clip.collecting && clipFlag))
            {
                if (bounds.X2 > currentFOPS.clip.bounds.X2)
                {
                    bounds.X2 = currentFOPS.clip.bounds.X2;
                }

                if (bounds.Y2 > currentFOPS.clip.bounds.Y2)
                {
                    bounds.Y2 = currentFOPS.clip.bounds.Y2;
                }
            }

            // An empty or inverted box leaves maskSurface null. That null is still passed to
            // SetClip below.
            if (bounds.X2 > bounds.X1 && bounds.Y2 > bounds.Y1)
            {
                // The new mask surface covers only the computed box; coverage is swept into it
                // through its mask renderer.
                maskSurface = surface.CloseActivator(bounds.X1, bounds.Y1, bounds.Width, bounds.Height);
                SpanRenderer spanRenderer = (maskSurface.GetMaskRenderer() as SpanRenderer);

                // This case is rendered without the old mask because SetClip below is given the
                // old mask to combine with.
                if(currentFOPS.clip.mask != null && currentFOPS.clip.collecting && clipFlag)
                {
                    renderParams.mask = null;
                }
                else
                {
                    if (currentFOPS.clip.mask != null)
                    {
                        maskParams.Set(currentFOPS.clip.mask, currentFOPS.clip.bounds.X1, currentFOPS.clip.bounds.Y1, currentFOPS.clip.bounds.Width, currentFOPS.clip.bounds.Height);
                        renderParams.mask = maskParams;
                    }
                    else
                    {
                        renderParams.mask = null;
                    }
                }

                ScanlineSweeper renderer = new ScanlineSweeper();
                renderer.RenderSolid(rasterizer, renderParams, spanRenderer, false);
            }

            // Called on the top state only, so RestoreState discards this clip along with that
            // entry.
            currentFOPS.clip.SetClip(maskSurface, bounds, clipFlag);
        }

        /// <summary>
        /// Clips to an integer rectangle without rasterizing: x 50, y 20, width 100, height 40
        /// becomes the box 50,20 to 150,60, which is then intersected with the current clip box.
        /// </summary>
        internal void ClipRect(int x, int y, int width, int height)
        {
            CanvasState currentFOPS = stateStack.Peek();

            BoundingBox clipBounds = new BoundingBox(x, y, x + width, y + height);
            clipBounds = BoundingBox.Intersect(clipBounds, currentFOPS.clip.bounds);

            IMaskRenderingSurface mask = null;
            // When the clip has a soft mask, the part of it inside the new box becomes the mask;
            // otherwise SetClip gets null, in both cases with clipFlag false.
            if(currentFOPS.clip.softMask != null)
            {
                mask = currentFOPS.clip.softMask.Extract(clipBounds);
            }

            currentFOPS.clip.SetClip(mask, clipBounds, false);
        }

        /// <summary>
        /// Hands the mask to the top clip region, so it applies until that state is restored.
        /// </summary>
        internal void SetSoftMask(IMaskRenderingSurface mask)
        {
            CanvasState currentFOPS = stateStack.Peek();
            currentFOPS.clip.ApplySoftMask(mask);    
        }

        /// <summary>
        /// Draws an image source over the area the unit square covers under currentMatrix. Each
        /// source gets an ImageInterpolator built from the inverse of currentMatrix combined with a
        /// 1/width, 1/height scale; for a 200 by 100 image the scale factors are 0.005 and 0.01.
        /// The area is rasterized within the current clip box and mask, and RenderImage takes pixel
        /// values from image.
        /// </summary>
        internal void DrawImageSource(ImageSpanSource image, ImageSpanSource mask, Boolean renderFlag)
        {
            PdfMatrix imageMatrix = new PdfMatrix(currentMatrix);
            imageMatrix.Multiply(PdfMatrix.ScaledMatrix(1.0 / image.Image.Width, 1.0 / image.Image.Height));
            imageMatrix.Invert();
            image.Interpolator = new ImageInterpolator(imageMatrix);

            // The mask gets its own inverse from its own dimensions, since they may differ from
            // the image's, and MakeMask is then called on it.
            if (mask != null)
            {
                PdfMatrix maskMatrix = new PdfMatrix(currentMatrix);
                maskMatrix.Multiply(PdfMatrix.ScaledMatrix(1.0 / mask.Image.Width, 1.0 / mask.Image.Height));
                maskMatrix.Invert();

                mask.Interpolator = new ImageInterpolator(maskMatrix);

                mask.MakeMask();
            }

            scanBuffer.Rewind();

            // create transformed clipping path

            var unitSquare = new GraphicPath();
            unitSquare.SearchOutline(0, 0);
            unitSquare.ShowServer(1, 0);
            unitSquare.ShowServer(1, 1);
            unitSquare.ShowServer(0, 1);
            unitSquare.JoinSymbol();

            FlattenedPath clippingPath = new FlattenedPath(1.0f);
            // Flattened straight into device space, so the rasterized polygon is the image's
            // footprint on the surface.
            clippingPath.Flatten(unitSquare.Start, currentMatrix, true);

            CanvasState currentFOPS = stateStack.Peek();

            PolygonRasterizer lrs = new PolygonRasterizer(scanBuffer);
            lrs.SetClipBox(currentFOPS.clip.bounds.X1, currentFOPS.clip.bounds.Y1, currentFOPS.clip.bounds.X2, currentFOPS.clip.bounds.Y2);
            lrs.AddPolylines(clippingPath, 0);

            ScanlineSweeper lr;

            // Colour 0 is only a placeholder, because pixel values come from the image source
            // passed to RenderImage.
            SpanRenderer pi = surface.DisableForm(0);
            pi.compositor = blendRenderers[(int)currentFOPS.blendMode];

            if (currentFOPS.clip.mask != null)
            {
                maskParams.Set(currentFOPS.clip.mask, currentFOPS.clip.bounds.X1, currentFOPS.clip.bounds.Y1, currentFOPS.clip.bounds.Width, currentFOPS.clip.bounds.Height);
                renderParams.mask = maskParams;
            }
            else
            {
                renderParams.mask = null;
            }

            lr = new ScanlineSweeper();
            // renderFlag applies only to this sweep and is reset afterwards, as in FillPath.
            renderParams.aliased = renderFlag;
            lr.RenderImage(lrs, renderParams, pi, image);
            renderParams.aliased = false;
        }

        /// <summary>
        /// Measures the device lengths of two unit-square edges: width from (0,0) to (1,0) and
        /// height from (1,0) to (1,1), each rounded to nearest by adding 0.5 and truncating. A
        /// matrix scaling x by 300 and y by 150 gives 300 and 150; the same matrix rotated 90
        /// degrees gives the same numbers, since only lengths count.
        /// </summary>
        private void MeasureImageSize(out int width, out int height)
        {
            PdfPoint vpoh1 = currentMatrix.TransformPoint(0, 0);
            PdfPoint vpoh2 = currentMatrix.TransformPoint(1, 0);
            PdfPoint vpov2 = currentMatrix.TransformPoint(1, 1);
            width = (Int32)(Math.Sqrt((vpoh2.X - vpoh1.X) * (vpoh2.X - vpoh1.X) + (vpoh2.Y - vpoh1.Y) * (vpoh2.Y - vpoh1.Y)) + 0.5);
            height = (Int32)(Math.Sqrt((vpov2.X - vpoh2.X) * (vpov2.X - vpoh2.X) + (vpov2.Y - vpoh2.Y) * (vpov2.Y - vpoh2.Y)) + 0.5);
        }

        /// <summary>
        /// Draws a colour image with its opacity turned into a 0 to 255 byte and no mask.
        /// </summary>
        internal void DrawColorImage(PdfVisualImage image, Double opacity, Boolean renderFlag)
        {
            Int32 pixelWidth;
            Int32 pixelHeight;

            MeasureImageSize(out pixelWidth, out pixelHeight);

            ImageSpanSource source;

            
            // Filtered when the device size does not exceed the pixel size on either axis, or when
            // Interpolate is set; nearest-neighbour only for enlargement without Interpolate. A
            // 100 by 100 image drawn at 300 by 50 is enlarged horizontally, so it uses the nearest
            // source unless Interpolate is true.
            if (pixelWidth <= image.Width && pixelHeight <= image.Height || image.Interpolate)
            {
                // Opacity 0.5 gives 0.5 * 255 + 0.5 = 128; opacity 1 gives 255.
                source = new FilteredColorImageSource(image, null, (Byte)(opacity * 255 + 0.5));
            }
            else
            {
                source = new NearestColorImageSource(image, null, (Byte)(opacity * 255 + 0.5));
            }

            DrawImageSource(source, null, renderFlag);
        }

        /// <summary>
        /// Draws the image through FilteredRgbaImageSource whatever its scale, with an optional
        /// mask source built from image.Mask by the same filtered-or-nearest rule, applied to the
        /// mask's own size and Interpolate flag.
        /// </summary>
        internal void DrawMaskedImage(PdfVisualImage image, Double opacity, Boolean renderFlag)
        {
            Int32 pixelWidth;
            Int32 pixelHeight;

            MeasureImageSize(out pixelWidth, out pixelHeight);

            ImageSpanSource source;
            ImageSpanSource maskSource = null;

            if (image.Mask != null)
            {
                // Only 1-bit and 8-bit masks produce a mask source; any other depth leaves
                // maskSource null, which is the same as having no mask.
                switch (image.Mask.BitsPerComponent)
                {
                    case 1:
                        {
                            // 1-bit masks go through a palette source with this fixed decode
                            // table; the mask's opacity byte is the same as the image's.
                            Byte[] decode = new Byte[]{0, 0, 0, 255, 255, 255, 255, 255};

                            if (pixelWidth <= image.Mask.Width && pixelHeight <= image.Mask.Height || image.Mask.Interpolate)
                            {
                                ImageFilter editor = new ImageFilter();
                                editor.Set(new BilinearFilterKernel(), true);
                                maskSource = new FilteredPaletteImageSource(image.Mask, null, editor, decode, (Byte)(opacity * 255 + 0.5));
                            }
                            else
                            {
                                maskSource = new NearestPaletteImageSource(image.Mask, null, decode, (Byte)(opacity * 255 + 0.5));
                            }
                        }
                        break;

                    case 8:
                        {
                            if (pixelWidth <= image.Mask.Width && pixelHeight <= image.Mask.Height || image.Mask.Interpolate)
                            {
                                ImageFilter editor = new ImageFilter();
                                editor.Set(new BilinearFilterKernel(), true);
                                maskSource = new Filtered8BitImageSource(image.Mask, null, editor, (Byte)(opacity * 255 + 0.5));
                            }
                            else
                            {
                                maskSource = new Nearest8BitImageSource(image.Mask, null, (Byte)(opacity * 255 + 0.5));
                            }
                        }
                        break;
                }
            }

            // The mask is passed both inside the image source and to DrawImageSource, so it gets its
            // own inverse matrix there.
            source = new FilteredRgbaImageSource(image, null, (Byte)(opacity * 255 + 0.5), maskSource);

            DrawImageSource(source, maskSource, renderFlag);
        }

        /// <summary>
        /// Same filtered-or-nearest choice as DrawColorImage; the filtered 8-bit source also gets a
        /// bilinear ImageFilter.
        /// </summary>
        internal void Draw8BitImage(PdfVisualImage image, Double opacity, Boolean renderFlag)
        {
            Int32 pixelWidth;
            Int32 pixelHeight;

            MeasureImageSize(out pixelWidth, out pixelHeight);

            ImageSpanSource source;

            if (pixelWidth <= image.Width && pixelHeight <= image.Height || image.Interpolate)
            {
                ImageFilter editor = new ImageFilter();
                editor.Set(new BilinearFilterKernel(), true);
                source = new Filtered8BitImageSource(image, null, editor, (Byte)(opacity * 255 + 0.5));
            }
            else
            {
                source = new Nearest8BitImageSource(image, null, (Byte)(opacity * 255 + 0.5));
            }

            DrawImageSource(source, null, renderFlag);
        }

        /// <summary>
        /// Palette images follow the same rule; decode is handed unchanged to whichever palette
        /// source is chosen.
        /// </summary>
        internal void DrawPaletteImage(PdfVisualImage image, Byte[] decode, double opacity, bool renderFlag)
        {
            Int32 pixelWidth;
            Int32 pixelHeight;

            MeasureImageSize(out pixelWidth, out pixelHeight);

            ImageSpanSource source;

            if (pixelWidth <= image.Width && pixelHeight <= image.Height || image.Interpolate)
            {
                ImageFilter editor = new ImageFilter();
                editor.Set(new BilinearFilterKernel(), true);
                source = new FilteredPaletteImageSource(image, null, editor, decode, (Byte)(opacity * 255 + 0.5));
            }
            else
            {
                source = new NearestPaletteImageSource(image, null, decode, (Byte)(opacity * 255 + 0.5));
            }

            DrawImageSource(source, null, renderFlag);
        }

        /// <summary>
        /// A bilevel source is used only in the filtered case; the nearest case uses
        /// NearestPaletteImageSource with the same decode array.
        /// </summary>
        internal void DrawBilevelImage(PdfVisualImage image, Byte[] decode, Double opacity, Boolean renderFlag)
        {
            Int32 pixelWidth;
            Int32 pixelHeight;

            MeasureImageSize(out pixelWidth, out pixelHeight);

            ImageSpanSource source;

            if (pixelWidth <= image.Width && pixelHeight <= image.Height || image.Interpolate)
            {
                ImageFilter editor = new ImageFilter();
                editor.Set(new BilinearFilterKernel(), true);
                source = new FilteredBilevelImageSource(image, null, editor, decode, (Byte)(opacity * 255 + 0.5));
            }
            else
            {
                source = new NearestPaletteImageSource(image, null, decode, (Byte)(opacity * 255 + 0.5));
            }

            DrawImageSource(source, null, renderFlag);
        }

        /// <summary>
        /// Copies all of source to destX, destY: the source corner is its Bounds corner,
        /// source.parentColor and source.nodePosition fill the width and height parameters, and no
        /// mask is used.
        /// </summary>
        internal void DrawSurface(PdfRenderingSurface source, int destX, int destY)
        {
            DrawSurface(source, source.Bounds.X1, source.Bounds.Y1, source.parentColor, source.nodePosition, destX, destY, null, 0);
        }

        /// <summary>
        /// Blends a rectangle of another surface onto this one with the top state's blend mode. The
        /// top clip box and clip mask are not used here; only the mask argument, with maskMode,
        /// reaches BlendSurface.
        /// </summary>
        internal void DrawSurface(PdfRenderingSurface source, int srcX, int srcY, int width, int height, int destX, int destY, IMaskRenderingSurface mask, int maskMode)
        {
            SpanRenderer spanRenderer = surface.DisableForm(0);

            CanvasState currentFOPS = stateStack.Peek();

            spanRenderer.compositor = blendRenderers[(int)currentFOPS.blendMode];
            spanRenderer.BlendSurface(source, srcX, srcY, width, height, destX, destY, mask, maskMode);
        }

        /// <summary>
        /// Fills the top clip box with copies of the pattern tile. Tiles are copied onto a
        /// temporary surface the size of the clip box through a second SurfaceCanvas, and that
        /// surface is then blended onto this one at the clip corner with the top clip mask. Tile
        /// positions come from patternMatrix times the pattern matrix, either in integer steps
        /// (direct copy) or by transforming each tile origin.
        /// </summary>
        internal void FillPattern(GraphicPattern pattern, Double opacity)
        {
            CanvasState currentFOPS = stateStack.Peek();
            // Nothing can show through an empty clip box, so no temporary surface is made.
            if (currentFOPS.clip.bounds.Width == 0 || currentFOPS.clip.bounds.Height == 0)
            {
                return;
            }

            BoundingBox vcbs1 = currentFOPS.clip.bounds;
            PdfRenderingSurface vr1 = pattern.Tile;

            PdfMatrix vpom1 = new PdfMatrix(patternMatrix);
            vpom1.Multiply(pattern.Matrix);
            bool vDirectCopy = false;
            // Direct copy needs tiles that abut exactly, with the bounding box at the origin and
            // one step in size, and a transform that IsScaled or Is90Rotated accepts; then tile k
            // lies k device tile widths from the origin.
            if (pattern.Bbox[0] == 0 && pattern.Bbox[1] == 0 && pattern.Bbox[2] == pattern.XStep && pattern.Bbox[3] == pattern.YStep && (vpom1.IsScaled() || vpom1.Is90Rotated()))
            {
                vDirectCopy = true;
            }

            Double[] vtrr1 = vpom1.TransformRectangle(pattern.Bbox[0], pattern.Bbox[1], pattern.Bbox[2], pattern.Bbox[3]);
            Double vw1 = vtrr1[2] - vtrr1[0];
            Double vh1 = vtrr1[3] - vtrr1[1];
            // Truncated device tile size, raised to at least 1 because the direct-copy branch
            // divides by it: a tile 0.6 pixels wide gives 1.
            Int32 vw2 = (Int32)vw1;
            Int32 vh2 = (Int32)vh1;
            if (vw2 == 0)
            {
                vw2 = 1;
            }

            if (vh2 == 0)
            {
                vh2 = 1;
            }

            PdfMatrix vpom2 = new PdfMatrix(vpom1);
            vpom2.Invert();
            // The clip box mapped back into pattern space gives the range of tile indices that can
            // touch it, widened by the bounding box. With XStep 10, Bbox from 0 to 10 and a
            // pattern-space clip from x 25 to 47, the columns run from floor((25 - 10) / 10) = 1
            // to ceil((47 - 0) / 10) = 5.
            Double[] vtrr2 = vpom2.TransformRectangle(currentFOPS.clip.bounds.X1, currentFOPS.clip.bounds.Y1, currentFOPS.clip.bounds.X2, currentFOPS.clip.bounds.Y2);
            Int32 vi1 = (Int32)Math.Floor((vtrr2[0] - pattern.Bbox[2]) / pattern.XStep);
            Int32 vi2 = (Int32)Math.Ceiling((vtrr2[2] - pattern.Bbox[0]) / pattern.XStep);
            Int32 vj1 = (Int32)Math.Floor((vtrr2[1] - pattern.Bbox[3]) / pattern.YStep);
            Int32 vj2 = (Int32)Math.Ceiling((vtrr2[3] - pattern.Bbox[1]) / pattern.YStep);

            if (vDirectCopy)
            {
                // Rounded device position of the pattern origin; the direct-copy range is
                // recomputed from it in whole tiles, and that result can only widen the range
                // found above.
                Int32 vox = (Int32)(vpom1.TX + 0.5);
                Int32 voy = (Int32)(vpom1.TY + 0.5);

                // Integer division rounds toward zero, so a clip edge left of the origin needs one
                // more step: X1 0, origin 25 and tile 10 give -25 / 10 = -2, lowered to -3, whose
                // tile starts at -5 and covers x 0.
                Int32 vk1 = (vcbs1.X1 - vox) / vw2;
                if (vcbs1.X1 < vox)
                {
                    vk1--;
                }

                if (vk1 < vi1)
                {
                    vi1 = vk1;
                }

                // For the far edges the test is <=, so an edge exactly on the origin also steps
                // back one tile.
                Int32 vk2 = (vcbs1.X2 - vox) / vw2;
                if (vcbs1.X2 <= vox)
                {
                    vk2--;
                }

                if (vk2 > vi2)
                {
                    vi2 = vk2;
                }

                Int32 vk3 = (vcbs1.Y1 - voy) / vh2;
                if (vcbs1.Y1 < voy)
                {
                    vk3--;
                }

                if (vk3 < vj1)
                {
                    vj1 = vk3;
                }

                Int32 vk4 = (vcbs1.Y2 - voy) / vh2;
                if (vcbs1.Y2 <= voy)
                {
                    vk4--;
                }

                if (vk4 > vj2)
                {
                    vj2 = vk4;
                }
            }

            // Offset of the transformed box's corner from the translation, added to each
            // transformed tile origin in the general loop.
            Double vox1 = vtrr1[0] - vpom1.TX;
            Double voy1 = vtrr1[1] - vpom1.TY;

            // Temporary surface the size of the clip box with its corner at 0,0, so tile positions
            // below are relative to the clip corner X1, Y1. The inner canvas has its own root
            // state, so tiles are copied with Normal blending.
            PdfRenderingSurface vimi1 = surface.CreateCompatibleSurface(0, 0, vcbs1.Width, vcbs1.Height);
            SurfaceCanvas view = new SurfaceCanvas(vimi1);

            // Called on pattern.Tile itself, before any tile is copied.
            if (pattern.ArgbFill != 0)
            {
                vr1.SetColorForOpaquePixels(pattern.ArgbFill);
            }

            // If the first tile of the range starts right of the clip's left edge, one more column
            // is added so no gap is left; rows follow the same rule below.
            Int32 vxpy1 = (Int32)(vpom1.TX + vi1 * vw1 - vcbs1.X1 + 0.5);
            if (vxpy1 > 0)
            {
                vi1--;
            }

            Int32 vypx1 = (Int32)(vpom1.TY + vj1 * vh1 - vcbs1.Y1 + 0.5);
            if (vypx1 > 0)
            {
                vj1--;
            }

            if (vDirectCopy)
            {
                for (Int32 vi = vi1; vi <= vi2; vi++)
                {
                    // Column offset from the clip's left edge, stepped by the unrounded device
                    // width vw1 and rounded to the nearest pixel; columns wholly left or right of
                    // the temporary surface are skipped.
                    vxpy1 = (Int32)(vpom1.TX + vi * vw1 - vcbs1.X1 + 0.5);
                    if(vxpy1 + pattern.Tile.Bounds.Width < 0)
                    {
                        continue;
                    }

                    if(vxpy1 >= vcbs1.Width)
                    {
                        continue;
                    }

                    Int32 vxpx1;
                    Int32 vxpx2;
                    Int32 vpwd1;
                    // A tile starting left of the surface is cut: at offset -4 with a 10-pixel
                    // tile, copying starts at tile x 4, lands at 0 and is 6 wide. The width is
                    // then also cut at the surface's right edge.
                    if (vxpy1 < 0)
                    {
                        vxpx2 = -vxpy1;
                        vxpx1 = 0;
                        vpwd1 = pattern.Tile.Bounds.Width + vxpy1;
                    }
                    else
                    {
                        vxpx2 = 0;
                        vxpx1 = vxpy1;
                        vpwd1 = pattern.Tile.Bounds.Width;
                    }

                    if (vxpx1 + vpwd1 > vcbs1.Width)
                    {
                        vpwd1 = vcbs1.Width - vxpx1;
                    }

                    // Rows use the same offset, skip and cut rules with vh1, the tile height and
                    // the clip height.
                    for (Int32 vj = vj1; vj <= vj2; vj++)
                    {
                        vypx1 = (Int32)(vpom1.TY + vj * vh1 - vcbs1.Y1 + 0.5);
                        if(vypx1 + pattern.Tile.Bounds.Height < 0)
                        {
                            continue;
                        }

                        if(vypx1 >= vcbs1.Height)
                        {
                            continue;
                        }

                        Int32 vypy1;
                        Int32 vypy2;
                        Int32 vphg1;
                        if (vypx1 < 0)
                        {
                            vypy1 = -vypx1;
                            vypy2 = 0;
                            vphg1 = pattern.Tile.Bounds.Height - vypy1;
                        }
                        else
                        {
                            vypy1 = 0;
                            vypy2 = vypx1;
                            vphg1 = pattern.Tile.Bounds.Height;
                        }

                        if (vypy2 + vphg1 > vcbs1.Height)
                        {
                            vphg1 = vcbs1.Height - vypy2;
                        }

                        // Source corner and size inside the tile, then destination corner on the
                        // temporary surface.
                        view.DrawSurface(vr1, vxpx2, vypy1, vpwd1, vphg1, vxpx1, vypy2, null, 0);
                    }
                }
            }
            else
            {
                for (Int32 vi = vi1; vi <= vi2; vi++)
                {
                    for (Int32 vj = vj1; vj <= vj2; vj++)
                    {
                        // Each tile origin in pattern space is transformed through vpom1 and
                        // shifted by the box corner offset, so every tile is placed by its own
                        // transformed position.
                        Double vdx = vi * pattern.XStep;
                        Double vdy = vj * pattern.YStep;
                        vpom1.TransformPoint(ref vdx, ref vdy);

                        vxpy1 = (Int32)(vdx + vox1 + 0.5) - vcbs1.X1;
                        // Here the extents come from pattern.Tile.parentColor and
                        // pattern.Tile.nodePosition rather than Tile.Bounds, but the skip and cut
                        // rules match the direct branch.
                        if(vxpy1 + pattern.Tile.parentColor < 0)
                        {
                            continue;
                        }
                        if(vxpy1 >= vcbs1.Width)
                        {
                            continue;
                        }

                        vypx1 = (Int32)(vdy + voy1 + 0.5) - vcbs1.Y1;
                        if(vypx1 + pattern.Tile.nodePosition < 0 || vypx1 >= vcbs1.Height)
                        {
                            continue;
                        }

                        Int32 vxpx1;
                        Int32 vxpx2;
                        Int32 vpwd1;
                        if (vxpy1 < 0)
                        {
                            vxpx2 = -vxpy1;
                            vxpx1 = 0;
                            vpwd1 = pattern.Tile.parentColor + vxpy1;
                        }
                        else
                        {
                            vxpx2 = 0;
                            vxpx1 = vxpy1;
                            vpwd1 = pattern.Tile.parentColor;
                        }

                        if (vxpx1 + vpwd1 > vcbs1.Width)
                        {
                            vpwd1 = vcbs1.Width - vxpx1;
                        }

                        Int32 vypy1;
                        Int32 vypy2;
                        Int32 vphg1;
                        if (vypx1 < 0)
                        {
                            vypy1 = -vypx1;
                            vypy2 = 0;
                            vphg1 = pattern.Tile.nodePosition - vypy1;
                        }
                        else
                        {
                            vypy1 = 0;
                            vypy2 = vypx1;
                            vphg1 = pattern.Tile.nodePosition;
                        }

                        if (vypy2 + vphg1 > vcbs1.Height)
                        {
                            vphg1 = vcbs1.Height - vypy2;
                        }

                        view.DrawSurface(vr1, vxpx2, vypy1, vpwd1, vphg1, vxpx1, vypy2, null, 0);
                    }
                }
            }

            // Adjust is called on the top clip's mask object itself, with the opacity as a byte,
            // before that mask is used for the final blend; opacity is used nowhere else, so with
            // no clip mask it has no effect here.
            IMaskRenderingSurface vmmi1 = currentFOPS.clip.mask;
            if (vmmi1 != null)
            {
                vmmi1.Adjust((Byte)(255.0f * opacity + 0.5));
            }

            // Blends the whole temporary surface back at the clip box corner with the top state's
            // blend mode and the clip mask; width and height come from vimi1.parentColor and
            // vimi1.nodePosition.
            DrawSurface(vimi1, 0, 0, vimi1.parentColor, vimi1.nodePosition, vcbs1.X1, vcbs1.Y1, vmmi1, 0);
        }
    }
}
