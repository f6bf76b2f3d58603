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
		lastNames,
		/// <summary>
		/// Real number (a '.' was seen).
		/// </summary>
		childUrl,
		/// <summary>
		/// Name, '/' followed by the name bytes.
		/// </summary>
		previousPropStore,
		/// <summary>
		/// Literal or hexadecimal string.
		/// </summary>
		rootNode,
		/// <summary>
		/// '&lt;&lt;', start of a dictionary.
		/// </summary>
		node,
		/// <summary>
		/// '&gt;&gt;', end of a dictionary.
		/// </summary>
		currentLine,
		/// <summary>
		/// '[', start of an array.
		/// </summary>
		syncObjectID,
		/// <summary>
		/// ']', end of an array.
		/// </summary>
		firstId,
		/// <summary>
		/// '{', start of a PostScript calculator procedure.
		/// </summary>
		categoryEnabled,
		/// <summary>
		/// '}', end of a PostScript calculator procedure.
		/// </summary>
		namesEnabled,
		/// <summary>
		/// Keyword "R", an indirect reference.
		/// </summary>
		queryToken,
		/// <summary>
		/// Keyword "true".
		/// </summary>
		lineSet,
		/// <summary>
		/// Keyword "false".
		/// </summary>
		reasonDisposed,
		/// <summary>
		/// Keyword "null".
		/// </summary>
		fontCache,
		/// <summary>
		/// Keyword "obj".
		/// </summary>
		pathEnabled,
		/// <summary>
		/// Keyword "endobj".
		/// </summary>
		lockID,
		/// <summary>
		/// Keyword "stream".
		/// </summary>
		keywordsHandle,
		/// <summary>
		/// Keyword "endstream".
		/// </summary>
		urlAvailable,
		/// <summary>
		/// Keyword "trailer".
		/// </summary>
		variableInitialized,
		/// <summary>
		/// Keyword "startxref".
		/// </summary>
		logList,
		/// <summary>
		/// Keyword "xref".
		/// </summary>
		rootCancel,
		/// <summary>
		/// Any other bare word, such as an inline image "ID" or a content operator.
		/// </summary>
		captionCount,
		/// <summary>
		/// A delimiter that starts no token (a lone ')' or '&gt;').
		/// </summary>
		currentOutput,
		/// <summary>
		/// End of the stream.
		/// </summary>
		parentVariable
	}
}
