namespace Mivoza.Pdf.NetStandard
{
	/// <summary>
	/// A decoded JBIG2 page as Jbig2DecodeFilter takes it (see Jbig2Page).
	/// </summary>
	internal class Jbig2PageBitmap
	{
		/// <summary>
		/// Packed rows of 1-bit pixels, 1 for black.
		/// </summary>
		internal byte[] data;

		internal Jbig2PageBitmap()
		{
		}
	}
}
