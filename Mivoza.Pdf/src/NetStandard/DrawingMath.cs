using Mivoza.Pdf.Graphics;

namespace Mivoza.Pdf.NetStandard
{
    class DrawingMath
    {
        /// <summary>
        /// Multiplies two 0..255 components and divides by 255 with rounding, using shifts. For
        /// example, 255*255 gives 255 and 128*128 gives 64.
        /// </summary>
        internal static int MultiplyComponents(int a, int b)
        {
            int product = a * b + 128;
            return (product + (product >> 8)) >> 8;
        }

        /// <summary>
        /// Maps value linearly from one range to another. A zero-width source range returns
        /// toMinValue instead of dividing by zero. For example, 5 in 0..10 maps to 50 in 0..100.
        /// </summary>
        internal static double MapValue(double value, double fromMinValue, double fromMaxValue, double toMinValue, double toMaxValue)
        {
            if (fromMinValue == fromMaxValue)
                return toMinValue;
            if (toMinValue == toMaxValue)
                return toMinValue;
            return toMinValue + (value - fromMinValue) * (toMaxValue - toMinValue) / (fromMaxValue - fromMinValue);
        }

        internal static PdfVisualRectangle GetBoundingRectangle(PdfPoint[] points)
        {
            // These are sentinels. An empty array gives a rectangle at (999999999, 999999999) with
            // negative width and height.
            double minX = 999999999;
            double maxX = -999999999;
            double minY = 999999999;
            double maxY = -999999999;
            for (int i = 0; i < points.Length; i++)
            {
                if (points[i].X < minX)
                    minX = points[i].X;
                if (points[i].X > maxX)
                    maxX = points[i].X;
                if (points[i].Y < minY)
                    minY = points[i].Y;
                if (points[i].Y > maxY)
                    maxY = points[i].Y;
            }

            return new PdfVisualRectangle(minX, minY, maxX - minX, maxY - minY);
        }
    }
}
