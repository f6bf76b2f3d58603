namespace Mivoza.Pdf.NetStandard
{
	/// <summary>
	/// Encodes a null value: tag followed by a zero length, with no content.
	/// </summary>
	internal class DerNull : DerElement
	{
		internal DerNull()
		{
			childUrl = DerElementTag.variableInitialized;
			queryToken = new byte[2] { (byte)childUrl, 0 };
			lastNames = true;
		}

		internal override int GetEncodedLength()
		{
			return 2;
		}
	}
}
