namespace Mivoza.Pdf.NetStandard
{
	/// <summary>
	/// Two members, 0 and 1; Compress is the default value.
	/// </summary>
	internal enum ZlibCodecMode
	{
		Compress,
		Decompress,
		/// <summary>
		/// ZlibStreamCodec reads the decompress mode under this name as well.
		/// </summary>
		recourseSort = Decompress
	}
}
