namespace Mivoza.Pdf.NetStandard
{
	/// <summary>
	/// Decodes the page of a JBIG2 context for Jbig2DecodeFilter. Jbig2PageDecoder does the same
	/// under other names; these members hand on to it.
	/// </summary>
	internal static class Jbig2PageReader
	{
		internal static int DecodePage(ClientList context)
		{
			return Jbig2PageDecoder.DecodePage(context);
		}

		internal static Jbig2PageBitmap GetPage(ClientList context)
		{
			Jbig2PageBitmap page = new Jbig2PageBitmap();
			page.data = Jbig2PageDecoder.GetPage(context).data;
			return page;
		}
	}
}
