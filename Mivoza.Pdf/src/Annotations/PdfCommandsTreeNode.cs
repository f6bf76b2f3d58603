using Mivoza.Pdf.NetStandard;

namespace Mivoza.Pdf.Annotations
{
	/// <summary>
	/// Appearance matrix helper. PdfOperatorWriter holds the same helper under another name; this
	/// member hands on to it.
	/// </summary>
	internal static class PdfCommandsTreeNode
	{
		/// <summary>
		/// The matrix that turns the appearance box bbox (x1, y1, x2, y2) for a page rotation of 0,
		/// 90, 180 or 270; null for any other rotation.
		/// </summary>
		internal static double[] CreateTransformationMatrix(double[] bbox, int rotation)
		{
			return PdfOperatorWriter.BuildPageRotationMatrix(bbox, rotation);
		}
	}
}
