using System.IO;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.NetStandard
{
	/// <summary>
	/// The CCITTFaxDecode filter as TIFF strips and filter chains call it. CcittFaxDecoder holds
	/// the same filter under other names; these members hand on to it.
	/// </summary>
	internal class CcittFaxFilter
	{
		private CcittFaxDecoder filter;

		internal CcittFaxFilter(PdfCosDictionary parameters)
		{
			filter = new CcittFaxDecoder(parameters);
		}

		/// <summary>
		/// Decodes input and writes the rows to output.
		/// </summary>
		internal void Decode(Stream input, PdfBlockStream output)
		{
			filter.Decode(input, output);
		}

		/// <summary>
		/// Readies the filter for the next strip.
		/// </summary>
		internal void Reset()
		{
			filter.Reset();
		}
	}
}
