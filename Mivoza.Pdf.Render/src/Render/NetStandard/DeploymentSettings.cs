namespace Mivoza.Pdf.Render.NetStandard
{
	/// <summary>
	/// Holds integer and double working values plus two fixed 32-entry buffers, allocated per
	/// instance at construction.
	/// </summary>
	internal class DeploymentSettings
	{
		#region Internal Members

		#region glb/ptns
		internal int lastVariable;
		internal int valuesPosition;
		internal int variableCache;
		internal int variableLength;
		internal double userDataID;
		internal double categoryDisposed;
		internal double parentColor;
		internal double nodePosition;
		internal double[] sessionCollection = new double[32];
		internal double[] activeOptions = new double[32];
		#endregion //glb/ptns
		#endregion //Internal Members

		#region Constructors

		internal DeploymentSettings()
		{
		}

		#endregion // Constructors
	}
}
