namespace Mivoza.Pdf.NetStandard
{
	/// <summary>
	/// Values run from 0 to 23, one apart.
	/// </summary>
	internal enum PdfStreamTokenKind
	{
		/// <summary>
		/// Each value is set explicitly, so reordering members keeps their numbers; a new member
		/// needs an unused one.
		/// </summary>
		Integer = 0,
		Real = 1,
		Reference = 2,
		True = 3,
		False = 4,
		Trailer = 5,
		Obj = 6,
		EndObj = 7,
		Null = 8,
		Stream = 9,
		EndStream = 10,
		StartXref = 11,
		Xref = 12,
		OtherKeyword = 13,
		EndOfFile = 14,
		Invalid = 15,
		DictionaryStart = 16,
		DictionaryEnd = 17,
		ArrayStart = 18,
		ArrayEnd = 19,
		ProcedureStart = 20,
		ProcedureEnd = 21,
		Name = 22,
		String = 23
	}
}
