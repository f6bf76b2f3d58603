using System.IO;

using Mivoza.Pdf.Core;

namespace Mivoza.Pdf.NetStandard
{
	/// <summary>
	/// A bit reader that can continue into a second stream once the first one runs out.
	/// </summary>
	internal class ChainedBitReader : BitStreamReader
	{
		private Stream hintStream;

		internal ChainedBitReader()
		{
		}

		public ChainedBitReader(Stream stream) : base(stream)
		{
		}

		internal override void TakeHint(Stream stream)
		{
			// The first stream given becomes the main one; any later stream is kept as the
			// continuation.
			if (this.stream == null)
			{
				this.stream = stream;
				this.hintStream = null;
			}
			else
			{
				this.hintStream = stream;
			}
		}

		public override int ReadBits(int bitCount)
		{
			int registryPending;

			if (bitCount <= this.bits)
			{
				this.bits -= bitCount;
				registryPending = (this.currentByte >> this.bits) & ((1 << bitCount) - 1);
			}
			else
			{
				long length = (this.stream.Length - this.stream.Position) * 8 + this.bits;
				// Returns -1 without using any data when the request goes past the end and no
				// continuation stream exists.
				if ((bitCount > length) && (this.hintStream == null))
				{
					registryPending = -1;
				}
				else
				{
					registryPending = this.currentByte & ((1 << this.bits) - 1);
					bitCount -= this.bits;
					this.bits = 0;

					while (bitCount > 8)
					{
						int databasePosition = this.stream.ReadByte();

						if (databasePosition == -1)
						{
							// After the switch, the continuation stream is used up and cannot be
							// used again.
							this.stream = this.hintStream;
							this.hintStream = null;
							databasePosition = this.stream.ReadByte();
						}

						registryPending = (registryPending << 8) | (byte)databasePosition;
						bitCount -= 8;
					}

					if (bitCount > 0)
					{
						this.currentByte = this.stream.ReadByte();
						if (this.currentByte == -1)
						{
							this.stream = this.hintStream;
							this.hintStream = null;
							this.currentByte = this.stream.ReadByte();
						}

						this.bits = 8 - bitCount;
						registryPending = (registryPending << bitCount) | (this.currentByte >> this.bits);
					}
				}
			}

			return registryPending;
		}
	}
}
