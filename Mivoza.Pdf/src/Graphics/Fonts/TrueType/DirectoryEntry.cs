using System.ComponentModel;

namespace Mivoza.Pdf.Graphics.Fonts.TrueType
{
	/// <summary>
	/// One record of a TrueType/OpenType table directory: the table's tag, checksum, offset from
	/// the start of the font file and length.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public class DirectoryEntry
	{
		private uint tag;
		private uint checkSum;
		private uint offset;
		private uint length;

		public DirectoryEntry()
		{
		}

		public uint Tag
		{
			get { return tag; }
			set { tag = value; }
		}

		/// <summary>
		/// The tag as its four ASCII characters, first character from the high byte, e.g. "glyf".
		/// </summary>
		public string TagName
		{
			get
			{
				char[] chars = new char[4];
				chars[0] = (char)((tag >> 24) & 0xFF);
				chars[1] = (char)((tag >> 16) & 0xFF);
				chars[2] = (char)((tag >> 8) & 0xFF);
				chars[3] = (char)(tag & 0xFF);
				return new string(chars);
			}
		}

		public uint CheckSum
		{
			get { return checkSum; }
			set { checkSum = value; }
		}

		public uint Offset
		{
			get { return offset; }
			set { offset = value; }
		}

		public uint Length
		{
			get { return length; }
			set { length = value; }
		}
	}
}
