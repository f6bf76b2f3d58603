/*
 * Static helpers for signed bytes, UTF-8 text and logical right shifts, plus a tokenizer with a
 * cursor over a string's characters. NextToken advances the cursor. HasMoreTokens peeks by calling
 * NextToken and then restoring the cursor. Through IEnumerator, Current consumes a token while
 * MoveNext only checks for one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace Mivoza.Pdf.NetStandard
{
	internal class CommandStream
	{
		public CommandStream()
		{
		}

		/// <summary>
		/// Masking with 255 keeps the low eight bits, so -1 becomes 255 and -128 becomes 128; a
		/// null array gives null.
		/// </summary>
		internal static byte[] ToUnsignedBytes(sbyte[] values)
		{
			byte[] result = null;
			if (values != null)
			{
				byte[] array = new byte[values.Length];
				for (int i = 0; i < values.Length; i++)
				{
					array[i] = (byte)(values[i] & byte.MaxValue);
				}
				result = array;
			}
			return result;
		}

		internal static byte[] GetUtf8Bytes(string text)
		{
			return Encoding.UTF8.GetBytes(text);
		}

		internal static char[] GetUtf8Chars(byte[] bytes)
		{
			return Encoding.UTF8.GetChars(bytes);
		}

		/// <summary>
		/// For negatives, 2 &lt;&lt; ~shift is 2^(32 - shift) because the count is masked to five
		/// bits, which adds back the sign-extended bits. Example: -8 shifted by 1 gives -4 plus
		/// int.MinValue, which wraps in an unchecked context to 0x7FFFFFFC.
		/// </summary>
		internal static int UnsignedShiftRight(int value, int shift)
		{
			int result;
			if (value >= 0)
			{
				result = value >> shift;
			}
			else
			{
				result = (value >> shift) + (2 << ~shift);
			}
			return result;
		}

		/// <summary>
		/// Same as the int version, but the count is masked to six bits, so the added term is 2^(64
		/// - shift).
		/// </summary>
		internal static long UnsignedShiftRight(long value, int shift)
		{
			long result;
			if (value >= 0L)
			{
				result = value >> shift;
			}
			else
			{
				result = (value >> shift) + (2L << ~shift);
			}
			return result;
		}

		internal class StringTokenizer : IEnumerator
		{
			internal StringTokenizer(string text)
			{
				this._chars = text.ToCharArray();
				_returnDelimiters = false;
			}

			bool IEnumerator.MoveNext()
			{
				return this.HasMoreElements();
			}

			void IEnumerator.Reset()
			{
				this.Reset();
			}

			object IEnumerator.Current
			{
				get
				{
					return this.NextElement;
				}
			}

			internal object NextElement
			{
				get
				{
					return this.NextToken();
				}
			}

			internal bool HasMoreElements()
			{
				return this.HasMoreTokens();
			}

			internal void Reset()
			{
			}

			internal string NextToken()
			{
				return this.NextToken(_delimiters);
			}

			/// <summary>
			/// The delimiters passed here become the default for later calls to NextToken() and
			/// HasMoreTokens.
			/// </summary>
			internal string NextToken(string delimiters)
			{
				_delimiters = delimiters;
				// Running past the end throws ArgumentOutOfRangeException. HasMoreTokens relies on
				// that exception to report whether a token is left.
				if (_position == this._chars.Length)
				{
					throw new ArgumentOutOfRangeException();
				}
				if (Array.IndexOf<char>(delimiters.ToCharArray(), this._chars[_position]) == -1 || !_returnDelimiters)
				{
					return this.ReadToken(delimiters.ToCharArray());
				}
				return this._chars[_position++].ToString();
			}

			/// <summary>
			/// Returns false for empty text or when only delimiters remain.
			/// </summary>
			internal bool HasMoreTokens()
			{
				bool result;
				long position = _position;
				try
				{
					this.NextToken();
					result = true;
				}
				catch (ArgumentOutOfRangeException)
				{
					result = false;
				}
				finally
				{
					_position = position;
				}
				return result;
			}

			/// <summary>
			/// Skips leading delimiters, restoring the cursor and throwing if the text ends first,
			/// then gathers characters up to a delimiter or the end. For "a  b" the first call
			/// returns "a"; the next skips both spaces and returns "b".
			/// </summary>
			private string ReadToken(char[] delimiters)
			{
				string text = "";
				long start = _position;
				while (Array.IndexOf<char>(delimiters, this._chars[_position]) != -1)
				{
					_position++;
					if (_position == this._chars.Length)
					{
						_position = start;
						throw new ArgumentOutOfRangeException();
					}
				}
				while (Array.IndexOf<char>(delimiters, this._chars[_position]) == -1)
				{
					text += this._chars[_position].ToString();
					_position++;
					if (_position == this._chars.Length)
					{
						break;
					}
				}
				return text;
			}

			private readonly char[] _chars;

			private long _position;

			private readonly bool _returnDelimiters;

			private string _delimiters = " \t\n\r\f";
		}
	}
}
