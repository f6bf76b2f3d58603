/*
 * Holds one shading point: its x,y position and a fixed 32-slot array for color component values.
 */
namespace Mivoza.Pdf.Render.NetStandard
{
	internal class ShadingVertex
	{
		#region Internal Members

		#region glb/ptns
		internal double x;
		internal double y;
		internal double[] colors;
		#endregion //glb/ptns
		#endregion //Internal Members

		#region Constructors

		internal ShadingVertex()
		{
			colors = new double[32];
		}

		#endregion // Constructors
	}
}
