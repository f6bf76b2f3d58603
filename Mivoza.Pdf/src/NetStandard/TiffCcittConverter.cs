using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using BitMiracle.LibTiff.Classic;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Imaging.Tiff;

namespace Mivoza.Pdf.NetStandard
{
	internal partial class TiffCcittConverter
	{
		/// <summary>
		/// Stores the strip data list as passed in, and no size checks are made here.
		/// </summary>
		internal TiffCcittConverter(TiffCompression compression, int bitsPerLine, int width, int height, List<byte[]> strips, int rowsPerStrip)
		{
			this._compression = compression;
			this._bitsPerLine = bitsPerLine;
			this._width = width;
			this._height = height;
			this._strips = strips;
			this._rowsPerStrip = rowsPerStrip;
			// Alignment starts off, so every field the constructor leaves unset stays at its
			// default until the decoding steps assign it.
			this._align = false;
			// Rounds the bit count up to whole bytes, so a partial last byte still gets its own
			// byte; for example, 10 bits per line gives (10 + 7) / 8 = 2 bytes.
			this._bytesPerLine = (bitsPerLine + 7) / 8;
		}

		/// <summary>
		/// Decodes the strips in turn through the CCITTFaxDecode filter into rows of 1-bit pixels,
		/// 1 for black as the TIFF codes them. As the callers pass the constructor's arguments,
		/// bitsPerLine is the image width, width the number of rows, height the rows per strip
		/// (0 for one strip) and rowsPerStrip the TIFF FillOrder (2 when bits run low to high).
		/// </summary>
		internal PdfBlockStream ListResource()
		{
			PdfCosDictionary parameters = new PdfCosDictionary();
			parameters[PdfNames.Columns] = new PdfCosNumber(this._bitsPerLine);
			parameters[PdfNames.K] = new PdfCosNumber(this._compression == TiffCompression.Group4Fax ? -1 : 0);
			parameters[PdfNames.BlackIs1] = new PdfCosBoolean(true);
			// TIFF's 1D coding (compression 2) starts every row on a byte boundary.
			parameters["/EncodedByteAlign"] = new PdfCosBoolean(this._compression == TiffCompression.CCITT1D);

			PdfBlockStream result = new PdfBlockStream();
			int rowsLeft = this._width;
			for (int i = 0; i < this._strips.Count && rowsLeft > 0; i++)
			{
				int rows = this._height > 0 ? Math.Min(this._height, rowsLeft) : rowsLeft;
				parameters[PdfNames.Rows] = new PdfCosNumber(rows);
				byte[] strip = this._strips[i];
				if (this._rowsPerStrip == 2)
				{
					strip = (byte[])strip.Clone();
					Tiff.ReverseBits(strip, strip.Length);
				}
				new CcittFaxDecoder(parameters).Decode(new MemoryStream(strip), result);
				rowsLeft -= rows;
			}
			result.Position = 0;
			return result;
		}

		private int _bitsPerLine;

		private int _width;

		private int _height;

		private List<byte[]> _strips;

		private int _rowsPerStrip;

		private int _bytesPerLine;

		private byte[] _parentLine;

		private bool _align;

		private const int DefaultIncrement = 1;

		private const byte Mode0 = 0;

		private const byte Mode1 = 1;

		private const byte Mode2 = 2;

		private const byte Mode3 = 3;

		private const byte Mode4 = 4;

		private const byte Mode5 = 5;

		private const byte Mode6 = 6;

		private const byte Mode7 = 7;

		private const byte Mode8 = 8;

		private const byte Mode9 = 9;

		private const byte Mode10 = 10;

		private const byte Mode11 = 11;

		private const byte Mode12 = 12;

		private int _stripIndex;

		private int _bytePosition;

		private int _bitPosition;

		private int[] _changes;

		private int _changeCount;

		private int _referenceIndex;

		private int _currentColumn;

		private int _runLength;

		private int _color;

		private int _rowIndex;

		private int _outputPosition;

		private byte[] _stripData;

		private int _stripLength;

		private TiffCompression _compression;

		private int _bitBuffer;

		private int _bitCount;

		private byte[] _lineBuffer;
	}
}
