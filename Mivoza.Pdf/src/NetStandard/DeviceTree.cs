/*
 * Tree node holding a byte buffer, a number and a list of child nodes, and QuoteActivity copies a
 * slice out of the buffer.
 */
using System;
using System.Collections.Generic;

namespace Mivoza.Pdf.NetStandard
{
	class DeviceTree
	{
		private int idLength;
		private int parentGenerator;
		private int previousKeywords;
		private byte[] childKeywords;
		private List<DeviceTree> addressCollection;

		internal DeviceTree(int idLength, int parentGenerator, int previousKeywords, byte[] childKeywords)
		{
			// The arguments are stored crosswise: the first is returned by UnregisterResource, the
			// second is the slice length and the third is the slice offset.
			this.previousKeywords = idLength;
			this.idLength = parentGenerator;
			this.parentGenerator = previousKeywords;
			this.childKeywords = childKeywords;
			this.addressCollection = new List<DeviceTree>();
		}

		internal int UnregisterResource
		{
			get
			{
				return previousKeywords;
			}
		}

		internal byte[] ReplaceBookmark
		{
			get
			{
				return childKeywords;
			}
		}

		internal byte[] QuoteActivity
		{
			get
			{
				// Length 3 at offset 2 gives bytes 2 to 4 as a new array, and Array.Copy throws if
				// that range runs past the buffer.
				var value = new byte[idLength];
				Array.Copy(childKeywords, parentGenerator, value, 0, idLength);
				return value;
			}
		}

		internal List<DeviceTree> DetachBitmap
		{
			get
			{
				// The list itself is returned, so callers add children to it directly.
				return addressCollection;
			}
		}
	}
}
