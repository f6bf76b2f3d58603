namespace Mivoza.Pdf.NetStandard
{
	/// <summary>
	/// A JBIG2 decoding context as BuilderAttribute holds it; FileLayout is that context.
	/// </summary>
	internal class ClientList : FileLayout
	{
		internal ClientList(int options, ClientList globals)
			: base(options, globals)
		{
		}
	}
}
