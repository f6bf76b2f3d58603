/*
 * MenuToken only pairs two ViewSet buffers. ViewSet is a byte buffer whose logical size is tracked
 * apart from the length of its backing array.
 */
using System;

namespace Mivoza.Pdf.NetStandard
{
	internal sealed class MenuToken
	{
		private ViewSet first;
		private ViewSet second;
		internal MenuToken(ViewSet first, ViewSet second)
		{
			this.first = first;
			this.second = second;
		}
		internal ViewSet GetFirst()
		{
			return first;
		}
		internal ViewSet GetSecond()
		{
			return second;
		}
	}

	internal sealed class ViewSet
	{
		private const int MinCapacity = 32;
		private byte[] bytes;
		private int size;
		internal ViewSet()
		{
			bytes = null;
			size = 0;
		}
		internal ViewSet(int size)
		{
			bytes = new byte[size];
			this.size = size;
		}
		/// <summary>
		/// Keeps the caller's array itself, so writes through Set are seen by the caller.
		/// </summary>
		internal ViewSet(byte[] data)
		{
			bytes = data;
			size = bytes.Length;
		}
		internal int At(int index)
		{
			return bytes[index] & 0xFF;
		}
		internal void Set(int index, int value)
		{
			this.bytes[index] = (byte)value;
		}
		internal int Size()
		{
			return size;
		}
		internal bool IsEmpty()
		{
			return size == 0;
		}
		/// <summary>
		/// Grows to at least 32 bytes, or double the current size. For example, a full 40-byte
		/// buffer is grown to 80 before the write.
		/// </summary>
		internal void AppendByte(int value)
		{
			if (size == 0 || size >= bytes.Length)
			{
				int newCapacity = Math.Max(MinCapacity, size << 1);
				Reserve(newCapacity);
			}
			bytes[size] = (byte)value;
			size++;
		}
		/// <summary>
		/// Only ever enlarges the buffer, keeping the old contents; the logical size is left
		/// unchanged.
		/// </summary>
		internal void Reserve(int capacity)
		{
			if (bytes == null || bytes.Length < capacity)
			{
				byte[] grown = new byte[capacity];
				if (bytes != null)
				{
					Array.Copy(bytes, 0, grown, 0, bytes.Length);
				}
				bytes = grown;
			}
		}
		/// <summary>
		/// Replaces the buffer with a new array holding count bytes copied from source at offset.
		/// </summary>
		internal void Set(byte[] source, int offset, int count)
		{
			this.bytes = new byte[count];
			this.size = count;
			for (int i = 0; i < count; i++)
			{
				this.bytes[i] = source[offset + i];
			}
		}
	}
}
