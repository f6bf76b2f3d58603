namespace Mivoza.Pdf.NetStandard
{
	/// <summary>
	/// Decodes the page of a JBIG2 context for Jbig2DecodeFilter. Jbig2PageDecoder does the same
	/// under other names; these members hand on to it.
	/// </summary>
	internal static class Jbig2PageReader
	{
		internal static int RemoveTextFile(ClientList context)
		{
			return Jbig2PageDecoder.JoinSymbol(context);
		}

		internal static Jbig2PageBitmap NavigateAspect(ClientList context)
		{
			Jbig2PageBitmap page = new Jbig2PageBitmap();
			page.rootId = Jbig2PageDecoder.SearchOutline(context).variableLength;
			return page;
		}
	}
}
