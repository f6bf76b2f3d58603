namespace Mivoza.Pdf.NetStandard
{
	/// <summary>
	/// Point rotation of the text layout. TreeNodeService holds the same helper under another
	/// name; this member hands on to it.
	/// </summary>
	internal static class ResizeField
	{
		/// <summary>
		/// Turns (pointX, pointY) about the pivot (pivotX, pivotY) by angle degrees.
		/// </summary>
		internal static void Copy(double pivotX, double pivotY, double pointX, double pointY, double angle, out double resultX, out double resultY)
		{
			TreeNodeService.RebuildControl(pivotX, pivotY, pointX, pointY, angle, out resultX, out resultY);
		}
	}
}
