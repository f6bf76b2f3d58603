/*
 * Writes image samples from a PdfStream or an IImageDataProvider as a PNG file. The output is the
 * signature, an IHDR header, an optional PLTE palette, one IDAT chunk of zlib data, then IEND.
 * CreateHeader picks the color type and returns the per-pixel component count that WriteImageData
 * uses to size each row. Rows are deflated one at a time. Each compressed piece goes straight to
 * the output while running CRC and Adler-32 sums are kept. The IDAT length is patched in
 * afterwards, so the output stream must be seekable.
 */
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using Mivoza.Pdf.Content;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.NetStandard;

namespace Mivoza.Pdf.Imaging.Png;

[EditorBrowsable(EditorBrowsableState.Never)]
public class PngEncoder : ImageEncoder
{
	private static byte[] pngSignature = new byte[8] { 137, 80, 78, 71, 13, 10, 26, 10 };

	/// <summary>
	/// Byte count of the samples, which CreateHeader uses to infer the channel count.
	/// </summary>
	private long inputLength;

	/// <summary>
	/// When set, it is written unchanged as the PLTE chunk and forces the indexed color type.
	/// </summary>
	private byte[] palette;

	private PdfColorSpaceType colorSpaceType;

	internal byte[] ChangePlugin
	{
		get
		{
			return palette;
		}
		set
		{
			palette = value;
		}
	}

	[EditorBrowsable(EditorBrowsableState.Never)]
	public PdfColorSpaceType ColorSpaceType
	{
		get
		{
			return colorSpaceType;
		}
		set
		{
			colorSpaceType = value;
		}
	}

	[EditorBrowsable(EditorBrowsableState.Never)]
	public PngEncoder(int width, int height, PdfStream input)
		: base(width, height, input)
	{
		bitsPerComponent = 8;
		inputLength = input.Length;
	}

	[EditorBrowsable(EditorBrowsableState.Never)]
	public PngEncoder(int width, int height, IImageDataProvider imageDataProvider, long imageDataLength)
		: base(width, height, imageDataProvider)
	{
		bitsPerComponent = 8;
		inputLength = imageDataLength;
	}

	/// <summary>
	/// The chunk order matters: the IHDR chosen here fixes the component count passed to
	/// WriteImageData.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public override void Encode(Stream outputStream)
	{
		outputStream.Write(pngSignature, 0, pngSignature.Length);
		int length = 1;
		byte[] chunkData = CreateHeader(ref length);
		WriteChunk(outputStream, "IHDR", chunkData);
		if (palette != null)
		{
			WriteChunk(outputStream, "PLTE", palette);
		}
		WriteImageData(outputStream, length);
		WriteChunk(outputStream, "IEND", null);
	}

	private void WriteChunk(Stream output, string chunkName, byte[] chunkData)
	{
		// Layout is a four-byte big-endian length, the type, the data, then a CRC over type and
		// data. Null data gives an empty chunk, as for IEND.
		int length = ((chunkData != null) ? chunkData.Length : 0);
		output.WriteByte((byte)(length >> 24));
		output.WriteByte((byte)(length >> 16));
		output.WriteByte((byte)(length >> 8));
		output.WriteByte((byte)length);
		byte[] chunkType = WinAnsiEncoding.DeployMenuItem.SortConnection(chunkName);
		output.Write(chunkType, 0, chunkType.Length);
		if (chunkData != null)
		{
			output.Write(chunkData, 0, chunkData.Length);
		}
		Crc32 crc = new Crc32();
		crc.Update(chunkType, 0, chunkType.Length);
		if (chunkData != null)
		{
			crc.Update(chunkData, 0, chunkData.Length);
		}
		int crcValue = crc.Value;
		output.WriteByte((byte)(crcValue >> 24));
		output.WriteByte((byte)(crcValue >> 16));
		output.WriteByte((byte)(crcValue >> 8));
		output.WriteByte((byte)crcValue);
	}

	private void WriteImageData(Stream output, int components)
	{
		// Only the first four bytes are used, as a length placeholder that is overwritten later.
		byte[] zeroBytes = new byte[65536];
		Crc32 crc = new Crc32();
		long lengthPosition = output.Position;
		output.Write(zeroBytes, 0, 4);
		long dataLength = 0L;
		byte[] chunkType = new byte[4] { 73, 68, 65, 84 };
		output.Write(chunkType, 0, chunkType.Length);
		// The CRC starts with the chunk type and takes in every byte written after it.
		crc.Update(chunkType, 0, chunkType.Length);
		byte[] zlibHeader = new byte[2] { 120, 156 };
		output.Write(zlibHeader, 0, zlibHeader.Length);
		crc.Update(zlibHeader, 0, zlibHeader.Length);
		// Adler-32 runs over the uncompressed row bytes, filter byte included.
		uint adlerLow = 1u;
		uint adlerHigh = 0u;
		// For example, width 10 with 4 components at 8 bits gives 40 bytes, plus one filter byte
		// for the row array.
		int rowLength = (width * components * bitsPerComponent + 7) / 8;
		byte[] row = new byte[rowLength + 1];
		// The buffer is at least 4194304 bytes or eight rows. It must hold one row's deflate
		// output, the final flush and four checksum bytes.
		int bufferSize = rowLength * 8;
		if (bufferSize < 4194304)
		{
			bufferSize = 4194304;
		}
		byte[] compressedBuffer = new byte[bufferSize];
		MemoryStream compressedStream = new MemoryStream(compressedBuffer);
		dataLength = ((imageDataProvider == null) ? CompressInput(output, row, compressedBuffer, compressedStream, crc, ref adlerLow, ref adlerHigh) : CompressProvider(output, row, compressedBuffer, compressedStream, crc, ref adlerLow, ref adlerHigh));
		// Counts the two zlib header bytes.
		dataLength += 2;
		// Disposing the deflate stream leaves its last bytes in the buffer up to Position. The
		// big-endian Adler-32 sum is appended after them.
		long position = compressedStream.Position;
		compressedBuffer[position++] = (byte)(adlerHigh >> 8);
		compressedBuffer[position++] = (byte)adlerHigh;
		compressedBuffer[position++] = (byte)(adlerLow >> 8);
		compressedBuffer[position++] = (byte)adlerLow;
		output.Write(compressedBuffer, 0, (int)position);
		dataLength += position;
		crc.Update(compressedBuffer, 0, (int)position);
		int crcValue = crc.Value;
		output.WriteByte((byte)(crcValue >> 24));
		output.WriteByte((byte)(crcValue >> 16));
		output.WriteByte((byte)(crcValue >> 8));
		output.WriteByte((byte)crcValue);
		position = output.Position;
		// Seeks back to write the real IDAT length, then returns to the end.
		output.Position = lengthPosition;
		output.WriteByte((byte)(dataLength >> 24));
		output.WriteByte((byte)(dataLength >> 16));
		output.WriteByte((byte)(dataLength >> 8));
		output.WriteByte((byte)dataLength);
		output.Position = position;
	}

	private long CompressInput(Stream output, byte[] row, byte[] compressedBuffer, MemoryStream compressedStream, Crc32 crc, ref uint adlerLow, ref uint adlerHigh)
	{
		long written = 0L;
		using (DeflateStream deflateStream = new DeflateStream(compressedStream, CompressionMode.Compress, leaveOpen: true))
		{
			for (int i = 0; i < height; i++)
			{
				// Fills row[1..], so row[0] stays zero as the filter byte. The compressed bytes
				// emitted so far are written out and hashed, then Position is reset to reuse the
				// buffer.
				input.Read(row, 1, row.Length - 1);
				deflateStream.Write(row, 0, row.Length);
				output.Write(compressedBuffer, 0, (int)compressedStream.Position);
				written += compressedStream.Position;
				crc.Update(compressedBuffer, 0, (int)compressedStream.Position);
				compressedStream.Position = 0L;
				for (int j = 0; j < row.Length; j++)
				{
					adlerLow = (adlerLow + row[j]) % 65521u;
					adlerHigh = (adlerHigh + adlerLow) % 65521u;
				}
			}
		}
		// Counts only the bytes written inside the loop. The caller handles the bytes flushed at
		// disposal.
		return written;
	}

	/// <summary>
	/// Works like CompressInput, but each row comes from the provider by row index.
	/// </summary>
	private long CompressProvider(Stream output, byte[] row, byte[] compressedBuffer, MemoryStream compressedStream, Crc32 crc, ref uint adlerLow, ref uint adlerHigh)
	{
		long written = 0L;
		using (DeflateStream deflateStream = new DeflateStream(compressedStream, CompressionMode.Compress, leaveOpen: true))
		{
			for (int i = 0; i < height; i++)
			{
				imageDataProvider.ReadProcessedImageLine(i, row, 1, row.Length);
				deflateStream.Write(row, 0, row.Length);
				output.Write(compressedBuffer, 0, (int)compressedStream.Position);
				written += compressedStream.Position;
				crc.Update(compressedBuffer, 0, (int)compressedStream.Position);
				compressedStream.Position = 0L;
				for (int j = 0; j < row.Length; j++)
				{
					adlerLow = (adlerLow + row[j]) % 65521u;
					adlerHigh = (adlerHigh + adlerLow) % 65521u;
				}
			}
		}
		return written;
	}

	/// <summary>
	/// Chooses the color type by checking palette, then gray, then the sample length. For 10x10:
	/// 400 bytes gives type 6 with 4 components, 100 bytes gives type 0 with 1, and 300 bytes gives
	/// type 2 with 3. The last three header bytes set compression, filter and interlace to zero.
	/// </summary>
	private byte[] CreateHeader(ref int components)
	{
		components = 1;
		byte colorType = 0;
		if (palette != null)
		{
			colorType = 3;
			components = 1;
		}
		else if (colorSpaceType == PdfColorSpaceType.Gray || inputLength == width * height || bitsPerComponent == 1)
		{
			colorType = 0;
			components = 1;
		}
		else if (inputLength == (long)width * height * 4)
		{
			colorType = 6;
			components = 4;
		}
		else
		{
			colorType = 2;
			components = 3;
		}
		return new byte[13]
		{
			(byte)(width >> 24),
			(byte)(width >> 16),
			(byte)(width >> 8),
			(byte)width,
			(byte)(height >> 24),
			(byte)(height >> 16),
			(byte)(height >> 8),
			(byte)height,
			(byte)bitsPerComponent,
			colorType,
			0,
			0,
			0
		};
	}
}
