namespace Mivoza.Pdf.NetStandard
{
	/// <summary>
	/// A decoded JBIG2 page (Jbig2PageDecoder.SearchOutline).
	/// </summary>
	internal class Jbig2Page
	{
		/// <summary>
		/// Packed rows of 1-bit pixels, 1 for black.
		/// </summary>
		internal byte[] data;

		internal Jbig2Page()
		{
		}
	}
}
