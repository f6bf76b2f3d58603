using Mivoza.Pdf.Graphics;

namespace Mivoza.Pdf.NetStandard
{
	/// <summary>
	/// Small math helpers of functions, images and visual objects. DrawingMath holds the
	/// same helpers under other names; these members hand on to it.
	/// </summary>
	internal static class PdfMath
	{
		/// <summary>
		/// a * b / 255 for two 0..255 components, rounded.
		/// </summary>
		internal static int RebuildControl(int a, int b)
		{
			return DrawingMath.MultiplyComponents(a, b);
		}

		/// <summary>
		/// Maps value linearly from fromMin..fromMax to toMin..toMax.
		/// </summary>
		internal static double UpdateRegistry(double value, double fromMinValue, double fromMaxValue, double toMinValue, double toMaxValue)
		{
			return DrawingMath.MapValue(value, fromMinValue, fromMaxValue, toMinValue, toMaxValue);
		}

		/// <summary>
		/// The smallest visual rectangle holding all points.
		/// </summary>
		internal static PdfVisualRectangle BuildBuilder(PdfPoint[] points)
		{
			return DrawingMath.GetBoundingRectangle(points);
		}
	}
}
