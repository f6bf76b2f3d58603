namespace Mivoza.Pdf.Render.NetStandard
{
	/// <summary>
	/// Holds numeric working data with a fixed 32-entry buffer.
	/// </summary>
	internal class ViewQueue
	{
		#region Internal Members

		#region glb/ptns
		internal double lastVariable;
		internal double valuesPosition;
		internal double[] variableCache;
		#endregion //glb/ptns
		#endregion //Internal Members

		#region Constructors

		internal ViewQueue()
		{
			variableCache = new double[32];
		}

		#endregion // Constructors
	}
}
