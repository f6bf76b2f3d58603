namespace Mivoza.Pdf.NetStandard
{
	/// <summary>
	/// A JBIG2 decoding context as Jbig2DecodeFilter holds it; Jbig2Context is that context.
	/// </summary>
	internal class ClientList : Jbig2Context
	{
		internal ClientList(int options, ClientList globals)
			: base(options, globals)
		{
		}
	}
}
