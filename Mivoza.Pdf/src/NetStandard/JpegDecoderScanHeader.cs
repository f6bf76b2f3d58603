namespace Mivoza.Pdf.NetStandard
{
	/// <summary>
	/// The header of one JPEG scan (SOS) as JpegDecoder reads it; the arrays hold one entry
	/// per frame component.
	/// </summary>
	internal class JpegDecoderScanHeader
	{
		/// <summary>
		/// Number of components in the scan.
		/// </summary>
		internal int fontEnabled;

		/// <summary>
		/// Whether each frame component is in the scan.
		/// </summary>
		internal bool[] categoryInstance = new bool[4];

		/// <summary>
		/// DC Huffman table of each component.
		/// </summary>
		internal int[] userDataCollection = new int[4];

		/// <summary>
		/// AC Huffman table of each component.
		/// </summary>
		internal int[] rootId = new int[4];

		/// <summary>
		/// Start of spectral selection (Ss).
		/// </summary>
		internal int parentUrl;

		/// <summary>
		/// End of spectral selection (Se).
		/// </summary>
		internal int pathPosition;

		/// <summary>
		/// Successive approximation high bit (Ah).
		/// </summary>
		internal int previousUri;

		/// <summary>
		/// Successive approximation low bit (Al).
		/// </summary>
		internal int optionsLength;

		internal JpegDecoderScanHeader()
		{
		}
	}
}
