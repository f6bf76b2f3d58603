#if !NO_RENDERING

using System;
using Mivoza.Pdf.Rendering.RenderingSurfaces;

namespace Mivoza.Pdf.Rendering.Imaging
{
    /// <summary>
    /// Represents base class for error diffusion dithering filters. Row 0 of the weights spreads the
    /// error to the pixels right of the current one; each later row spreads it to the next image row,
    /// centred under the current pixel. The error is divided by the sum of all weights, except where
    /// the weights sum to 6 (Atkinson), which spreads 6/8 of the error.
    /// </summary>
    public class PdfErrorDiffusionDitheringFilter : PdfBinarizationFilter
    {
        private int[][] weights;
        private int divisor;

        /// <summary>
        /// Initializes a new instance of the <see cref="PdfErrorDiffusionDitheringFilter"/> class.
        /// </summary>
        /// <param name="weights">The error weights, one array per row starting with the current row.</param>
        public PdfErrorDiffusionDitheringFilter(int[][] weights)
        {
            this.weights = weights;
            foreach (int[] row in weights)
            {
                foreach (int w in row)
                {
                    divisor += w;
                }
            }
            if (divisor == 6)
            {
                divisor = 8;
            }
        }

        internal override void UpdateAspect(PdfByteRenderingSurface sourceConnector, PdfBlackWhiteRenderingSurface destConnector)
        {
            int width = sourceConnector.parentColor;
            int height = sourceConnector.nodePosition;
            byte[][] rows = new byte[height][];
            for (int y = 0; y < height; y++)
            {
                rows[y] = new byte[width];
                Buffer.BlockCopy(sourceConnector.Bitmap, y * width, rows[y], 0, width);
            }
            Diffuse(rows, width, destConnector.Bitmap, 0, (width + 7) / 8);
        }

        internal override void UpdateAspect(PdfGray8StripRenderingSurface sourceConnector, PdfBlackWhiteStripRenderingSurface destConnector)
        {
            int width = sourceConnector.parentColor;
            byte[][] dest = destConnector.Bitmap;
            byte[][] source = sourceConnector.Bitmap;
            byte[][] rows = new byte[source.Length][];
            for (int y = 0; y < source.Length; y++)
            {
                rows[y] = (byte[])source[y].Clone();
            }
            int stride = (width + 7) / 8;
            byte[] packed = new byte[stride * rows.Length];
            Diffuse(rows, width, packed, 0, stride);
            for (int y = 0; y < rows.Length; y++)
            {
                Buffer.BlockCopy(packed, y * stride, dest[y], 0, stride);
            }
        }

        /// <summary>
        /// Thresholds at 128 and packs the result most significant bit first; a set bit is white.
        /// </summary>
        private void Diffuse(byte[][] rows, int width, byte[] dest, int destOffset, int stride)
        {
            int height = rows.Length;
            int[][] errors = new int[weights.Length][];
            for (int i = 0; i < errors.Length; i++)
            {
                errors[i] = new int[width];
            }
            for (int y = 0; y < height; y++)
            {
                int[] current = errors[0];
                int rowStart = destOffset + y * stride;
                Array.Clear(dest, rowStart, stride);
                for (int x = 0; x < width; x++)
                {
                    int value = rows[y][x] + current[x];
                    int output = value < 128 ? 0 : 255;
                    if (output != 0)
                    {
                        dest[rowStart + (x >> 3)] |= (byte)(0x80 >> (x & 7));
                    }
                    int error = value - output;
                    for (int k = 0; k < weights[0].Length; k++)
                    {
                        if (x + k + 1 < width)
                        {
                            current[x + k + 1] += error * weights[0][k] / divisor;
                        }
                    }
                    for (int r = 1; r < weights.Length; r++)
                    {
                        int[] row = weights[r];
                        int start = x - row.Length / 2;
                        for (int k = 0; k < row.Length; k++)
                        {
                            int tx = start + k;
                            if (tx >= 0 && tx < width)
                            {
                                errors[r][tx] += error * row[k] / divisor;
                            }
                        }
                    }
                }
                // Shift the error rows up by one image row.
                for (int r = 0; r < errors.Length - 1; r++)
                {
                    errors[r] = errors[r + 1];
                }
                errors[errors.Length - 1] = current;
                Array.Clear(current, 0, width);
            }
        }
    }

    /// <summary>
    /// Represents error filter which uses Floyd-Steinberg error filter.
    /// </summary>
    public class PdfFloydSteinbergDitheringFilter : PdfErrorDiffusionDitheringFilter
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PdfFloydSteinbergDitheringFilter"/> class.
        /// </summary>
        public PdfFloydSteinbergDitheringFilter()
            : base(new int[][] { new int[] { 7 }, new int[] { 3, 5, 1 } })
        {
        }
    }

    /// <summary>
    /// Represents base class for ordered dithering filters: a pixel is white when its gray value is
    /// above the threshold the matrix holds for its position, the matrix repeating over the image.
    /// </summary>
    public class PdfOrderedDitheringFilter : PdfBinarizationFilter
    {
        private byte[,] thresholds;

        /// <summary>
        /// Initializes a new instance of the <see cref="PdfOrderedDitheringFilter"/> class.
        /// </summary>
        /// <param name="thresholds">The threshold matrix.</param>
        public PdfOrderedDitheringFilter(byte[,] thresholds)
        {
            this.thresholds = thresholds;
        }

        internal override void UpdateAspect(PdfByteRenderingSurface sourceConnector, PdfBlackWhiteRenderingSurface destConnector)
        {
            int width = sourceConnector.parentColor;
            int stride = (width + 7) / 8;
            for (int y = 0; y < sourceConnector.nodePosition; y++)
            {
                PackRow(sourceConnector.Bitmap, y * width, width, y, destConnector.Bitmap, y * stride);
            }
        }

        internal override void UpdateAspect(PdfGray8StripRenderingSurface sourceConnector, PdfBlackWhiteStripRenderingSurface destConnector)
        {
            byte[][] source = sourceConnector.Bitmap;
            for (int y = 0; y < source.Length; y++)
            {
                PackRow(source[y], 0, sourceConnector.parentColor, y, destConnector.Bitmap[y], 0);
            }
        }

        private void PackRow(byte[] source, int sourceOffset, int width, int y, byte[] dest, int destOffset)
        {
            Array.Clear(dest, destOffset, (width + 7) / 8);
            int rows = thresholds.GetLength(0);
            int columns = thresholds.GetLength(1);
            for (int x = 0; x < width; x++)
            {
                if (source[sourceOffset + x] > thresholds[y % rows, x % columns])
                {
                    dest[destOffset + (x >> 3)] |= (byte)(0x80 >> (x & 7));
                }
            }
        }
    }
}
#endif
