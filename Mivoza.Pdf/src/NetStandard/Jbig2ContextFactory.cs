namespace Mivoza.Pdf.NetStandard
{
	/// <summary>
	/// Creates JBIG2 decoding contexts and hands them data for Jbig2DecodeFilter. Jbig2Decoding
	/// does the same under other names; these members hand on to it.
	/// </summary>
	internal static class Jbig2ContextFactory
	{
		internal static ClientList CreateContext(BuilderTable options, ClientList globals)
		{
			return new ClientList((int)options, globals);
		}

		internal static int AddData(ClientList context, byte[] data)
		{
			return Jbig2Decoding.AddData(context, data);
		}
	}
}
