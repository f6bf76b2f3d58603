namespace Mivoza.Pdf.NetStandard
{
	/// <summary>
	/// Compression strategy of ZlibCodec's deflate; the default (0) is the only one used.
	/// </summary>
	internal enum CompressionStrategy
	{
		lastVariable = 0,
		valuesPosition = 1,
		variableCache = 2
	}
}
