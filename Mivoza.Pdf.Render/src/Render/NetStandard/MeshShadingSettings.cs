namespace Mivoza.Pdf.Render.NetStandard
{
	/// <summary>
	/// Holds integer and double working values plus two fixed 32-entry buffers, allocated per
	/// instance at construction.
	/// </summary>
	internal class MeshShadingSettings
	{
		#region Internal Members

		#region glb/ptns
		internal int verticesPerRow;
		internal int bitsPerFlag;
		internal int bitsPerCoordinate;
		internal int bitsPerComponent;
		internal double xMin;
		internal double xMax;
		internal double yMin;
		internal double yMax;
		internal double[] colorMin = new double[32];
		internal double[] colorMax = new double[32];
		#endregion //glb/ptns
		#endregion //Internal Members

		#region Constructors

		internal MeshShadingSettings()
		{
		}

		#endregion // Constructors
	}
}
