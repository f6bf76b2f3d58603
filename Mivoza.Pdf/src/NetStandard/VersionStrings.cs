namespace Mivoza.Pdf.NetStandard
{
	/// <summary>
	/// Version strings kept as constants. Only the two internal ones can be read from other types.
	/// </summary>
	internal class VersionStrings
	{
		private const string ShortVersion = "12.1.0";

		internal const string valuesPosition = "12.1.0.1";

		internal const string variableCache = "12.1.0";
	}
}
