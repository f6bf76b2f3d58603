namespace Mivoza.Pdf.NetStandard
{
	/// <summary>
	/// Gaps after 6 mean values cannot be used as dense array indexes.
	/// </summary>
	internal enum BerTag
	{
		EndOfContents = 0,
		Boolean = 1,
		Integer = 2,
		BitString = 3,
		OctetString = 4,
		Null = 5,
		ObjectIdentifier = 6,
		Utf8String = 12,
		Sequence = 16,
		Set = 17,
		PrintableString = 19,
		IA5String = 22,
		UtcTime = 23,
		GeneralizedTime = 24,
	}
}
