using System;
using System.Text;

namespace Mivoza.Pdf.NetStandard
{
	/// <summary>
	/// Growable bit buffer that is filled most significant bit first: bit 0 is the high bit of byte
	/// 0.
	/// </summary>
	internal sealed class BitVector
	{
		private int bitCount;
		private byte[] buffer;
		private const int DefaultSize = 32;
		internal BitVector()
		{
			bitCount = 0;
			buffer = new byte[DefaultSize];
		}
		internal int GetBit(int index)
		{
			if (index < 0 || index >= this.bitCount)
			{
				throw new IndexOutOfRangeException("index");
			}
			return (buffer[index >> 3] & 0xFF) >> 7 - (index & 7) & 1;
		}
		internal int GetSize()
		{
			return bitCount;
		}
		internal int GetSizeInBytes()
		{
			// Whole bytes used, rounded up: 9 bits give 2.
			return bitCount + 7 >> 3;
		}
		internal void AppendBit(int bit)
		{
			if (bit != 0)
			{
				if (bit != 1)
				{
					throw new ArgumentOutOfRangeException("bit");
				}
			}
			int bitOffset = this.bitCount & 7;
			// On a byte boundary a zero byte is appended (growing the buffer if needed), then the
			// count is rolled back so the bit goes into that new byte.
			if (bitOffset == 0)
			{
				AppendByte(0);
				this.bitCount -= 8;
			}
			buffer[this.bitCount >> 3] |= (byte)(bit << 7 - bitOffset);
			this.bitCount++;
		}
		/// <summary>
		/// Appends the low numberOfBits of value, high bit first, taking whole bytes while aligned.
		/// Example: value 5 with 3 bits appends 1,0,1.
		/// </summary>
		internal void AppendBits(int value, int numberOfBits)
		{
			if (numberOfBits < 0 || numberOfBits > DefaultSize)
			{
				throw new ArgumentOutOfRangeException("numberOfBits");
			}
			int remaining = numberOfBits;
			while (remaining > 0)
			{
				if ((this.bitCount & 7) == 0 && remaining >= 8)
				{
					int nextByte = value >> remaining - 8 & 0xFF;
					AppendByte(nextByte);
					remaining -= 8;
				}
				else
				{
					int nextBit = value >> remaining - 1 & 1;
					AppendBit(nextBit);
					remaining--;
				}
			}
		}
		internal void AppendBitVector(BitVector other)
		{
			for (int count = other.GetSize(), i = 0; i < count; i++)
			{
				AppendBit(other.GetBit(i));
			}
		}
		internal void Xor(BitVector other)
		{
			// Covers only this buffer's used bytes; other must be at least that long.
			for (int byteCount = this.bitCount + 7 >> 3, i = 0; i < byteCount; i++)
			{
				this.buffer[i] ^= other.buffer[i];
			}
		}
		public string ToBitString()
		{
			StringBuilder stringBuilder = new StringBuilder(bitCount);
			for (var i = 0; i < bitCount; i++)
			{
				if (GetBit(i) == 0)
				{
					stringBuilder.Append('0');
					continue;
				}
				if (GetBit(i) == 1)
				{
					stringBuilder.Append('1');
					continue;
				}
			}
			return stringBuilder.ToString();
		}
		internal byte[] GetArray()
		{
			// The backing array, which can be longer than GetSizeInBytes() bytes.
			return buffer;
		}
		private void AppendByte(int value)
		{
			if (this.bitCount >> 3 == buffer.Length)
			{
				// Doubles capacity when full.
				byte[] grown = new byte[buffer.Length << 1];
				Array.Copy(buffer, 0, grown, 0, buffer.Length);
				buffer = grown;
			}
			buffer[this.bitCount >> 3] = (byte)value;
			this.bitCount += 8;
		}
	}

}
