namespace Mivoza.Pdf.NetStandard
{
	/// <summary>
	/// Encodes a null value: tag followed by a zero length, with no content.
	/// </summary>
	internal class DerNull : DerElement
	{
		internal DerNull()
		{
			tag = DerElementTag.variableInitialized;
			contents = new byte[2] { (byte)tag, 0 };
			encoded = true;
		}

		internal override int GetEncodedLength()
		{
			return 2;
		}
	}
}
