/*
 * Stores a gray image as one byte per pixel in separate row arrays, and the same rows also serve
 * as a soft mask. The constructor chain ends in the five-argument constructor, which allocates
 * rows through the base class when no bitmap is supplied and attaches a gray span renderer. The
 * mask operations (Extract, Expand, Merge, Union) place each bitmap by its Bounds origin and
 * convert page coordinates into row and column indexes by subtracting X1 and Y1. The export
 * methods write one strip per row, either raw, Flate-encoded or LZW-encoded, and fill the caller's
 * offset and byte-count arrays, which need at least one entry per row.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Core.Filters;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Imaging.Tiff;
using Mivoza.Pdf.PdfFunctions;
using Mivoza.Pdf.Rendering.Core;
namespace Mivoza.Pdf.Rendering.RenderingSurfaces;

/// <summary>
/// One-byte gray surface, also used as a soft mask where 0 is fully masked and 255 is fully
/// visible.
/// </summary>
public class PdfGray8StripRenderingSurface : PdfStripRenderingSurface<byte>, IMaskRenderingSurface
{
	/// <summary>
	/// Places the surface at the origin (0, 0).
	/// </summary>
	public PdfGray8StripRenderingSurface(int width, int height)
		: this(0, 0, width, height)
	{
	}

	/// <summary>
	/// Produces an empty 0 by 0 surface.
	/// </summary>
	public PdfGray8StripRenderingSurface()
		: this(0, 0, 0, 0)
	{
	}

	internal PdfGray8StripRenderingSurface(int x, int y, int width, int height)
		: this(null, x, y, width, height)
	{
	}

	[EditorBrowsable(EditorBrowsableState.Never)]
	internal PdfGray8StripRenderingSurface(byte[][] bitmap, int x, int y, int width, int height)
		: base(bitmap, x, y, width, height)
	{
		type = PdfRenderingSurfaceType.Gray8;
		pixelSize = 1;
		if (bitmap == null)
		{
			DisconnectServer(x, y, width, height);
		}
		hasAlphaChannel = false;
		channelCount = 1;
		// Drawing onto this surface goes through the gray span renderer, which is given this
		// instance.
		categoryDisposed = new Mivoza.Pdf.Render.NetStandard.GrayStripSpanRenderer(this);
	}

	internal override void DisconnectServer(int x, int y, int width, int height)
	{
		base.DisconnectServer(x, y, width, height);
	}

	[EditorBrowsable(EditorBrowsableState.Never)]
	public override void Clear(byte r, byte g, byte b, byte a)
	{
		// Turns the colour into one gray level by a plain average, and alpha is ignored. Example:
		// r = 255, g = 0, b = 0 gives 85.
		byte b2 = (byte)((r + g + b) / 3);
		byte[][] array = Bitmap;
		foreach (byte[] array2 in array)
		{
			// Because pixelSize is 1, every byte in the row is set.
			for (int j = 0; j < array2.Length; j += pixelSize)
			{
				array2[j] = b2;
			}
		}
	}

	/// <summary>
	/// Does nothing on this surface, so the argument has no effect.
	/// </summary>
	public override void SetColorForOpaquePixels(int argb)
	{
	}

	/// <summary>
	/// Does nothing here: with one channel per pixel there is no channel order to swap, unlike the
	/// three-byte override that swaps blue and red.
	/// </summary>
	internal override void ChangePlugin()
	{
	}

	/// <summary>
	/// Checks whether the current rows can hold width by height pixels. Only the first row's length
	/// is compared. Example: 10 rows of 8 bytes pass for 8 by 10 and fail for 9 by 10.
	/// </summary>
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
		// The copy is the two-byte gray-plus-alpha surface, with every pixel set opaque.
		Mivoza.Pdf.Render.NetStandard.GrayAlphaStripRenderingSurface pdfRavenStripRenderingSurface = new Mivoza.Pdf.Render.NetStandard.GrayAlphaStripRenderingSurface(x, y, width, height);
		if (copyData)
		{
			byte[][] array = Bitmap;
			byte[][] bitmap = pdfRavenStripRenderingSurface.Bitmap;
			for (int i = 0; i < height; i++)
			{
				// Here x and y are page coordinates, so the origin of Bounds is subtracted.
				// Example: Bounds.X1 = 100 and x = 110 start reading at source column 10.
				byte[] array2 = array[y - Bounds.Y1 + i];
				byte[] array3 = bitmap[i];
				for (int j = 0; j < width; j++)
				{
					// Target pixel j takes bytes 2j (gray) and 2j + 1 (alpha).
					array3[2 * j] = array2[x - Bounds.X1 + j];
					array3[2 * j + 1] = byte.MaxValue;
				}
			}
		}
		return pdfRavenStripRenderingSurface;
	}

	/// <summary>
	/// Writes the raw gray bytes row by row, parentColor bytes for each of nodePosition rows, with
	/// no header or compression.
	/// </summary>
	internal override void AllocateAspect(Stream output)
	{
		byte[][] array = Bitmap;
		int num = parentColor;
		for (int i = 0; i < nodePosition; i++)
		{
			output.Write(array[i], 0, num);
		}
	}

	/// <summary>
	/// Hands out the live row arrays, so changes made through this property change the surface.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public object MaskBitmap => Bitmap;

	[EditorBrowsable(EditorBrowsableState.Never)]
	public BoundingBox MaskBounds => Bounds;

	[EditorBrowsable(EditorBrowsableState.Never)]
	public IMaskRenderingSurface Extract(BoundingBox extractBounds)
	{
		// An identical box returns this same instance, so callers may share the bitmap rather than
		// get a copy.
		if (extractBounds.X1 == Bounds.X1 && extractBounds.Y1 == Bounds.Y1 && extractBounds.X2 == Bounds.X2 && extractBounds.Y2 == Bounds.Y2)
		{
			return this;
		}
		PdfGray8StripRenderingSurface pdfGray8StripRenderingSurface = new PdfGray8StripRenderingSurface(extractBounds.Width, extractBounds.Height);
		// The bounds are overwritten after construction so the new bitmap keeps the extracted
		// area's origin.
		pdfGray8StripRenderingSurface.Bounds = extractBounds;
		int height = extractBounds.Height;
		int width = extractBounds.Width;
		// The row offset into this bitmap. Example: Bounds.Y1 = 20 and extractBounds.Y1 = 25 read
		// source rows from 5 onward.
		int num = extractBounds.Y1 - Bounds.Y1;
		byte[][] array = Bitmap;
		byte[][] bitmap = pdfGray8StripRenderingSurface.Bitmap;
		for (int i = 0; i < height; i++)
		{
			// Columns are offset the same way, by the distance between the two X1 values.
			Buffer.BlockCopy(array[i + num], extractBounds.X1 - Bounds.X1, bitmap[i], 0, width);
		}
		return pdfGray8StripRenderingSurface;
	}

	public IMaskRenderingSurface Expand(BoundingBox expandBounds)
	{
		if (expandBounds.X1 == Bounds.X1 && expandBounds.Y1 == Bounds.Y1 && expandBounds.X2 == Bounds.X2 && expandBounds.Y2 == Bounds.Y2)
		{
			return this;
		}
		PdfGray8StripRenderingSurface pdfGray8StripRenderingSurface = new PdfGray8StripRenderingSurface(expandBounds.Width, expandBounds.Height);
		pdfGray8StripRenderingSurface.Bounds = expandBounds;
		byte[][] bitmap = pdfGray8StripRenderingSurface.Bitmap;
		// Area outside the original mask is filled with 255, so it does not mask anything.
		for (int i = 0; i < bitmap.Length; i++)
		{
			for (int j = 0; j < bitmap[i].Length; j++)
			{
				bitmap[i][j] = byte.MaxValue;
			}
		}
		byte[][] array = Bitmap;
		int num = Bounds.Width;
		int height = Bounds.Height;
		for (int k = 0; k < height; k++)
		{
			// Row k of this mask goes to row k + (old Y1 - new Y1), starting at column old X1 -
			// new X1. Example: old origin (10, 20) and new origin (0, 0) put row 0 at row 20,
			// column 10.
			Buffer.BlockCopy(array[k], 0, bitmap[k + Bounds.Y1 - pdfGray8StripRenderingSurface.Bounds.Y1], Bounds.X1 - pdfGray8StripRenderingSurface.Bounds.X1, num);
		}
		return pdfGray8StripRenderingSurface;
	}

	public IMaskRenderingSurface Merge(IMaskRenderingSurface topMask, BoundingBox mergeBounds)
	{
		// Works on a copy, so this mask is not modified.
		PdfGray8StripRenderingSurface pdfGray8StripRenderingSurface = new PdfGray8StripRenderingSurface(Bounds.Width, Bounds.Height);
		pdfGray8StripRenderingSurface.Bounds = Bounds;
		byte[][] array = Bitmap;
		byte[][] bitmap = pdfGray8StripRenderingSurface.Bitmap;
		for (int i = 0; i < nodePosition; i++)
		{
			Buffer.BlockCopy(array[i], 0, bitmap[i], 0, parentColor);
		}
		return Merge(topMask, pdfGray8StripRenderingSurface, mergeBounds);
	}

	/// <summary>
	/// Reads this mask and topMask over mergeBounds and writes into _mergedMask at this mask's own
	/// indexes, so _mergedMask needs at least this mask's extent. Both arguments are cast to this
	/// type, and any other implementation throws InvalidCastException.
	/// </summary>
	public IMaskRenderingSurface Merge(IMaskRenderingSurface _topMask, IMaskRenderingSurface _mergedMask, BoundingBox mergeBounds)
	{
		int height = mergeBounds.Height;
		int width = mergeBounds.Width;
		PdfGray8StripRenderingSurface pdfGray8StripRenderingSurface = (PdfGray8StripRenderingSurface)_topMask;
		PdfGray8StripRenderingSurface pdfGray8StripRenderingSurface2 = (PdfGray8StripRenderingSurface)_mergedMask;
		// num and num2 locate mergeBounds inside this mask, and num3 and num4 locate it inside the
		// top mask.
		int num = mergeBounds.X1 - Bounds.X1;
		int num2 = mergeBounds.Y1 - Bounds.Y1;
		int num3 = mergeBounds.X1 - pdfGray8StripRenderingSurface.Bounds.X1;
		int num4 = mergeBounds.Y1 - pdfGray8StripRenderingSurface.Bounds.Y1;
		byte[][] array = Bitmap;
		byte[][] bitmap = pdfGray8StripRenderingSurface.Bitmap;
		byte[][] bitmap2 = pdfGray8StripRenderingSurface2.Bitmap;
		for (int i = 0; i < height; i++)
		{
			for (int j = 0; j < width; j++)
			{
				int num5 = i + num4;
				int num6 = j + num3;
				int num7 = i + num2;
				int num8 = j + num;
				// Multiplies the two masks: zero in either gives zero, and 255 in either passes
				// the other through unchanged.
				if (array[num7][num8] == 0 || bitmap[num5][num6] == 0)
				{
					bitmap2[num7][num8] = 0;
				}
				else if (array[num7][num8] == byte.MaxValue)
				{
					bitmap2[num7][num8] = bitmap[num5][num6];
				}
				else if (bitmap[num5][num6] == byte.MaxValue)
				{
					bitmap2[num7][num8] = array[num7][num8];
				}
				else
				{
					// Approximates a*b/255. Example: 128 and 128 give 64.
					bitmap2[num7][num8] = (byte)((255 + array[num7][num8] * bitmap[num5][num6]) >> 8);
				}
			}
		}
		return pdfGray8StripRenderingSurface2;
	}

	public IMaskRenderingSurface Union(IMaskRenderingSurface _mask1, IMaskRenderingSurface _mask2)
	{
		PdfGray8StripRenderingSurface pdfGray8StripRenderingSurface = (PdfGray8StripRenderingSurface)_mask1;
		PdfGray8StripRenderingSurface pdfGray8StripRenderingSurface2 = (PdfGray8StripRenderingSurface)_mask2;
		// The result covers the union of both boxes; areas not covered by either mask stay 0.
		BoundingBox bounds = BoundingBox.Union(pdfGray8StripRenderingSurface.Bounds, pdfGray8StripRenderingSurface2.Bounds);
		PdfGray8StripRenderingSurface pdfGray8StripRenderingSurface3 = new PdfGray8StripRenderingSurface(bounds.X1, bounds.Y1, bounds.Width, bounds.Height);
		byte[][] bitmap = pdfGray8StripRenderingSurface3.Bitmap;
		// The second mask is copied in first, and the first mask is then either copied over it or
		// combined with it.
		for (int i = 0; i < pdfGray8StripRenderingSurface2.Bounds.Height; i++)
		{
			Buffer.BlockCopy(pdfGray8StripRenderingSurface2.Bitmap[i], 0, bitmap[i + pdfGray8StripRenderingSurface2.Bounds.Y1 - pdfGray8StripRenderingSurface3.Bounds.Y1], pdfGray8StripRenderingSurface2.Bounds.X1 - pdfGray8StripRenderingSurface3.Bounds.X1, pdfGray8StripRenderingSurface2.Bounds.Width);
		}
		// Boxes that do not overlap need only a plain copy; otherwise the values are added
		// together.
		if (pdfGray8StripRenderingSurface.Bounds.X1 > pdfGray8StripRenderingSurface2.Bounds.X2 || pdfGray8StripRenderingSurface.Bounds.X2 < pdfGray8StripRenderingSurface2.Bounds.X1 || pdfGray8StripRenderingSurface.Bounds.Y1 > pdfGray8StripRenderingSurface2.Bounds.Y2 || pdfGray8StripRenderingSurface.Bounds.Y2 < pdfGray8StripRenderingSurface2.Bounds.Y1)
		{
			for (int j = 0; j < pdfGray8StripRenderingSurface.Bounds.Height; j++)
			{
				Buffer.BlockCopy(pdfGray8StripRenderingSurface.Bitmap[j], 0, bitmap[j + pdfGray8StripRenderingSurface.Bounds.Y1 - pdfGray8StripRenderingSurface3.Bounds.Y1], pdfGray8StripRenderingSurface.Bounds.X1 - pdfGray8StripRenderingSurface3.Bounds.X1, pdfGray8StripRenderingSurface.Bounds.Width);
			}
			return pdfGray8StripRenderingSurface3;
		}
		byte[][] bitmap2 = pdfGray8StripRenderingSurface.Bitmap;
		for (int k = 0; k < pdfGray8StripRenderingSurface.Bounds.Height; k++)
		{
			byte[] targetLine = bitmap[k + pdfGray8StripRenderingSurface.Bounds.Y1 - pdfGray8StripRenderingSurface3.Bounds.Y1];
			for (int l = 0; l < pdfGray8StripRenderingSurface.Bounds.Width; l++)
			{
				// A 255 in either mask gives 255, so fully visible areas stay fully visible.
				if (targetLine[pdfGray8StripRenderingSurface.Bounds.X1 - pdfGray8StripRenderingSurface3.Bounds.X1 + l] == byte.MaxValue || bitmap2[k][l] == byte.MaxValue)
				{
					targetLine[pdfGray8StripRenderingSurface.Bounds.X1 - pdfGray8StripRenderingSurface3.Bounds.X1 + l] = byte.MaxValue;
					continue;
				}
				// The sum of the two masks is clamped at 255.
				int num = targetLine[pdfGray8StripRenderingSurface.Bounds.X1 - pdfGray8StripRenderingSurface3.Bounds.X1 + l] + bitmap2[k][l];
				// Example: 200 and 100 add up to 300, which is stored as 255.
				if (num > 255)
				{
					num = 255;
				}
				targetLine[pdfGray8StripRenderingSurface.Bounds.X1 - pdfGray8StripRenderingSurface3.Bounds.X1 + l] = (byte)num;
			}
		}
		return pdfGray8StripRenderingSurface3;
	}

	/// <summary>
	/// Pixels are one byte each, so only the x offset is needed; y, yOrigin and width are not used.
	/// </summary>
	public int GetIndexForPixel(int x, int y, int xOrigin, int yOrigin, int width)
	{
		return x - xOrigin;
	}

	public byte[] GetMaskLine(int y, int yOrigin)
	{
		// Returns the live row rather than a copy. Example: y = 50 and yOrigin = 40 return row 10.
		return Bitmap[y - yOrigin];
	}

	public void Adjust(byte alpha)
	{
		// Alpha 255 would leave every value unchanged, so that case returns early.
		if (alpha == byte.MaxValue)
		{
			return;
		}
		byte[][] array = Bitmap;
		for (int i = 0; i < nodePosition; i++)
		{
			for (int j = 0; j < parentColor; j++)
			{
				// Scales each value by alpha/255 using the same shift as Merge. Example: value 200
				// and alpha 128 give (255 + 25600) >> 8 = 100.
				array[i][j] = (byte)((255 + array[i][j] * alpha) >> 8);
			}
		}
	}

	public void ApplyTransferFunction(PdfFunction transferFunction)
	{
		// Maps an original input byte to its transformed result. Keys are taken before
		// overwriting, so a pixel is never transformed twice.
		Dictionary<byte, byte> dictionary = new Dictionary<byte, byte>();
		double[] inputValue = new double[1];
		byte[][] array = Bitmap;
		for (int i = 0; i < nodePosition; i++)
		{
			for (int j = 0; j < parentColor; j++)
			{
				// Caches results per input byte, so the function is evaluated at most 256 times.
				if (dictionary.ContainsKey(array[i][j]))
				{
					array[i][j] = dictionary[array[i][j]];
					continue;
				}
				byte b = array[i][j];
				// Normalises the byte to the 0 to 1 range the function expects.
				inputValue[0] = (double)array[i][j] / 255.0;
				double[] array2 = transferFunction.Calculate(inputValue);
				// Adds 0.5 to round to the nearest value; results outside 0..1 are not clamped
				// before the byte cast.
				array[i][j] = (byte)(array2[0] * 255.0 + 0.5);
				dictionary[b] = array[i][j];
			}
		}
	}

	public object GetMaskRenderer()
	{
		return new Mivoza.Pdf.Render.NetStandard.MaskStripSpanRenderer(this);
	}

	/// <summary>
	/// Writes each row uncompressed as one strip of parentColor bytes and records where it starts.
	/// </summary>
	internal override void SplitSelection(Stream outputStream, int[] stripsOffset, int[] stripByteCounts)
	{
		var array = Bitmap;
		int lineLength = parentColor;
		for (int i = 0; i < nodePosition; i++)
		{
			stripsOffset[i] = (int)outputStream.Position;
			outputStream.Write(array[i], 0, lineLength);
			stripByteCounts[i] = lineLength;
		}
	}	

	internal override void UnregisterPartition(Stream outputStream, TiffCompression compression, int[] stripsOffset, int[] stripByteCounts)
	{
		int height = Bounds.Height;
		
		var bitmap = Bitmap;

		// Any compression other than Flate goes to the LZW branch.
		if((int)compression == (int)TiffCompression.Flate)
		{
			for (int i = 0; i < height; i++)
			{
				stripsOffset[i] = (int)outputStream.Position;
				var count = Filter.FlateEncode(new MemoryStream(bitmap[i]), outputStream);
				// Repositions the stream to the end of the encoded bytes, using the count
				// FlateEncode returns.
				outputStream.Position = stripsOffset[i] + count;
				stripByteCounts[i] = (int)count;
			}
		}
		else
		{
			for (int i = 0; i < height; i++)
			{
				stripsOffset[i] = (int)outputStream.Position;
				// A new filter is made for each row, so each strip is encoded as a separate
				// stream.
				var lzwFilter = new LzwFilter(new PdfCosDictionary());
				var ms = new MemoryStream(bitmap[i]);
				lzwFilter.Encode(ms, outputStream);
				// The byte count is measured from how far the stream position moved while encoding
				// the row.
				stripByteCounts[i] = (int)(outputStream.Position - stripsOffset[i]);
			}
		}		
	}

	[EditorBrowsable(EditorBrowsableState.Never)]
	public override void ReadProcessedImageLine(int y, byte[] buffer, int offset, int count)
	{
		// Here y is a row index, not a page coordinate. Width bytes are copied and count is not
		// used.
		int num = Bounds.Width;
		Buffer.BlockCopy(Bitmap[y], 0, buffer, offset, num);
	}
}
