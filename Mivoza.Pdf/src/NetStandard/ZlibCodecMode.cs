namespace Mivoza.Pdf.NetStandard
{
	/// <summary>
	/// Two members, 0 and 1; lastVariable is the default value.
	/// </summary>
	internal enum ZlibCodecMode
	{
		lastVariable,
		valuesPosition,
		/// <summary>
		/// ProcessOptions reads the decompress mode under this name as well.
		/// </summary>
		recourseSort = valuesPosition
	}
}
