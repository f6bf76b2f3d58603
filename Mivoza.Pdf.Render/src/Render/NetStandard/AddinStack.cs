/*
 * Holds shared compile-time constants and nothing else: a symmetric integer range of minus to plus
 * 2^20, the double-precision machine epsilon (2^-52), the square root of two, a single-precision
 * pi, and four more integer values.
 */
namespace Mivoza.Pdf.Render.NetStandard
{
	internal class AddinStack
	{
		internal const int MinProgressValue = -1048576;

		internal const int MaxProgressValue = 1048576;

		internal const double Epsilon = 2.220446049250313E-16;

		internal const double Sqrt2 = 1.4142135623730951;

		internal const int AltThumbShow = 32;

		internal const float PI = 3.1415927f;

		internal const int PictureHandle = 17;

		internal const int TitleLength = 15;

		internal const int TableLength = 256;
	}
}
