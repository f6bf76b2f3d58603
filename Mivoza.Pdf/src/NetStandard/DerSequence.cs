using System.Collections.Generic;
using System.IO;

namespace Mivoza.Pdf.NetStandard
{
	/// <summary>
	/// Container whose content is the encoding of its children in list order.
	/// </summary>
	internal class DerSequence : DerElement
	{
		protected List<DerElement> elements;

		internal List<DerElement> Elements => elements;

		internal DerSequence()
		{
			tag = DerElementTag.fontCache;
			elements = new List<DerElement>();
		}

		internal override void WriteTo(Stream lastNames)
		{
			// Adding 32 sets the constructed bit on the tag.
			lastNames.WriteByte((byte)((int)tag + 32));
			int num = GetContentsLength();
			byte[] array = EncodeLength(num);
			lastNames.Write(array, 0, array.Length);
			for (int i = 0; i < elements.Count; i++)
			{
				elements[i].WriteTo(lastNames);
			}
		}

		/// <summary>
		/// Full size is the content size plus its length prefix and one tag byte; it is recomputed
		/// from the children on every call.
		/// </summary>
		internal override int GetEncodedLength()
		{
			int num = GetContentsLength();
			num += EncodeLength(num).Length + 1;
			return num;
		}

		/// <summary>
		/// Builds the cached buffer by writing into a stream sized from GetEncodedLength, so the buffer
		/// matches the size it reports.
		/// </summary>
		protected override void Encode()
		{
			MemoryStream memoryStream = new MemoryStream(GetEncodedLength());
			WriteTo(memoryStream);
			
			contents = memoryStream.ToArray();
		}

		private int GetContentsLength()
		{
			int num = 0;
			for (int i = 0; i < elements.Count; i++)
			{
				num += elements[i].GetEncodedLength();
			}
			return num;
		}
	}
}
