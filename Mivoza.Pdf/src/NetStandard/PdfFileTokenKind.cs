namespace Mivoza.Pdf.NetStandard
{
	/// <summary>
	/// Kind of the token PdfFileLexer.RemovePath reads from a PDF file; ActivatorType and
	/// ImageInvoker switch on it to build the Cos objects.
	/// </summary>
	internal enum PdfFileTokenKind
	{
		/// <summary>
		/// Integer number.
		/// </summary>
		Integer,
		/// <summary>
		/// Real number (a '.' was seen).
		/// </summary>
		Real,
		/// <summary>
		/// Name, '/' followed by the name bytes.
		/// </summary>
		Name,
		/// <summary>
		/// Literal or hexadecimal string.
		/// </summary>
		String,
		/// <summary>
		/// '&lt;&lt;', start of a dictionary.
		/// </summary>
		DictionaryStart,
		/// <summary>
		/// '&gt;&gt;', end of a dictionary.
		/// </summary>
		DictionaryEnd,
		/// <summary>
		/// '[', start of an array.
		/// </summary>
		ArrayStart,
		/// <summary>
		/// ']', end of an array.
		/// </summary>
		ArrayEnd,
		/// <summary>
		/// '{', start of a PostScript calculator procedure.
		/// </summary>
		ProcedureStart,
		/// <summary>
		/// '}', end of a PostScript calculator procedure.
		/// </summary>
		ProcedureEnd,
		/// <summary>
		/// Keyword "R", an indirect reference.
		/// </summary>
		Reference,
		/// <summary>
		/// Keyword "true".
		/// </summary>
		True,
		/// <summary>
		/// Keyword "false".
		/// </summary>
		False,
		/// <summary>
		/// Keyword "null".
		/// </summary>
		Null,
		/// <summary>
		/// Keyword "obj".
		/// </summary>
		Obj,
		/// <summary>
		/// Keyword "endobj".
		/// </summary>
		EndObj,
		/// <summary>
		/// Keyword "stream".
		/// </summary>
		Stream,
		/// <summary>
		/// Keyword "endstream".
		/// </summary>
		EndStream,
		/// <summary>
		/// Keyword "trailer".
		/// </summary>
		Trailer,
		/// <summary>
		/// Keyword "startxref".
		/// </summary>
		StartXref,
		/// <summary>
		/// Keyword "xref".
		/// </summary>
		Xref,
		/// <summary>
		/// Any other bare word, such as an inline image "ID" or a content operator.
		/// </summary>
		OtherKeyword,
		/// <summary>
		/// A delimiter that starts no token (a lone ')' or '&gt;').
		/// </summary>
		Invalid,
		/// <summary>
		/// End of the stream.
		/// </summary>
		EndOfFile
	}
}
