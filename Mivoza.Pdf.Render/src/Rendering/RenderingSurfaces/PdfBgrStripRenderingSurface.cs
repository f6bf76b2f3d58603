/*
 * Holds a strip bitmap of three bytes per pixel. The first and third byte of each triple are
 * swapped whenever rows leave the surface as TIFF strips or line reads. SplitSelection swaps
 * inside a scratch copy and ReadProcessedImageLine inside the caller's buffer. UnregisterPartition
 * swaps Bitmap in place, compresses each row as one strip, then swaps back so the surface ends as
 * it began. CreateCompatibleSurface returns a four-byte RGBA surface rather than one of this
 * class.
 */
using System;
using System.ComponentModel;
using System.IO;


using Mivoza.Pdf.Core.Filters;
using Mivoza.Pdf.Imaging.Tiff;

namespace Mivoza.Pdf.Rendering.RenderingSurfaces;

public class PdfBgrStripRenderingSurface : PdfStripRenderingSurface<byte>
{
	public PdfBgrStripRenderingSurface(int width, int height)
		: this(0, 0, width, height)
	{
	}

	public PdfBgrStripRenderingSurface()
		: this(0, 0, 0, 0)
	{
	}

	internal PdfBgrStripRenderingSurface(int x, int y, int width, int height)
		: this(null, x, y, width, height)
	{
	}

	[EditorBrowsable(EditorBrowsableState.Never)]
	internal PdfBgrStripRenderingSurface(byte[][] bitmap, int x, int y, int width, int height)
		: base(bitmap, x, y, width, height)
	{
		type = PdfRenderingSurfaceType.BgrByte;
		pixelSize = 3;
		if (bitmap == null)
		{
			DisconnectServer(x, y, width, height);
		}
		hasAlphaChannel = false;
		channelCount = 3;
		categoryDisposed=new Mivoza.Pdf.Render.NetStandard.RgbStripSpanRenderer(this);
	}

	internal override void DisconnectServer(int x, int y, int width, int height)
	{
		base.DisconnectServer(x, y, width, height);
	}

	[EditorBrowsable(EditorBrowsableState.Never)]
	public override void Clear(byte r, byte g, byte b, byte a)
	{
		byte[][] array = Bitmap;
		foreach (byte[] array2 in array)
		{
			// The bytes r, g and b are written in that order with no swap, and a is dropped
			// because there is no alpha byte.
			for (int j = 0; j < array2.Length; j += 3)
			{
				array2[j] = r;
				array2[j + 1] = g;
				array2[j + 2] = b;
			}
		}
	}

	internal override void ChangePlugin()
	{
		byte[][] array = Bitmap;
		foreach (byte[] array2 in array)
		{
			for (int j = 0; j < array2.Length; j += 3)
			{
				// Swaps the first and third byte of every triple in place, so a second call
				// restores the original order.
				byte b = array2[j + 2];
				array2[j + 2] = array2[j];
				array2[j] = b;
			}
		}
	}

	internal override bool ShowServer(int width, int height)
	{
		byte[][] array = Bitmap;
		if (array.Length < height)
		{
			return false;
		}
		if (array[0].Length < width * pixelSize)
		{
			return false;
		}
		return true;
	}

	[EditorBrowsable(EditorBrowsableState.Never)]
	public override PdfRenderingSurface CreateCompatibleSurface(int x, int y, int width, int height, bool copyData)
	{
		// The source is indexed by raw row i + y and pixel j + x, not offset by Bounds. Each
		// pixel's three bytes fill positions 0 to 2 of a four-byte slot, and position 3 is set to
		// 255. For j = 2 and x = 5, the source byte is 3 * 7 = 21 and the target byte is 8.
		PdfRgbaStripRenderingSurface<byte> pdfRgbaStripRenderingSurface = new PdfRgbaStripRenderingSurface<byte>(x, y, width, height);
		if (copyData)
		{
			int num = 0;
			int num2 = 0;
			byte[][] array = Bitmap;
			byte[][] bitmap = pdfRgbaStripRenderingSurface.Bitmap;
			for (int i = 0; i < height; i++)
			{
				for (int j = 0; j < width; j++)
				{
					num2 = 3 * (j + x);
					num = 4 * j;
					bitmap[i][num] = array[i + y][num2];
					bitmap[i][num + 1] = array[i + y][num2 + 1];
					bitmap[i][num + 2] = array[i + y][num2 + 2];
					bitmap[i][num + 3] = 255;
				}
			}
		}
		return pdfRgbaStripRenderingSurface;
	}

	internal override void SplitSelection(Stream outputStream, int[] stripsOffset, int[] stripByteCounts)
	{
		int num = parentColor * 3;
		byte b = 0;
		// A scratch row takes the copy so the swap leaves Bitmap unchanged. Each of the
		// nodePosition rows becomes one uncompressed strip of parentColor * 3 bytes, and its
		// offset is the stream position before writing.
		byte[] array = new byte[num];
		byte[][] array2 = Bitmap;
		for (int i = 0; i < nodePosition; i++)
		{
			Buffer.BlockCopy(array2[i], 0, array, 0, num);
			for (int j = 0; j < array.Length; j += 3)
			{
				b = array[j + 2];
				array[j + 2] = array[j];
				array[j] = b;
			}
			stripsOffset[i] = (int)outputStream.Position;
			outputStream.Write(array, 0, num);
			stripByteCounts[i] = num;
		}
	}

	internal override void UnregisterPartition(Stream outputStream, TiffCompression compression, int[] stripsOffset, int[] stripByteCounts)
	{
		int num = Bounds.Width * 3;
		int height = Bounds.Height;
		byte[][] array = Bitmap;
		long num5;
		byte b;
		for (int i = 0; i < height; i++)
		{
			// The encoders below read Bitmap rows directly, so the swap is done in place here and
			// undone by the loop at the end.
			for (int j = 0; j < num; j += 3)
			{
				b = array[i][j];
				array[i][j] = array[i][j + 2];
				array[i][j + 2] = b;
			}
		}
		if (compression == TiffCompression.Flate)
		{
			for (int k = 0; k < height; k++)
			{
				stripsOffset[k] = (int)outputStream.Position;
				num5 = Filter.FlateEncode(new MemoryStream(array[k]), outputStream);
				// The return value of FlateEncode serves as the strip length, and the position is
				// set to offset plus that length so the next strip follows it.
				outputStream.Position = stripsOffset[k] + num5;
				stripByteCounts[k] = (int)num5;
			}
		}
		else
		{
			for (int l = 0; l < height; l++)
			{
				stripsOffset[l] = (int)outputStream.Position;
				// Any compression other than Flate takes this LZW path with a fresh filter per
				// row. The byte count is measured from the change in stream position.
				LzwFilter lzwFilter = new LzwFilter(new Mivoza.Pdf.Core.Cos.PdfCosDictionary());
				MemoryStream inputStream = new MemoryStream(array[l]);
				lzwFilter.Encode(inputStream, outputStream);
				stripByteCounts[l] = (int)(outputStream.Position - stripsOffset[l]);
			}
		}

		for (int i = 0; i < height; i++)
		{
			for (int j = 0; j < num; j += 3)
			{
				b = array[i][j];
				array[i][j] = array[i][j + 2];
				array[i][j + 2] = b;
			}
		}
	}


	[EditorBrowsable(EditorBrowsableState.Never)]
	public override void ReadProcessedImageLine(int y, byte[] buffer, int offset, int count)
	{
		int num = Bounds.Width * 3;
		// Copies Bounds.Width * 3 bytes of row y into buffer at offset, then swaps each triple
		// there, leaving Bitmap untouched.
		Buffer.BlockCopy(Bitmap[y], 0, buffer, offset, num);
		byte b = 0;
		for (int i = offset; i < num + offset; i += 3)
		{
			b = buffer[i + 2];
			buffer[i + 2] = buffer[i];
			buffer[i] = b;
		}
	}
}
