namespace Mivoza.Pdf.NetStandard
{
	/// <summary>
	/// Point rotation of the text layout. PdfOperatorWriter holds the same helper under another
	/// name; this member hands on to it.
	/// </summary>
	internal static class PointRotation
	{
		/// <summary>
		/// Turns (pointX, pointY) about the pivot (pivotX, pivotY) by angle degrees.
		/// </summary>
		internal static void Copy(double pivotX, double pivotY, double pointX, double pointY, double angle, out double resultX, out double resultY)
		{
			PdfOperatorWriter.RotatePoint(pivotX, pivotY, pointX, pointY, angle, out resultX, out resultY);
		}
	}
}
