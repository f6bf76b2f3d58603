using System.Collections.Generic;
using System.IO;

namespace Mivoza.Pdf.NetStandard
{
	/// <summary>
	/// Container whose content is the encoding of its children in list order.
	/// </summary>
	internal class DerSequence : DerElement
	{
		protected List<DerElement> lineSet;

		internal List<DerElement> FormatAddin => lineSet;

		internal DerSequence()
		{
			childUrl = DerElementTag.fontCache;
			lineSet = new List<DerElement>();
		}

		internal override void WriteTo(Stream lastNames)
		{
			// Adding 32 sets the constructed bit on the tag.
			lastNames.WriteByte((byte)((int)childUrl + 32));
			int num = GenerateActivator();
			byte[] array = RemovePath(num);
			lastNames.Write(array, 0, array.Length);
			for (int i = 0; i < lineSet.Count; i++)
			{
				lineSet[i].WriteTo(lastNames);
			}
		}

		/// <summary>
		/// Full size is the content size plus its length prefix and one tag byte; it is recomputed
		/// from the children on every call.
		/// </summary>
		internal override int GetEncodedLength()
		{
			int num = GenerateActivator();
			num += RemovePath(num).Length + 1;
			return num;
		}

		/// <summary>
		/// Builds the cached buffer by writing into a stream sized from GetEncodedLength, so the buffer
		/// matches the size it reports.
		/// </summary>
		protected override void RegisterBookmark()
		{
			MemoryStream memoryStream = new MemoryStream(GetEncodedLength());
			WriteTo(memoryStream);
			
			queryToken = memoryStream.ToArray();
		}

		private int GenerateActivator()
		{
			int num = 0;
			for (int i = 0; i < lineSet.Count; i++)
			{
				num += lineSet[i].GetEncodedLength();
			}
			return num;
		}
	}
}
