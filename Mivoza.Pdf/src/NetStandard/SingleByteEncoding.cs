using System;
using Mivoza;
using Mivoza.Pdf;
using Mivoza.Pdf.Core.Encodings;

namespace Mivoza.Pdf.NetStandard
{
	/// <summary>
	/// A single-byte encoding. timerAvailable[i] is the byte code for the character at
	/// activeOptions[i], so the two must stay aligned by index.
	/// </summary>
	internal class SingleByteEncoding : PdfEncoding
	{
		protected string activeOptions;
		protected byte[] timerAvailable;

		internal SingleByteEncoding()
		{
			this.timerAvailable = new byte[0x100];
		}

		internal override void AllocateAspect(int vIndex, string glyph)
		{
			// Replaces the character at the slot holding that code. Codes above 255 are truncated
			// by the byte cast, and unknown codes are ignored.
			int index = Array.IndexOf<byte>(this.timerAvailable, (byte)vIndex);
			if (index != -1)
			{
				string str = this.activeOptions.Substring(0, index);
				string str2 = this.activeOptions.Substring(index + 1);
				this.activeOptions = (str + glyph) + str2;
			}
		}

		internal override int ChangePlugin(char vChar)
		{
			return this.activeOptions.IndexOf(vChar);
		}

		internal override char[] JoinSymbol(int vIndex)
		{
			int index = Array.IndexOf<byte>(this.timerAvailable, (byte)vIndex);
			// An unknown code gives index -1, and the lookup then throws.
			return new char[] { this.activeOptions[index] };
		}

		internal override byte[] SortConnection(string lastVariable)
		{
			if (lastVariable == null)
			{
				return null;
			}
			byte[] buffer = new byte[lastVariable.Length];
			int index = 0;
			while (index < lastVariable.Length)
			{
				int num2 = this.activeOptions.IndexOf(lastVariable[index]);
				// A character not in the table passes through as its own byte if it fits in 0 to
				// 255. Otherwise it becomes a space (0x20).
				buffer[index] = (num2 < 0) ? ((lastVariable[index] <= '\x00ff') ? ((byte)lastVariable[index]) : ((byte)0x20)) : this.timerAvailable[num2];
				index++;
			}
			return buffer;
		}

		internal override int SortConnection(string vText, byte[] pBytes, int pIndex)
		{
			if (string.IsNullOrEmpty(vText))
			{
				return 0;
			}
			// The count is capped by the room left in the array after pIndex.
			int num = Math.Min(vText.Length, pBytes.Length - pIndex);
			for (int i = 0; i < num; i++)
			{
				int index = this.activeOptions.IndexOf(vText[i]);
				pBytes[pIndex + i] = (index >= 0) ? this.timerAvailable[index] : ((vText[i] <= '\x00ff') ? ((byte)vText[i]) : ((byte)0x20));
			}
			return num;
		}

		internal override string DisconnectServer(byte[] pBytes, int pIndex, int pCount)
		{
			if (pBytes == null)
			{
				return null;
			}
			char[] chArray = new char[pCount];
			for (int i = pIndex; i < (pIndex + pCount); i++)
			{
				int index = Array.IndexOf<byte>(this.timerAvailable, pBytes[i]);
				chArray[i - pIndex] = this.activeOptions[index];
			}
			return new string(chArray);
		}

		/// <summary>
		/// True only when every character has a code. Null and empty give true.
		/// </summary>
		internal override bool ShowServer(string lastVariable)
		{
			if (lastVariable != null)
			{
				int index = 0;
				while (index < lastVariable.Length)
				{
					if (this.activeOptions.IndexOf(lastVariable[index]) == -1)
					{
						return false;
					}
					index++;
				}
			}
			return true;
		}
	}
}
