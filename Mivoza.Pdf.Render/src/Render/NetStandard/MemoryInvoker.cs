namespace Mivoza.Pdf.Render.NetStandard
{
	#pragma warning disable 1591
	internal class MemoryInvoker
	{
		private const string currentCancel = "9.6.1";
		/// <summary>
		/// Four-part version string, while the other two have only three parts.
		/// </summary>
		internal const string previousManager = "9.6.1.3";
		internal const string activeNode = "9.6.1";
	}
	#pragma warning restore 1591
}
