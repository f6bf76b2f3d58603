namespace Mivoza.Pdf.NetStandard
{
	/// <summary>
	/// Two-state code whose values are fixed at 0 and 1.
	/// </summary>
	internal enum FlateMode
	{
		Compress = 0,
		Decompress = 1
	}
}
