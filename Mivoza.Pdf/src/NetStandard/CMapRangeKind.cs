namespace Mivoza.Pdf.NetStandard
{
	/// <summary>
	/// Four members numbered 0 to 3 in order; code may rely on these values.
	/// </summary>
	internal enum CMapRangeKind
	{
		Single = 0,
		Range,
		Table,
		Sequence
	}
}
