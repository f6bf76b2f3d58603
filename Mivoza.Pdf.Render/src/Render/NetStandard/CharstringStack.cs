/*
 * Holds charstring operands in a growable array of doubles that can be used from either end. Push
 * and Pop work at the top, PopBottom takes from the bottom, and the indexer reads relative to the
 * bottom. Roll rotates the topmost entries in place. Emptying the stack from either end resets
 * both indices.
 */
using System;
using System.Runtime.CompilerServices;
namespace Mivoza.Pdf.Render.NetStandard
{
	internal class CharstringStack
	{
		private bool flag;
		private double[] values;
		private int topIndex;
		private int bottomIndex;
		internal CharstringStack() : this(128)
		{
		}
		internal CharstringStack(int capacity) : this(capacity, false)
		{
		}
		internal CharstringStack(int capacity, bool flag)
		{
			this.values = new double[capacity];
			topIndex = -1;
			bottomIndex = 0;
			this.flag = flag;
		}
		internal int Count
		{
			get
			{
				// With topIndex at -1 and bottomIndex at 0 this gives zero.
				return topIndex - bottomIndex + 1;
			}
		}
		internal void Push(double value)
		{
			// Grows by 128 slots when full, copying the existing entries; slots already consumed
			// by PopBottom are not reclaimed here.
			if (topIndex + 1 >= values.Length)
			{
				double[] array = new double[values.Length + 128];
				Array.Copy(values, 0, array, 0, values.Length);
				values = array;
			}
			topIndex++;
			values[topIndex] = value;
		}
		internal double Peek()
		{
			// An empty stack yields 0.0 instead of throwing.
			if (Count == 0)
			{
				return 0.0;
			}
			double num = values[topIndex];
			return num;
		}
		internal double Pop()
		{
			if (Count == 0)
			{
				return 0.0;
			}
			double num = values[topIndex];
			topIndex--;
			// Resetting both indices once empty lets slots skipped by PopBottom be reused.
			if (Count == 0)
			{
				Clear();
			}
			return num;
		}
		internal double PopBottom()
		{
			if (Count == 0)
			{
				return 0.0;
			}
			double result = values[bottomIndex];
			bottomIndex++;
			if (Count == 0)
			{
				Clear();
			}
			return result;
		}
		internal void Clear()
		{
			topIndex = -1;
			bottomIndex = 0;
		}
		[IndexerName("SplitQueue")]
		internal double this[int index]
		{
			get
			{
				// Index 0 is the oldest remaining entry, offset past slots already taken with
				// PopBottom.
				return values[index + bottomIndex];
			}
		}
		/// <summary>
		/// Rotates the top count entries; with a, b, c on top and count 3, shift 1 gives c, a, b
		/// and shift -1 gives b, c, a.
		/// </summary>
		internal void Roll(int count, int shift)
		{
			if (count == 0)
			{
				return;
			}
			if (shift == 0)
			{
				return;
			}
			// A shift that is a multiple of count leaves the order unchanged.
			if (shift % count == 0)
			{
				return;
			}
			shift %= count;
			double[] array = new double[count];
			if (shift > 0)
			{
				int num = shift;
				for (int i = 0; i < count; i++)
				{
					array[num] = this.values[topIndex - count + 1 + i];
					num++;
					if (num >= array.Length)
					{
						num = 0;
					}
				}
			}
			else
			{
				int num2 = array.Length + shift - 1;
				for (int num3 = count - 1; num3 >= 0; num3--)
				{
					array[num2] = this.values[topIndex - (count - 1 - num3)];
					num2--;
					if (num2 < 0)
					{
						num2 = array.Length - 1;
					}
				}
			}
			Array.Copy(array, 0, this.values, topIndex - array.Length + 1, array.Length);
		}
	}
}
