/*
 * IdentityEncoding writes each character as two big-endian bytes and keeps one shared horizontal
 * and one vertical instance, while its per-character code lookup returns -1 and its decode returns
 * null. AdobeJapan1Ucs2Encoding loads the predefined Adobe-Japan1-UCS2 CMap once and splits byte
 * strings into glyphs, mapping each code to a character through that CMap.
 */
using System.Collections.Generic;
using Mivoza.Pdf.Content;
using Mivoza.Pdf.Core.Encodings;

namespace Mivoza.Pdf.NetStandard
{
	/// <summary>
	/// Represents an object that handels text conversions.
	/// </summary>
	/// <remarks>Used to customize the conversion of input text to and from bytes.</remarks>
	internal class IdentityEncoding : EmptyEncoding
	{
		#region Constructors

		internal IdentityEncoding(bool isVertical)
		{
            this.isVertical = isVertical;
		}
		#endregion Constructors

		#region Private Fields

        private static IdentityEncoding horizontalInstance = new IdentityEncoding(false);

        private static IdentityEncoding verticalInstance = new IdentityEncoding(true);
        #endregion Private Fields

        #region Internal Methods

        internal override int ChangePlugin(char text)
		{
			return -1;
		}

		/// <summary>
		/// The code is cast straight to one char, so 0x3042 becomes a one-element array holding
		/// that character.
		/// </summary>
		internal override char[] JoinSymbol(int code)
		{
			return new [] { (char)code };
		}

		internal override byte[] SortConnection(string text)
		{
			byte[] bytes = null;

			if (text != null)
			{
				// Each UTF-16 code unit takes two bytes, so "AB" gets a four-byte buffer.
				bytes = new byte[text.Length * 2];
				this.SortConnection(text, bytes, 0);
			}

			return bytes;
		}

		internal override int SortConnection(string text, byte[] bytes, int offset)
		{
			int count = 0;

			if (text != null)
			{
				for (int charPos = 0; charPos < text.Length; charPos++)
				{
					int glyph = text[charPos];
					// High byte first: for glyph 0x3042, bytes[offset] is 0x30 and bytes[offset +
					// 1] is 0x42.
					bytes[offset + 2 * charPos] = (byte)((glyph >> 8) & 0xff);
					bytes[offset + 2 * charPos + 1] = (byte)(glyph & 0xff);
				}

				// The count is bytes written, not characters; null text writes nothing and returns
				// 0.
				count = text.Length * 2;
			}

			return count;
		}

		internal override string DisconnectServer(byte[] bytes, int length, int offset)
		{
			return null;
		}
		#endregion Internal Methods

		internal static IdentityEncoding CopyCondition
		{
			get
			{
                return horizontalInstance;
			}
		}

		internal static IdentityEncoding TestStream
		{
			get
			{
                return verticalInstance;
			}
		}
    }

	/// <summary>
	/// Defines a font encoding known as "Identity-H". 
	/// Used by uncommon-Latin text placed into a PDF file using a unicode encoding (i.e. Japanese). 
	/// </summary>
	internal class AdobeJapan1Ucs2Encoding : CMapTableEncoding
	{
		#region Private Fields

		private CMap cMap;
		private static AdobeJapan1Ucs2Encoding instance;

		#endregion Private Fields

		#region Constructors

		internal AdobeJapan1Ucs2Encoding()
		{
			this.cMap = CMap.LoadPredefined("/Adobe-Japan1-UCS2");
		}

		#endregion Constructors

		#region Properties

		internal static AdobeJapan1Ucs2Encoding DeployMenuItem
		{
			get
			{
				// Created on first access and reused afterwards, so the CMap is loaded only once.
				if (instance == null)
					instance = new AdobeJapan1Ucs2Encoding();

				return instance;
			}
		}

		#endregion Properties

		#region Internal Methods

		internal override List<PdfTextGlyph> SplitGlyphs(byte[] bytes)
		{
			var glyphs = new List<PdfTextGlyph>();

			for (var i = 0; i < bytes.Length;)
			{
				int length;
				// The length output tells how many bytes this code used and advances i, so codes
				// of different widths are read in sequence.
				var code = this.cMap.GetCodespaceLength(bytes, i, out length);

				var customGlyph = this.cMap.MapCharCode(code);

				// An unmapped code (-1) still adds a glyph that keeps its code but has empty Text.
				var glyph = new PdfTextGlyph { UpdateAspect = code, Text = customGlyph != -1 ? ((char)customGlyph).ToString() : "" };
				glyphs.Add(glyph);

				i += length;
			}

			return glyphs;
		}

		#endregion Internal Methods
	}
}
