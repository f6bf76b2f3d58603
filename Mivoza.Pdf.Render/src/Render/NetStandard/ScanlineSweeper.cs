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
        internal void RenderSolid(PolygonRasterizer rasterizer, Scanline scanline, SpanRenderer renderer, bool evenOdd)
        {
            Sweep(rasterizer, scanline, renderer, null, evenOdd || rasterizer.EvenOdd);
        }

        /// <summary>
        /// Fills the rasterized shape with the colours of an image source.
        /// </summary>
        internal void RenderImage(PolygonRasterizer rasterizer, Scanline scanline, SpanRenderer renderer, ImageSpanSource image)
        {
            Sweep(rasterizer, scanline, renderer, image, rasterizer.EvenOdd);
        }

        private static void Sweep(PolygonRasterizer rasterizer, Scanline scanline, SpanRenderer renderer, ImageSpanSource image, bool evenOdd)
        {
            CellRasterizer cells = rasterizer.cells;
            cells.SortCells();
            if (!cells.HasCells || !cells.IsSorted)
            {
                return;
            }
            int minX = cells.minX;
            int maxX = cells.maxX;
            int[] colors = image != null ? new int[maxX - minX + 2] : null;
            for (int y = System.Math.Max(cells.minY, 0); y <= cells.maxY; y++)
            {
                scanline.Reset(y, minX, maxX);
                int cover = 0;
                CoverageCell cell = cells.GetRowCells((uint)y);
                while (cell != null)
                {
                    int x = cell.x;
                    int area = cell.area;
                    cover += cell.cover;
                    cell = cell.nextInRow;
                    // Cells of the same pixel are summed.
                    while (cell != null && cell.x == x)
                    {
                        area += cell.area;
                        cover += cell.cover;
                        cell = cell.nextInRow;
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
                    if (cell != null && cell.x > x)
                    {
                        int alpha = Alpha(cover << 9, evenOdd);
                        if (alpha > 0)
                        {
                            scanline.AddSpan(x, cell.x - x, alpha, x - minX);
                        }
                    }
                }
                int spans = scanline.GetSpanCount();
                if (spans == 0)
                {
                    continue;
                }
                for (int i = 1; i <= spans; i++)
                {
                    ScanlineSpan span = scanline.spans[i];
                    if (scanline.aliased)
                    {
                        // Aliased drawing: a pixel is in or out.
                        for (int k = 0; k < span.length; k++)
                        {
                            scanline.covers[span.coverOffset + k] = (byte)(scanline.covers[span.coverOffset + k] >= 128 ? 255 : 0);
                        }
                    }
                    if (scanline.mask != null)
                    {
                        scanline.mask.Apply(span.x, y, scanline.covers, span.coverOffset, span.length);
                    }
                }
                if (image == null)
                {
                    renderer.RenderSpans(scanline);
                    continue;
                }
                for (int i = 1; i <= spans; i++)
                {
                    ScanlineSpan span = scanline.spans[i];
                    image.Generate(span.x, y, span.length, colors);
                    renderer.BlendColors(span.x, y, span.length, colors, 0, scanline.covers, span.coverOffset);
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
