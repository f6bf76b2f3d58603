/*
 * Stores a one-bit-per-pixel strip bitmap and packs each row into (width + 7) / 8 bytes. Every
 * size here therefore rounds a pixel width up to whole bytes. DisconnectServer allocates the rows,
 * stores the pixel width and height in parentColor and nodePosition, and installs a
 * Floyd–Steinberg filter as BinarizationFilter. AllocateAspect writes rows out raw, SplitSelection
 * CCITT-encodes them one per strip, and ReadProcessedImageLine copies them as packed bytes.
 */
using System;
using System.ComponentModel;
using System.IO;


using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Filters;
using Mivoza.Pdf.NetStandard;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Render.NetStandard;
using Mivoza.Pdf.Rendering.Core;
using Mivoza.Pdf.Rendering.Imaging;

namespace Mivoza.Pdf.Rendering.RenderingSurfaces;

public class PdfBlackWhiteStripRenderingSurface : PdfStripRenderingSurface<byte>
{
	private PdfBinarizationFilter binarizationFilter;

	/// <summary>
	/// Gives the packed size of the whole bitmap: width 10 and height 4 give 2 bytes per row, 8 in
	/// total.
	/// </summary>
	internal override long UnregisterToolbar => (Bounds.Width + 7) / 8 * Bounds.Height;

	public PdfBinarizationFilter BinarizationFilter
	{
		get
		{
			return binarizationFilter;
		}
		set
		{
			// Null is refused, so the filter can be replaced but never removed.
			if (value == null)
			{
				throw new ArgumentNullException("BinarizationFilter");
			}
			binarizationFilter = value;
		}
	}

	public PdfBlackWhiteStripRenderingSurface(int width, int height)
		: this(0, 0, width, height)
	{
	}

	public PdfBlackWhiteStripRenderingSurface()
		: this(0, 0, 0, 0)
	{
	}

	internal PdfBlackWhiteStripRenderingSurface(int x, int y, int width, int height)
		: this(null, x, y, width, height)
	{
	}

	[EditorBrowsable(EditorBrowsableState.Never)]
	internal PdfBlackWhiteStripRenderingSurface(byte[][] bitmap, int x, int y, int width, int height)
		: base(bitmap, x, y, width, height)
	{
		type = PdfRenderingSurfaceType.BlackWhite;
		pixelSize = 1;
		if (bitmap == null)
		{
			DisconnectServer(x, y, width, height);
		}
		hasAlphaChannel = false;
		channelCount = 1;
	}

	internal override void DisconnectServer(int x, int y, int width, int height)
	{
		// Does not call the base version; it sets every field itself, including Bounds, which
		// spans x, y to x + width, y + height.
		hasAlphaChannel = false;
		binarizationFilter = new PdfFloydSteinbergDitheringFilter();
		parentColor = width;
		nodePosition = height;
		int num = (width + 7) / 8;
		byte[][] array = new byte[height][];
		for (int i = 0; i < height; i++)
		{
			array[i] = new byte[num];
		}
		bitmap = array;
		channelCount = 1;
		colorSpace = new PdfGrayColorSpace();
		type = PdfRenderingSurfaceType.BlackWhite;
		Bounds = new BoundingBox(x, y, x + parentColor, y + nodePosition);
	}

	[EditorBrowsable(EditorBrowsableState.Never)]
	public override void Clear(byte r, byte g, byte b, byte a)
	{
		// Any nonzero r, g or b sets all eight bits of each byte, otherwise all bits are cleared,
		// and a is ignored. With pixelSize 1 the loop reaches every packed byte.
		byte b2 = ((r != 0 || b != 0 || g != 0) ? ((byte)255) : ((byte)0));
		byte[][] array = Bitmap;
		foreach (byte[] array2 in array)
		{
			for (int j = 0; j < array2.Length; j += pixelSize)
			{
				array2[j] = b2;
			}
		}
	}

	internal override bool ShowServer(int width, int height)
	{
		byte[][] array = Bitmap;
		// Checks against the row width in bytes computed from the width argument.
		int num = (width + 7) / 8;
		if (array.Length < height)
		{
			return false;
		}
		if (array[0].Length < num)
		{
			return false;
		}
		return true;
	}

	internal override void AllocateAspect(Stream output)
	{
		byte[][] array = Bitmap;
		int num = (parentColor + 7) / 8;
		// Writes only the first (parentColor + 7) / 8 bytes of each of the nodePosition rows, back
		// to back with nothing between them.
		for (int i = 0; i < nodePosition; i++)
		{
			output.Write(array[i], 0, num);
		}
	}

	internal override MenuTree DeployMenuItem()
	{
		return new BlackWhiteStripBitmapStream(this);
	}

	internal override void SplitSelection(Stream outputStream, int[] stripsOffset, int[] stripByteCounts)
	{
		byte[][] array = Bitmap;
		for (int i = 0; i < nodePosition; i++)
		{
			stripsOffset[i] = (int)outputStream.Position;
			MemoryStream baseStream = new MemoryStream(array[i]);
			// Each row is encoded alone as a one-row CCITT block, so a strip holds exactly one
			// image row. Its byte count is the block length, and its offset is the position before
			// writing.
			CcittEncoder ccittEncoder = new CcittEncoder(parentColor, 1, baseStream, true);
			PdfBlockStream pdfBlockStream = ccittEncoder.Encode() as PdfBlockStream;
			stripByteCounts[i] = (int)pdfBlockStream.Length;
			pdfBlockStream.WriteTo(outputStream);
		}
	}

	[EditorBrowsable(EditorBrowsableState.Never)]
	public override void ReadProcessedImageLine(int y, byte[] buffer, int offset, int count)
	{
		int num = (Bounds.Width + 7) / 8;
		Buffer.BlockCopy(Bitmap[y], 0, buffer, offset, num);
	}
}
