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
		internal int componentCount;

		/// <summary>
		/// Whether each frame component is in the scan.
		/// </summary>
		internal bool[] inScan = new bool[4];

		/// <summary>
		/// DC Huffman table of each component.
		/// </summary>
		internal int[] dcTableIndex = new int[4];

		/// <summary>
		/// AC Huffman table of each component.
		/// </summary>
		internal int[] acTableIndex = new int[4];

		/// <summary>
		/// Start of spectral selection (Ss).
		/// </summary>
		internal int spectralStart;

		/// <summary>
		/// End of spectral selection (Se).
		/// </summary>
		internal int spectralEnd;

		/// <summary>
		/// Successive approximation high bit (Ah).
		/// </summary>
		internal int approxHigh;

		/// <summary>
		/// Successive approximation low bit (Al).
		/// </summary>
		internal int approxLow;

		internal JpegDecoderScanHeader()
		{
		}
	}
}
