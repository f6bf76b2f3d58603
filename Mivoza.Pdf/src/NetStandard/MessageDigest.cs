namespace Mivoza.Pdf.NetStandard
{
	/// <summary>
	/// A one-shot message digest, as the standard security handler's key derivation uses it.
	/// </summary>
	internal abstract class MessageDigest
	{
		internal abstract byte[] SplitSelection(byte[] data, int offset, int count);

		internal byte[] SplitSelection(byte[] data)
		{
			return SplitSelection(data, 0, data.Length);
		}
	}
}
