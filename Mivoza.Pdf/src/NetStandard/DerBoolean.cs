namespace Mivoza.Pdf.NetStandard
{
	/// <summary>
	/// Encodes a boolean as three bytes: tag, length 1, and 0xFF for true or 0x00 for false.
	/// </summary>
	internal class DerBoolean : DerElement
	{
		internal DerBoolean(bool lastNames)
		{
			tag = DerElementTag.childUrl;
			byte[] array = new byte[3];
			array[0] = (byte)tag;
			array[1] = 1;
			array[2] = lastNames ? byte.MaxValue : (byte)0;
			contents = array;
			this.encoded = true;
		}

		internal override int GetEncodedLength()
		{
			return 3;
		}
	}
}
