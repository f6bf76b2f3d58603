/*
 * A list of PdfEncoding objects that outside code cannot construct directly.
 */
using System.Collections.ObjectModel;

namespace Mivoza.Pdf.Core.Encodings
{
	public class PdfEncodingCollection : Collection<PdfEncoding>
	{
		internal PdfEncodingCollection()
		{
		}
	}
}
