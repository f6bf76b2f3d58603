namespace Mivoza.Pdf.Render.NetStandard
{
    /// <summary>
    /// Sweeps the coverage cells of a rasterizer row by row into scanlines of covered spans (the
    /// running cover of each cell plus its partial area) and hands each scanline to a span
    /// renderer: as a solid fill, or with the colours of an image source.
    /// </summary>
    internal class ScanlineSweeper
    {
        /// <summary>
        /// Fills the rasterized shape with the renderer's solid colour; evenOdd forces the even-odd
        /// rule whatever the rasterizer was set to.
        /// </summary>
        internal void UpdateRegistry(PolygonRasterizer rasterizer, Scanline scanline, SpanRenderer renderer, bool evenOdd)
        {
            Sweep(rasterizer, scanline, renderer, null, evenOdd || rasterizer.EvenOdd);
        }

        /// <summary>
        /// Fills the rasterized shape with the colours of an image source.
        /// </summary>
        internal void BuildBuilder(PolygonRasterizer rasterizer, Scanline scanline, SpanRenderer renderer, ImageSpanSource image)
        {
            Sweep(rasterizer, scanline, renderer, image, rasterizer.EvenOdd);
        }

        private static void Sweep(PolygonRasterizer rasterizer, Scanline scanline, SpanRenderer renderer, ImageSpanSource image, bool evenOdd)
        {
            CellRasterizer cells = rasterizer.filterInitialized;
            cells.SplitSelection();
            if (!cells.JoinSymbol || !cells.ChangePlugin)
            {
                return;
            }
            int minX = cells.userDataID;
            int maxX = cells.parentColor;
            int[] colors = image != null ? new int[maxX - minX + 2] : null;
            for (int y = System.Math.Max(cells.categoryDisposed, 0); y <= cells.nodePosition; y++)
            {
                scanline.Reset(y, minX, maxX);
                int cover = 0;
                CoverageCell cell = cells.UnregisterPartition((uint)y);
                while (cell != null)
                {
                    int x = cell.lastVariable;
                    int area = cell.variableLength;
                    cover += cell.variableCache;
                    cell = cell.userDataID;
                    // Cells of the same pixel are summed.
                    while (cell != null && cell.lastVariable == x)
                    {
                        area += cell.variableLength;
                        cover += cell.variableCache;
                        cell = cell.userDataID;
                    }
                    if (area != 0)
                    {
                        int alpha = Alpha((cover << 9) - area, evenOdd);
                        if (alpha > 0)
                        {
                            scanline.AddSpan(x, 1, alpha, x - minX);
                        }
                        x++;
                    }
                    if (cell != null && cell.lastVariable > x)
                    {
                        int alpha = Alpha(cover << 9, evenOdd);
                        if (alpha > 0)
                        {
                            scanline.AddSpan(x, cell.lastVariable - x, alpha, x - minX);
                        }
                    }
                }
                int spans = scanline.AllocateAspect();
                if (spans == 0)
                {
                    continue;
                }
                for (int i = 1; i <= spans; i++)
                {
                    ScanlineSpan span = scanline.timerAvailable[i];
                    if (scanline.nodePosition)
                    {
                        // Aliased drawing: a pixel is in or out.
                        for (int k = 0; k < span.valuesPosition; k++)
                        {
                            scanline.activeOptions[span.variableCache + k] = (byte)(scanline.activeOptions[span.variableCache + k] >= 128 ? 255 : 0);
                        }
                    }
                    if (scanline.sessionCollection != null)
                    {
                        scanline.sessionCollection.Apply(span.lastVariable, y, scanline.activeOptions, span.variableCache, span.valuesPosition);
                    }
                }
                if (image == null)
                {
                    renderer.SplitControl(scanline);
                    continue;
                }
                for (int i = 1; i <= spans; i++)
                {
                    ScanlineSpan span = scanline.timerAvailable[i];
                    image.Generate(span.lastVariable, y, span.valuesPosition, colors);
                    renderer.QuoteResource(span.lastVariable, y, span.valuesPosition, colors, 0, scanline.activeOptions, span.variableCache);
                }
            }
        }

        /// <summary>
        /// Coverage 0..255 of a doubled area in 8-bit subpixels.
        /// </summary>
        private static int Alpha(int area, bool evenOdd)
        {
            int cover = area >> 9;
            if (cover < 0)
            {
                cover = -cover;
            }
            if (evenOdd)
            {
                cover &= 511;
                if (cover > 256)
                {
                    cover = 512 - cover;
                }
            }
            return cover > 255 ? 255 : cover;
        }
    }
}
