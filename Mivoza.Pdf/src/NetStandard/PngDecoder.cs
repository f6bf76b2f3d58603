using System;
using System.IO;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Core.Filters;
using Mivoza.Pdf.Imaging.Png;

namespace Mivoza.Pdf.NetStandard;

/// <summary>
/// Decode must run before CreateImageStream; it sets the fields and leaves the unfiltered samples
/// in imageData.
/// </summary>
internal class PngDecoder
{
	private int width;

	private int height;

	private int bitDepth;

	private int colorType;

	private PdfBlockStream palette;

	private PdfBlockStream transparency;

	private PdfBlockStream imageData;

	internal PngDecoder()
	{
		imageData = new PdfBlockStream();
	}

	internal void Decode(Stream input)
	{
		byte[] buffer = new byte[1024];
		if (!HasPngSignature(input))
		{
			throw new PngDecodeException("Invalid PNG image, unknown PNG signature.");
		}
		PdfCosDictionary decodeParms = new PdfCosDictionary();
		// Predictor 15 selects the PNG row predictors. colors is stored now, and IHDR changes only
		// its Value later.
		decodeParms[PdfNames.Predictor] = new PdfCosNumber(15.0);
		PdfCosNumber colors = new PdfCosNumber(3.0);
		decodeParms[PdfNames.Colors] = colors;
		BigEndianReader reader = new BigEndianReader(input);
		int count = buffer.Length;
		int bytesRead = 0;
		int interlaceMethod = 0;
		bool readChunks = true;
		while (readChunks)
		{
			int chunkLength = reader.ReadInt32();
			int chunkType = reader.ReadInt32();
			if (chunkType == 0)
			{
				throw new PngDecodeException("Invalid PNG image, missing IEND chunk.");
			}
			if (chunkLength < 0)
			{
				throw new PngDecodeException("Invalid PNG image, invalid chunk length.");
			}
			// IEND ends the loop; its CRC is left unread.
			if (chunkType == 1229278788)
			{
				readChunks = false;
				continue;
			}
			switch (chunkType)
			{
			case 1229472850:
			case 1347179589:
			case 1951551059:
			case 1229209940:
				switch (chunkType)
				{
				case 1229472850:
				{
					// Only the 13 IHDR bytes are read, so the 4-byte CRC skip below lands right
					// only for that length.
					width = reader.ReadInt32();
					decodeParms[PdfNames.Columns] = new PdfCosNumber(width);
					height = reader.ReadInt32();
					bitDepth = reader.ReadByte();
					decodeParms[PdfNames.BitsPerComponent] = new PdfCosNumber(bitDepth);
					colorType = reader.ReadByte();
					// Samples per pixel, with a palette index as one sample; other colour types
					// keep 3.
					switch (colorType)
					{
					case 0:
					case 3:
						colors.Value = 1.0;
						break;
					case 2:
						colors.Value = 3.0;
						break;
					case 4:
						colors.Value = 2.0;
						break;
					case 6:
						colors.Value = 4.0;
						break;
					}
					int compressionMethod = reader.ReadByte();
					reader.ReadByte();
					interlaceMethod = reader.ReadByte();
					break;
				}
				case 1347179589:
					palette = new PdfBlockStream();
					bytesRead = ReadChunkData(input, buffer, chunkLength, palette);
					break;
				case 1229209940:
				{
					PdfBlockStream chunkData = new PdfBlockStream();
					// Every IDAT byte must be present; the data of several IDAT chunks is appended
					// in order.
					while (chunkLength > 0)
					{
						count = Math.Min(chunkLength, buffer.Length);
						bytesRead = input.Read(buffer, 0, count);
						if (bytesRead != count)
						{
							throw new PngDecodeException("Invalid PNG image, missing chunk data.");
						}
						chunkData.Write(buffer, 0, count);
						chunkLength -= count;
					}
					chunkData.WriteTo(imageData);
					break;
				}
				case 1951551059:
					transparency = new PdfBlockStream();
					bytesRead = ReadChunkData(input, buffer, chunkLength, transparency);
					break;
				}
				// Skips the CRC without checking it; the input must support Seek.
				input.Seek(4L, SeekOrigin.Current);
				break;
			default:
				// Unknown chunk: its data plus four CRC bytes.
				input.Seek(chunkLength + 4, SeekOrigin.Current);
				break;
			}
		}
		imageData.Position = 0L;
		PdfBlockStream decodedData = Filter.SplitControl(imageData);
		// imageData is emptied so it can receive the output of the next step.
		imageData.SetLength(0L, false);
		if (interlaceMethod == 0)
		{
			Filter.SplitQueue(decodedData, decodeParms, imageData);
		}
		else
		{
			// Whole bytes per pixel, rounded up: 8-bit RGB gives 3, 1-bit gray 1, 16-bit RGBA 8.
			int bytesPerPixel = (bitDepth * (int)colors.Value + 7) / 8;
			Filter.JoinSymbol(decodedData, width, height, bytesPerPixel, imageData);
		}
	}

	internal PdfCosStream CreateImageStream()
	{
		PdfCosStream pdfCosStream = new PdfCosStream();
		pdfCosStream[PdfNames.Subtype] = PdfNames.Image;
		pdfCosStream[PdfNames.Width] = new PdfCosNumber(width);
		pdfCosStream[PdfNames.Height] = new PdfCosNumber(height);
		pdfCosStream[PdfNames.BitsPerComponent] = new PdfCosNumber(bitDepth);
		imageData.Position = 0L;
		PdfBlockStream alphaStream = null;
		switch (colorType)
		{
		case 0:
			pdfCosStream[PdfNames.ColorSpace] = PdfNames.DeviceGray;
			break;
		case 2:
			pdfCosStream[PdfNames.ColorSpace] = PdfNames.DeviceRGB;
			break;
		case 3:
		{
			PdfCosStream paletteStream = new PdfCosStream();
			paletteStream.InternalStream = Filter.QuoteResource(palette);
			paletteStream[PdfNames.Filter] = PdfNames.FlateDecode;
			PdfCosArray pdfCosArray = new PdfCosArray();
			pdfCosArray.Add(PdfNames.Indexed);
			pdfCosArray.Add(PdfNames.DeviceRGB);
			// Highest palette index: a 48-byte palette holds 16 entries, so this is 15.
			pdfCosArray.Add(new PdfCosNumber(palette.Length / 3 - 1));
			pdfCosArray.Add(paletteStream);
			pdfCosStream[PdfNames.ColorSpace] = pdfCosArray;
			if (transparency != null)
			{
				alphaStream = new PdfBlockStream();
				byte[] alphaValues = transparency.ToArray();
				// Only bit depths 4 and 8 produce alpha. For other depths alphaStream stays empty
				// and no SMask is written.
				switch (bitDepth)
				{
				case 4:
				{
					// Two indices per byte, high nibble first. A row spans width/2 bytes rounded
					// up, so width 5 reads 3 bytes and writes 5 alpha values.
					for (int row = 0; row < height; row++)
					for (int j = 0; j < width; j += 2)
					{
						int value = imageData.ReadByte();
						int index = (value >> 4) & 0xF;
						// Indices past the tRNS entries are opaque; a -1 from ReadByte fails this
						// check too.
						if (index >= 0 && index < alphaValues.Length)
						{
							alphaStream.WriteByte(alphaValues[index]);
						}
						else
						{
							alphaStream.WriteByte(byte.MaxValue);
						}
						index = value & 0xF;
						if (j + 1 < width)
						{
							if (index >= 0 && index < alphaValues.Length)
							{
								alphaStream.WriteByte(alphaValues[index]);
							}
							else
							{
								alphaStream.WriteByte(byte.MaxValue);
							}
						}
					}
					break;
				}
				case 8:
				{
					for (int i = 0; i < width * height; i++)
					{
						int index = imageData.ReadByte();
						if (index >= 0 && index < alphaValues.Length)
						{
							alphaStream.WriteByte(alphaValues[index]);
						}
						else
						{
							alphaStream.WriteByte(byte.MaxValue);
						}
					}
					break;
				}
				}
				// imageData was read to build the alpha and must be rewound before it is stored.
				alphaStream.Position = 0L;
				imageData.Position = 0L;
			}
			break;
		}
		case 4:
			alphaStream = new PdfBlockStream();
			// imageData is replaced by the colour samples without alpha.
			imageData = SplitAlpha(imageData, alphaStream);
			pdfCosStream[PdfNames.ColorSpace] = PdfNames.DeviceGray;
			break;
		case 6:
			alphaStream = new PdfBlockStream();
			imageData = SplitAlpha(imageData, alphaStream);
			pdfCosStream[PdfNames.ColorSpace] = PdfNames.DeviceRGB;
			break;
		}
		pdfCosStream[PdfNames.Filter] = PdfNames.FlateDecode;
		pdfCosStream.InternalStream = Filter.QuoteResource(imageData);
		// Empty when SplitAlpha found every pixel opaque, so such images get no SMask.
		if (alphaStream != null && alphaStream.Length > 0)
		{
			PdfCosStream maskStream = new PdfCosStream();
			maskStream[PdfNames.Width] = new PdfCosNumber(width);
			maskStream[PdfNames.Height] = new PdfCosNumber(height);
			maskStream[PdfNames.BitsPerComponent] = new PdfCosNumber(8.0);
			maskStream[PdfNames.Filter] = PdfNames.FlateDecode;
			maskStream[PdfNames.Subtype] = PdfNames.Image;
			maskStream[PdfNames.ColorSpace] = PdfNames.DeviceGray;
			maskStream.InternalStream = Filter.QuoteResource(alphaStream);
			pdfCosStream[PdfNames.SMask] = maskStream;
		}
		return pdfCosStream;
	}

	/// <summary>
	/// Row example: 8-bit RGBA at width 10 reads 40 bytes and keeps 30 colour bytes; 16-bit gray
	/// with alpha keeps 20 of 40.
	/// </summary>
	private PdfBlockStream SplitAlpha(Stream source, Stream alphaOutput)
	{
		PdfBlockStream colorStream = new PdfBlockStream();
		bool hasTransparency = false;
		int components = ((colorType == 4) ? 1 : 3);
		int sourceRowLength = (components + 1) * width * bitDepth / 8;
		int colorRowLength = components * width * bitDepth / 8;
		byte[] sourceRow = new byte[sourceRowLength];
		byte[] colorRow = new byte[colorRowLength];
		byte alpha = byte.MaxValue;
		// Each Read is taken as one whole row.
		while (source.Read(sourceRow, 0, sourceRow.Length) > 0)
		{
			for (int i = 0; i < width; i++)
			{
				Array.Copy(sourceRow, i * (components + 1) * bitDepth / 8, colorRow, i * components * bitDepth / 8, components * bitDepth / 8);
			}
			if (alphaOutput != null)
			{
				for (int j = 0; j < width; j++)
				{
					if (bitDepth == 8)
					{
						alpha = sourceRow[j * (components + 1) + components];
					}
					if (bitDepth == 16)
					{
						// For 16-bit samples only the high alpha byte is kept, matching the 8-bit
						// SMask.
						byte firstByte = sourceRow[j * (components + 1) * 16 / 8 + components * 16 / 8];
						byte secondByte = sourceRow[j * (components + 1) * 16 / 8 + components * 16 / 8 + 1];
						alpha = firstByte;
					}
					alphaOutput.WriteByte(alpha);
					if (alpha != byte.MaxValue)
					{
						hasTransparency = true;
					}
				}
			}
			colorStream.Write(colorRow, 0, colorRow.Length);
		}
		// Fully opaque: the alpha is dropped.
		if (!hasTransparency)
		{
			alphaOutput.SetLength(0L);
		}
		colorStream.Position = 0L;
		return colorStream;
	}

	/// <summary>
	/// Stops early at end of stream without error and returns the number of bytes copied.
	/// </summary>
	private static int ReadChunkData(Stream input, byte[] buffer, int chunkLength, PdfBlockStream target)
	{
		int total = 0;
		while (chunkLength > 0)
		{
			int bytesRead = input.Read(buffer, 0, Math.Min(chunkLength, buffer.Length));
			if (bytesRead <= 0)
			{
				break;
			}
			target.Write(buffer, 0, bytesRead);
			chunkLength -= bytesRead;
			total += bytesRead;
		}
		return total;
	}

	internal static bool HasPngSignature(Stream input)
	{
		byte[] signature = new byte[8];
		// Always consumes up to eight bytes; on a short stream the unread bytes stay zero and fail
		// the comparison.
		int bytesRead = input.Read(signature, 0, 8);
		if (signature[0] == 137 && signature[1] == 80 && signature[2] == 78 && signature[3] == 71 && signature[4] == 13 && signature[5] == 10 && signature[6] == 26 && signature[7] == 10)
		{
			return true;
		}
		return false;
	}
}
