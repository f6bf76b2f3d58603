namespace Mivoza.Pdf.NetStandard
{
	/// <summary>
	/// Compression strategy of ZlibCodec's deflate; the default (0) is the only one used.
	/// </summary>
	internal enum CompressionStrategy
	{
		Default = 0,
		Filtered = 1,
		HuffmanOnly = 2
	}
}
