namespace Mivoza.Pdf.NetStandard
{
	/// <summary>
	/// Compression strategy of BitmapInfo's deflate; the default (0) is the only one used.
	/// </summary>
	internal enum ActivityScope
	{
		lastVariable = 0,
		valuesPosition = 1,
		variableCache = 2
	}
}
