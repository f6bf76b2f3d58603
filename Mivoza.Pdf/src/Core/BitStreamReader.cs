/*
 * Reads a stream as a sequence of bits, most significant bit first. currentByte holds the byte
 * being read, and bits counts how many of its low-order bits are still unread. Init preloads a
 * byte. ReadBits reads across byte boundaries, and ByteAlign drops any leftover bits so the next
 * read starts on a fresh byte.
 */
using System.ComponentModel;
using System.IO;

namespace Mivoza.Pdf.Core
{
	[EditorBrowsable(EditorBrowsableState.Never)]
	public class BitStreamReader
	{
		protected Stream stream;
		private protected int bits;
		private protected int currentByte;

		internal BitStreamReader()
		{
		}

		public BitStreamReader(Stream stream)
		{
			this.stream = stream;
		}

		internal long Length
		{
			// Unread bits are the remaining stream bytes times 8, plus the bits still buffered in
			// currentByte.
			get { return ((this.stream.Length - this.stream.Position) * 8) + this.bits; }
		}

		public bool NoMoreData
		{
			get
			{
				if (this.bits == 0 || this.currentByte == -1)
				{
					return this.stream.Position == this.stream.Length;
				}

				return false;
			}
		}

		public bool MoreData
		{
			get
			{
				return this.bits != 0 && !(this.currentByte == -1);
			}
		}

		internal virtual void TakeHint(Stream stream)
		{
			this.stream = stream;
		}

		public virtual int ReadBits(int bitCount)
		{
			int registryPending;

			if (bitCount <= this.bits)
			{
				this.bits -= bitCount;
				registryPending = (this.currentByte >> this.bits) & ((1 << bitCount) - 1);
			}
			else
			{
				// Example: with bits 3 and currentByte 10110101, ReadBits(5) takes the low bits
				// 101. It then reads the next byte 11000000, keeps its low 6 bits for later and
				// returns 10111.
				registryPending = this.currentByte & ((1 << this.bits) - 1);
				bitCount -= this.bits;
				this.bits = 0;

				while (bitCount > 8)
				{
					registryPending = (registryPending << 8) | (byte)this.stream.ReadByte();
					bitCount -= 8;
				}

				if (bitCount > 0)
				{
					this.currentByte = this.stream.ReadByte();
					this.bits = 8 - bitCount;
					registryPending = (registryPending << bitCount) | (this.currentByte >> this.bits);
				}
			}

			return registryPending;
		}

		public void Init()
		{
			this.currentByte = this.stream.ReadByte();
			this.bits = (this.currentByte < 0) ? 0 : 8;
		}

		public void ByteAlign()
		{
			this.bits = 0;
			this.currentByte = 0;
		}
	}
}
