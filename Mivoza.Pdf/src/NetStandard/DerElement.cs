using System;
using System.Collections.Generic;
using System.IO;

namespace Mivoza.Pdf.NetStandard
{
	/// <summary>
	/// Base for encoded elements; the flag tells whether the byte buffer is already built.
	/// </summary>
	internal abstract class DerElement : IComparer<DerElement>
	{
		protected bool encoded;

		protected DerElementTag tag;

		protected byte[] contents;

		internal virtual void WriteTo(Stream lastNames)
		{
			if (!this.encoded)
			{
				Encode();
			}
			// Written bytes come from the cached buffer, built on first use by subclasses that
			// build lazily.
			lastNames.Write(contents, 0, contents.Length);
		}

		internal virtual int GetEncodedLength()
		{
			return 0;
		}

		internal byte[] GetEncoded()
		{
			if (!encoded)
			{
				Encode();
				encoded = true;
			}
			return contents;
		}

		protected virtual void Encode()
		{
		}

		/// <summary>
		/// Encodes a content length in short form up to 127, otherwise as 0x81 to 0x83 followed by
		/// one to three big-endian bytes.
		/// </summary>
		protected byte[] EncodeLength(int lastNames)
		{
			byte[] array = null;
			if (lastNames <= 127)
			{
				array = new byte[1];
				array[0] = (byte)lastNames;
			}
			else if (lastNames <= 255)
			{
				array = new byte[2];
				// Example: 200 becomes 81 C8 and 300 becomes 82 01 2C.
				array[0] = 129;
				array[1] = (byte)lastNames;
			}
			else if (lastNames <= 65535)
			{
				array = new byte[3];
				array[0] = 130;
				array[1] = (byte)(lastNames / 256);
				array[2] = (byte)(lastNames % 256);
			}
			else
			{
				// Lengths above three bytes, more than 16777215, are rejected.
				if (lastNames > 16777215)
				{
					throw new ArgumentOutOfRangeException("Data too large.");
				}
				array = new byte[4];
				array[0] = 131;
				array[1] = (byte)(lastNames / 65536);
				array[2] = (byte)((lastNames - array[1] * 65536) / 256);
				array[3] = (byte)(lastNames % 256);
			}
			return array;
		}

		/// <summary>
		/// Orders elements by type value only, so same-typed elements compare equal.
		/// </summary>
		public int Compare(DerElement x, DerElement y)
		{
			if ((int)x.tag > (int)y.tag)
			{
				return 1;
			}
			if ((int)x.tag < (int)y.tag)
			{
				return -1;
			}
			return 0;
		}
	}
}
