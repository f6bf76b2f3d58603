using System;
using System.Text;

namespace Mivoza.Pdf.NetStandard
{
	/// <summary>
	/// Fixed-size bit set packed into 32-bit ints: bit i lives in word i&gt;&gt;5 at position
	/// i&amp;31.
	/// </summary>
	internal sealed class CommandInfo
	{
		internal int[] lastVariable;
		internal int valuesPosition;
		internal CommandInfo(int size)
		{
			if (size < 1)
			{
				throw new ArgumentException("Array size must be greater than 1.");
			}
			valuesPosition = size;
			this.lastVariable = CreateArray(size);
		}
		internal int SearchPlugin()
		{
			return valuesPosition;
		}
		internal bool SearchPartition(int index)
		{
			return (this.lastVariable[index >> 5] & 1 << (index & 31)) != 0;
		}
		internal void UpdateAspect(int index)
		{
			this.lastVariable[index >> 5] |= 1 << (index & 31);
		}
		internal void CopyStream(int index)
		{
			this.lastVariable[index >> 5] ^= 1 << (index & 31);
		}
		/// <summary>
		/// Overwrites the whole 32-bit word that holds index.
		/// </summary>
		internal void CopyAction(int index, int value)
		{
			this.lastVariable[index >> 5] = value;
		}
		internal void SplitControl()
		{
			for (int length = lastVariable.Length, i = 0; i < length; i++)
			{
				lastVariable[i] = 0;
			}
		}
		/// <summary>
		/// True when every bit in [start, end) equals value; an empty range is true. Example: start
		/// 3, end 8 tests bits 3 to 7 of word 0.
		/// </summary>
		internal bool QuoteResource(int start, int end, bool value)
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
				if ((this.lastVariable[i] & mask) != ((value) ? mask : 0))
				{
					return false;
				}
			}
			return true;
		}
		internal int[] SplitQueue()
		{
			return lastVariable;
		}
		/// <summary>
		/// Reverses the first valuesPosition bits; bits past that in the last word end up cleared.
		/// </summary>
		internal void PublishServer()
		{
			int[] reversed = new int[lastVariable.Length];
			for (int size = valuesPosition, i = 0; i < size; i++)
			{
				if (SearchPartition(size - i - 1))
				{
					reversed[i >> 5] |= 1 << (i & 31);
				}
			}
			lastVariable = reversed;
		}
		private static int[] CreateArray(int size)
		{
			// Rounds up: 33 bits need 2 words.
			int length = size >> 5;
			if ((size & 31) != 0)
			{
				length++;
			}
			return new int[length];
		}

		public string BuildBuilder()
		{
			StringBuilder stringBuilder = new StringBuilder(valuesPosition);
			for (int i = 0; i < valuesPosition; i++)
			{
				// A space before every group of 8 bits; X is set, '.' is clear.
				if ((i & 7) == 0)
				{
					stringBuilder.Append(' ');
				}
				char value = ((!SearchPartition(i)) ? '.' : 'X');
				stringBuilder.Append(value);
			}
			return stringBuilder.ToString();
		}
	}
}
