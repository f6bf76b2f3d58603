/*
 * Packs a fixed number of bits into 32-bit ints. Bit i lives in word i >> 5 at position i & 31.
 * Single bits can be read, set or flipped, whole words written, ranges tested, the order reversed,
 * and the contents printed as text.
 */
using System;
using System.Text;

namespace Mivoza.Pdf.NetStandard
{
	internal sealed class CommandInfo
	{
		internal int[] bits;
		internal int size;
		internal CommandInfo(int size)
		{
			if (size < 1)
			{
				throw new ArgumentException("Array size must be greater than 1.");
			}
			this.size = size;
			this.bits = CreateArray(size);
		}
		internal int GetSize()
		{
			return size;
		}
		internal bool Get(int index)
		{
			return (this.bits[index >> 5] & 1 << (index & 31)) != 0;
		}
		internal void Set(int index)
		{
			this.bits[index >> 5] |= 1 << (index & 31);
		}
		internal void Flip(int index)
		{
			this.bits[index >> 5] ^= 1 << (index & 31);
		}
		/// <summary>
		/// Overwrites the entire 32-bit word that contains index, not just one bit.
		/// </summary>
		internal void SetBulk(int index, int value)
		{
			this.bits[index >> 5] = value;
		}
		internal void Clear()
		{
			for (int length = bits.Length, i = 0; i < length; i++)
			{
				bits[i] = 0;
			}
		}
		/// <summary>
		/// Tests the half-open range [start, end) against value, and an empty range is true. For
		/// example, start 3 and end 8 check bits 3..7 of word 0 through a mask built bit by bit.
		/// </summary>
		internal bool IsRange(int start, int end, bool value)
		{
			if (end < start)
			{
				throw new ArgumentException();
			}
			if (end == start)
			{
				return true;
			}
			end--;
			int firstInt = start >> 5;
			int lastInt = end >> 5;
			for (int i = firstInt; i <= lastInt; i++)
			{
				int firstBit = ((i > firstInt) ? 0 : (start & 31));
				int lastBit = ((i < lastInt) ? 31 : (end & 31));
				int mask;
				if (firstBit == 0 && lastBit == 31)
				{
					mask = -1;
				}
				else
				{
					mask = 0;
					for (int j = firstBit; j <= lastBit; j++)
					{
						mask |= 1 << j;
					}
				}
				if ((this.bits[i] & mask) != ((value) ? mask : 0))
				{
					return false;
				}
			}
			return true;
		}
		/// <summary>
		/// Returns the internal array, so changes to it alter this object.
		/// </summary>
		internal int[] GetBitArray()
		{
			return bits;
		}
		/// <summary>
		/// Reverses the first size bits; bits past that in the last word end up cleared.
		/// </summary>
		internal void Reverse()
		{
			int[] reversed = new int[bits.Length];
			for (int size = this.size, i = 0; i < size; i++)
			{
				if (Get(size - i - 1))
				{
					reversed[i >> 5] |= 1 << (i & 31);
				}
			}
			bits = reversed;
		}
		/// <summary>
		/// Rounds up to whole words. For example, size 33 needs 2 ints.
		/// </summary>
		private static int[] CreateArray(int size)
		{
			int length = size >> 5;
			if ((size & 31) != 0)
			{
				length++;
			}
			return new int[length];
		}

		/// <summary>
		/// Prints X for set bits and a dot for clear ones, with a space before every group of 8.
		/// </summary>
		public string ToBitString()
		{
			StringBuilder stringBuilder = new StringBuilder(size);
			for (int i = 0; i < size; i++)
			{
				if ((i & 7) == 0)
				{
					stringBuilder.Append(' ');
				}
				char value = ((!Get(i)) ? '.' : 'X');
				stringBuilder.Append(value);
			}
			return stringBuilder.ToString();
		}
	}
}
