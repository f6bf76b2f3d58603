/*
 * Decodes PDF stream data through a chain of named filters and holds the row-level helpers those
 * filters need. PdfStreamFilters.Decode walks the filter array in order. Each stage reads one
 * PdfBlockStream and writes another, and the two are swapped so each filter's output becomes the
 * next one's input. Run length, hex, ASCII85, Flate with optional TIFF or PNG row predictors,
 * CCITT, JBIG2, LZW, JPEG (through DctDecoder) and JPX are chosen by full name or abbreviation.
 * Most decoders here rewind their output to position 0 so the next stage can read from the start.
 * DeflateWriter and the compress overloads deflate data, and DeinterlaceAdam7 rebuilds an image
 * from seven interlaced passes.
 */
using System;
using System.IO;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.NetStandard
{
	internal class DctDecoder
	{
		private PdfCosDictionary imageDictionary;

		private bool isCmyk;

		private int height;

		private bool partialDecode;

		internal bool PartialDecode
		{
			get
			{
				return partialDecode;
			}

			set
			{
				partialDecode = value;
			}
		}

		/// <summary>
		/// The CMYK flag and the Height entry are worked out once here from the dictionary passed
		/// in, and are handed to JpegDecoder.ReadHeaders on every Decode. A null dictionary leaves
		/// isCmyk false and height at 0.
		/// </summary>
		internal DctDecoder(PdfCosDictionary imageDictionary)
		{
			this.imageDictionary = imageDictionary;
			if (this.imageDictionary != null)
			{
				isCmyk = IsCmykColorSpace(this.imageDictionary);
				height = this.imageDictionary.InsertDrive(PdfNames.Height, -1);
			}
		}

		/// <summary>
		/// True for a plain /DeviceCMYK or /CMYK name, or for an [/ICCBased stream] array whose
		/// stream has N equal to 4. Any other color space form gives false.
		/// </summary>
		private bool IsCmykColorSpace(PdfCosDictionary dictionary)
		{
			bool result = false;
			PdfCosName colorSpaceName = dictionary[PdfNames.ColorSpace] as PdfCosName;
			if (colorSpaceName != null)
			{
				result = (colorSpaceName.Value == "/DeviceCMYK" || colorSpaceName.Value == "/CMYK");
			}
			else
			{
				PdfCosArray colorSpaceArray = dictionary[PdfNames.ColorSpace] as PdfCosArray;
				if (colorSpaceArray != null && colorSpaceArray.Length > 0)
				{
					colorSpaceName = (colorSpaceArray[0] as PdfCosName);
					if (colorSpaceName != null && colorSpaceName.Value == "/ICCBased")
					{
						PdfCosStream profileStream = colorSpaceArray[1] as PdfCosStream;
						if (profileStream != null)
						{
							result = (profileStream.InsertDrive(PdfNames.N, 0) == 4);
						}
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Parses the JPEG headers first, with the CMYK flag and height found in the constructor,
		/// and then writes the decoded samples to output. The order matters: DecodeTo needs the
		/// header state that ReadHeaders sets up.
		/// </summary>
		internal void Decode(Stream input, PdfStream output, bool decodeOption, bool reserved)
		{
			JpegDecoder partitionSite = new JpegDecoder(input);
			partitionSite.ReadHeaders(isCmyk, height);
			partitionSite.DecodeTo(output, decodeOption);
		}
	}

	internal class JpegFrameComponent
	{
		internal int id;

		internal int horizontalSampling;

		internal int verticalSampling;

		internal int quantTableIndex;

		internal int dcPrediction;
	}

	internal class JpegDecoderHuffmanTable
	{
		internal int[] valueOffset = new int[17];

		internal short[] minCode = new short[17];

		internal short[] codeCount = new short[17];

		internal int[] values = new int[256];
	}

	/// <summary>
	/// Deflates everything passed to Write into outputStream. Call Write as many times as needed,
	/// then Finish exactly once: Finish flushes and ends the compressor and rewinds outputStream to
	/// 0 for reading.
	/// </summary>
	internal class DeflateWriter
	{
		private Stream outputStream;

		private FlateWriter compressor;

		/// <summary>
		/// A 16 KB chunk buffer, reused by every Write call.
		/// </summary>
		private byte[] buffer = new byte[16384];

		internal DeflateWriter(Stream outputStream)
		{
			this.outputStream = outputStream;
			compressor = new FlateWriter(outputStream, FlateMode.Compress, FlateCompressionLevel.Default);
		}

		internal void Write(Stream input)
		{
			for (int count = input.Read(buffer, 0, buffer.Length); count > 0; count = input.Read(buffer, 0, buffer.Length))
			{
				compressor.Write(buffer, 0, count);
			}
		}

		internal void Finish()
		{
			compressor.Flush();
			compressor.End();
			outputStream.Position = 0L;
		}
	}

	internal class PdfStreamFilters
	{
		/// <summary>
		/// Convenience form that decodes images fully and discards the two JPX values.
		/// </summary>
		internal static PdfBlockStream Decode(Stream input, PdfCosArray filters, PdfCosArray decodeParms)
		{
			PdfBlockStream result = new PdfBlockStream();
			int jpxFirstValue = 0;
			int jpxSecondValue = 0;
			Decode(input, filters, decodeParms, true, false, ref result, ref jpxFirstValue, ref jpxSecondValue);
			return result;
		}

		/// <summary>
		/// Returns the decoded data in result. When no filter applies, result is the input itself,
		/// or null when input is not a PdfBlockStream. jpxFirstValue and jpxSecondValue are passed
		/// by reference straight into the JPX decoder and come back from it.
		/// </summary>
		internal static void Decode(Stream input, PdfCosArray filters, PdfCosArray decodeParms, bool decodeImages, bool partialDecode, ref PdfBlockStream result, ref int jpxFirstValue, ref int jpxSecondValue)
		{
			Stream stream = input;
			if (filters != null && filters.Length > 0)
			{
				PdfBlockStream source = input as PdfBlockStream;
				PdfBlockStream target = new PdfBlockStream();
				// swapBuffers records whether the previous filter was recognised. After an
				// unrecognised name, the next filter reads the same source and writes the same,
				// already emptied, target.
				bool swapBuffers = true;
				bool decoded = false;
				for (int i = 0; i < filters.Length; i++)
				{
					if (i > 0 && swapBuffers)
					{
						// Before the caller's stream could be swapped into the target slot, a
						// fresh buffer takes its place, so input is only read and never
						// overwritten.
						if (source == input)
						{
							source = new PdfBlockStream();
						}
						PdfBlockStream temp = source;
						source = target;
						target = temp;
						target.SetLength(0L, false);
					}
					swapBuffers = true;
					string filterName = filters[i].ToString();
					switch (filterName)
					{
					case "/ASCIIHexDecode":
					case "/AHx":
						DecodeAsciiHex(source, target);
						decoded = true;
						break;
					case "/ASCII85Decode":
					case "/A85":
						DecodeAscii85(source, target);
						decoded = true;
						break;
					case "/RunLengthDecode":
					case "/RL":
						DecodeRunLength(source, target);
						decoded = true;
						break;
					case "/FlateDecode":
					case "/Fl":
					{
						if (partialDecode)
						{
							InflateAndRewind(source, target);
						}
						else
						{
							Inflate(source, target);
						}
						// With a parameter dictionary, the inflated data is swapped into source
						// and run through the predictor into a cleared target. For example, a PNG
						// Up predictor turns the inflated filtered rows into raw rows.
						PdfCosDictionary parameters = decodeParms[i] as PdfCosDictionary;
						if (parameters != null)
						{
							if (source == input)
							{
								source = new PdfBlockStream();
							}
							PdfBlockStream temp = source;
							source = target;
							target = temp;
							target.SetLength(0L, false);
							ApplyPredictor(source, parameters, target);
						}
						decoded = true;
						break;
					}
					case "/CCITTFaxDecode":
					case "/CCF":
					{
						CcittFaxFilter vectorAttribute = new CcittFaxFilter(decodeParms[i] as PdfCosDictionary);
						vectorAttribute.Decode(source, target);
						decoded = true;
						break;
					}
					case "/JBIG2Decode":
					case "/JBIG2":
						try
						{
							Jbig2DecodeFilter builderAttribute = new Jbig2DecodeFilter(decodeParms[i] as PdfCosDictionary);
							builderAttribute.Decode(source, target);
						}
						catch
						{
							target.SetLength(0L, false);
						}
						decoded = true;
						break;
					case "/DCTDecode":
					case "/DCT":
						if (decodeImages)
						{
							DctDecoder dockingPaneManager = new DctDecoder(decodeParms[i] as PdfCosDictionary);
							dockingPaneManager.PartialDecode = partialDecode;
							dockingPaneManager.Decode(source, target, false, true);
						}
						else
						{
							// When images are not decoded, the encoded JPEG bytes pass through
							// unchanged as this stage's output.
							target = source;
						}
						decoded = true;
						break;
					case "/JPXDecode":
					case "/JPX":
						if (decodeImages)
						{
							try
							{
								SelectionSettings jpxFilter = new SelectionSettings();
								jpxFilter.UpdateRegistry(source, false, ref jpxFirstValue, ref jpxSecondValue).WriteTo(target);
							}
							catch (Exception)
							{
								target.SetLength(0L, false);
							}
						}
						else
						{
							target = source;
						}
						decoded = true;
						break;
					case "/LZWDecode":
					case "/LZW":
					{
						Mivoza.Pdf.Core.Filters.LzwFilter emulatorDictionary = new Mivoza.Pdf.Core.Filters.LzwFilter(decodeParms[i] as PdfCosDictionary);
						emulatorDictionary.BeginDecode();
						try
						{
							emulatorDictionary.Decode(source, target);
						}
						catch
						{
						}
						decoded = true;
						break;
					}
					default:
						swapBuffers = false;
						break;
					}
				}
				// The input is returned as-is only when no filter in the array was recognised.
				// Otherwise the last target holds the result and is rewound to 0.
				if (source == input && !decoded)
				{
					stream = source;
				}
				else
				{
					stream = target;
				}
				if (stream != null && filters != null && filters.Length > 0)
				{
					stream.Position = 0L;
				}
			}
			else
			{
				stream = (input as PdfBlockStream);
			}
			result = (stream as PdfBlockStream);
		}

		/// <summary>
		/// Each length byte below 128 copies the next length+1 bytes. 128 or end of input stops.
		/// Above 128, the next byte is repeated 257-length times, so 255 gives 2 copies and 129
		/// gives 128. A literal run cut short by end of input writes what was read and stops.
		/// </summary>
		internal static void DecodeRunLength(Stream input, PdfBlockStream output)
		{
			byte[] buffer = new byte[128];
			while (true)
			{
				int length = input.ReadByte();
				if (length == 128 || length == -1)
				{
					break;
				}
				if (length < 128)
				{
					int count = length + 1;
					int read = input.Read(buffer, 0, count);
					output.Write(buffer, 0, read);
					if (read == length + 1)
					{
						continue;
					}
					break;
				}
				int value = input.ReadByte();
				if (value == -1)
				{
					break;
				}
				for (int i = 0; i < 257 - length; i++)
				{
					output.WriteByte((byte)value);
				}
			}
			output.Position = 0L;
		}

		/// <summary>
		/// Hex digits are paired high nibble first, and whitespace between them is skipped. The
		/// closing '&gt;' ends decoding, and an unpaired final digit is written as if followed by
		/// 0, so "7&gt;" gives 0x70. Any other character also ends decoding.
		/// </summary>
		internal static void DecodeAsciiHex(Stream input, PdfBlockStream output)
		{
			int highNibble = 0;
			int value = 0;
			bool hasHighNibble = false;
			for (;;)
			{
				int current = input.ReadByte();
				if (current < 0)
				{
					break;
				}
				if (PdfStreamLexer.IsHexDigit(current))
				{
					if (!hasHighNibble)
					{
						highNibble = PdfStreamLexer.HexDigitValue(current);
						hasHighNibble = true;
						continue;
					}
					value = PdfStreamLexer.HexDigitValue(current);
					value = (highNibble << 4 | value);
					output.WriteByte((byte)value);
					hasHighNibble = false;
				}
				else
				{
					if (current == 62)
					{
						if (hasHighNibble)
						{
							value = highNibble << 4;
							output.WriteByte((byte)value);
						}
						break;
					}
					if (!PdfSyntax.IsWhitespace(current))
					{
						break;
					}
				}
			}
			output.Position = 0L;
		}

		/// <summary>
		/// Characters from '!' to 'u' are base-85 digits. Five digits form four bytes, most
		/// significant first. A 'z' at a group boundary stands for four zero bytes, and whitespace
		/// is skipped. Any other character ends decoding.
		/// </summary>
		internal static void DecodeAscii85(Stream input, PdfBlockStream output)
		{
			int count = 0;
			int value = 0;
			for (;;)
			{
				int current = input.ReadByte();
				if (current < 0)
				{
					break;
				}
				if (current >= 33 && current <= 117)
				{
					if (count == 4)
					{
						value = value * 85 + (current - 33);
						output.WriteByte((byte)(value >> 24 & 255));
						output.WriteByte((byte)(value >> 16 & 255));
						output.WriteByte((byte)(value >> 8 & 255));
						output.WriteByte((byte)(value & 255));
						value = 0;
						count = 0;
					}
					else
					{
						value = value * 85 + (current - 33);
						count++;
					}
				}
				else
				{
					if (current == 122 && count == 0)
					{
						output.WriteByte(0);
						output.WriteByte(0);
						output.WriteByte(0);
						output.WriteByte(0);
						continue;
					}
					if (current == 126)
					{
						input.ReadByte();
						switch (count)
						{
						case 2:
							value = value * 614125 + 16777215;
							output.WriteByte((byte)(value >> 24 & 255));
							break;
						case 3:
							value = value * 7225 + 65535;
							output.WriteByte((byte)(value >> 24 & 255));
							output.WriteByte((byte)(value >> 16 & 255));
							break;
						case 4:
							value = value * 85 + 255;
							output.WriteByte((byte)(value >> 24 & 255));
							output.WriteByte((byte)(value >> 16 & 255));
							output.WriteByte((byte)(value >> 8 & 255));
							break;
						}
						break;
					}
					if (!PdfSyntax.IsWhitespace(current))
					{
						break;
					}
				}
			}
			output.Position = 0L;
		}

		/// <summary>
		/// Streams all of input through a FlateWriter in the given mode and returns how many bytes
		/// it added to output. Output is then rewound to 0, not to where it started. Any exception
		/// from the loop is caught, so the bytes already written stay and are counted.
		/// </summary>
		private static long RunDeflate(Stream input, Stream output, FlateMode mode)
		{
			long startPosition = output.Position;
			int bufferSize = 4096;
			byte[] buffer = new byte[bufferSize];
			FlateWriter databaseHelper = new FlateWriter(output, mode, FlateCompressionLevel.Default);
			try
			{
				for (int count = input.Read(buffer, 0, bufferSize); count > 0; count = input.Read(buffer, 0, bufferSize))
				{
					databaseHelper.Write(buffer, 0, count);
				}
				databaseHelper.Flush();
				databaseHelper.End();
			}
			catch
			{
			}
			long endPosition = output.Position;
			output.Position = 0L;
			return endPosition - startPosition;
		}

		/// <summary>
		/// Used for partial decoding. A positive return from Write is treated as a count of input
		/// bytes not consumed. The input position is stepped back by that count and reading stops,
		/// which leaves input just past the compressed data.
		/// </summary>
		private static void InflateAndRewind(Stream input, PdfBlockStream output)
		{
			int bufferSize = 4096;
			byte[] buffer = new byte[bufferSize];
			FlateWriter databaseHelper = new FlateWriter(output, FlateMode.Decompress, FlateCompressionLevel.Default);
			for (int count = input.Read(buffer, 0, bufferSize); count > 0; count = input.Read(buffer, 0, bufferSize))
			{
				int remaining = databaseHelper.Write(buffer, 0, count);
				if (remaining > 0)
				{
					input.Position -= remaining;
					break;
				}
			}
			databaseHelper.Flush();
			databaseHelper.End();
			output.Position = 0L;
		}

		internal static PdfBlockStream Inflate(Stream input)
		{
			PdfBlockStream pdfBlockStream = new PdfBlockStream();
			RunDeflate(input, pdfBlockStream, FlateMode.Decompress);
			return pdfBlockStream;
		}

		internal static void Inflate(Stream input, PdfBlockStream output)
		{
			RunDeflate(input, output, FlateMode.Decompress);
		}

		/// <summary>
		/// Compresses input from position 0 into a new stream, which is returned rewound.
		/// </summary>
		internal static PdfBlockStream CloneServer(Stream input)
		{
			input.Position = 0L;
			PdfBlockStream pdfBlockStream = new PdfBlockStream();
			RunDeflate(input, pdfBlockStream, FlateMode.Compress);
			return pdfBlockStream;
		}

		/// <summary>
		/// Compresses input from position 0 into output and returns the number of bytes written.
		/// </summary>
		internal static long CloneServer(Stream input, Stream output)
		{
			input.Position = 0L;
			return RunDeflate(input, output, FlateMode.Compress);
		}

		/// <summary>
		/// Missing entries fall back to Predictor 0, BitsPerComponent 8, Colors 1 and Columns 1.
		/// Predictor values outside 0, 1, 2 and 10 to 15 write nothing.
		/// </summary>
		internal static void ApplyPredictor(Stream input, PdfCosDictionary decodeParms, PdfBlockStream output)
		{
			int predictor = decodeParms.InsertDrive("/Predictor", 0);
			int bitsPerComponent = decodeParms.InsertDrive("/BitsPerComponent", 8);
			int colors = decodeParms.InsertDrive("/Colors", 1);
			int columns = decodeParms.InsertDrive("/Columns", 1);
			if (bitsPerComponent < 1 || colors < 1 || columns < 1)
			{
				throw new InvalidDataException("Invalid predictor parameters.");
			}
			long rowBits = (long)bitsPerComponent * colors * columns;
			// Caps rowBits so the rounded-up byte count still fits an int.
			if (rowBits > (long)int.MaxValue * 8L - 7L)
			{
				throw new InvalidDataException("Invalid predictor parameters.");
			}
			// For example, 8 bits, 3 colors and 100 columns give 2400 bits per row, so rowLength
			// is 300 and bytesPerPixel is 3. One bit, one color and 10 columns give rowLength 2
			// and bytesPerPixel 1.
			int rowLength = (int)((rowBits + 7L) / 8L);
			int bytesPerPixel = (int)(((long)bitsPerComponent * colors + 7L) / 8L);
			switch (predictor)
			{
			case 0:
				((PdfBlockStream)input).WriteTo(output);
				break;
			case 1:
			{
				byte[] buffer = new byte[65536];
				int count;
				while ((count = input.Read(buffer, 0, buffer.Length)) > 0)
				{
					output.Write(buffer, 0, count);
				}
				break;
			}
			case 2:
				ApplyTiffPredictor(input, rowLength, columns, colors, bitsPerComponent, output);
				break;
			// Any PNG predictor value goes to the same routine, because the type byte in front of
			// each row picks the actual filter.
			case 10:
			case 11:
			case 12:
			case 13:
			case 14:
			case 15:
				ApplyPngPredictor(input, rowLength, bytesPerPixel, output);
				break;
			}
			output.Position = 0L;
		}

		/// <summary>
		/// Each component sample is added to the previous decoded sample of the same component,
		/// modulo 2 to the power bitsPerComponent, and the running values reset at every row. For
		/// example, 8-bit gray samples 10, 5 and 250 decode to 10, 15 and 9. A trailing partial row
		/// is not written.
		/// </summary>
		private static void ApplyTiffPredictor(Stream input, int rowLength, int columns, int colors, int bitsPerComponent, PdfBlockStream output)
		{
			byte[] row = new byte[rowLength];
			byte[] decodedRow = new byte[rowLength];
			int[] previous = new int[Math.Max(colors, 16)];
			for (int component = 0; component < colors; component++)
			{
				previous[component] = 0;
			}
			while (input.Read(row, 0, row.Length) >= row.Length)
			{
				Array.Clear(decodedRow, 0, decodedRow.Length);
				for (int column = 0; column < columns; column++)
				{
					for (int component = 0; component < colors; component++)
					{
						int value = 0;
						// Samples are packed most significant bit first. At 2 bits, index 5 lies
						// in byte 1 at shift (3-1)<<1 = 4.
						int index = column * colors + component;
						switch (bitsPerComponent)
						{
						case 1:
							value = (int)((row[index >> 3] >> 7 - (index & 7) & 1) & 255);
							break;
						case 2:
							value = (int)((row[index >> 2] >> (3 - (index & 3) << 1) & 3) & 255);
							break;
						case 4:
							value = (int)((row[index >> 1] >> (1 - (index & 1) << 2) & 15) & 255);
							break;
						case 8:
							value = (int)(row[index] & 255);
							break;
						}
						int decoded = (value + previous[component]) % (1 << bitsPerComponent);
						switch (bitsPerComponent)
						{
						case 1:
							decodedRow[index >> 3] = (byte)(decodedRow[index >> 3] | decoded << 7 - (index & 7));
							break;
						case 2:
							decodedRow[index >> 2] = (byte)(decodedRow[index >> 2] | decoded << (3 - (index & 3) << 1));
							break;
						case 4:
							decodedRow[index >> 1] = (byte)(decodedRow[index >> 1] | decoded << (1 - (index & 1) << 2));
							break;
						case 8:
							decodedRow[index] = (byte)decoded;
							break;
						}
						previous[component] = decoded;
					}
				}
				output.Write(decodedRow, 0, decodedRow.Length);
				Array.Clear(previous, 0, previous.Length);
			}
		}

		/// <summary>
		/// Each row is one filter type byte followed by rowLength bytes, and input is read from
		/// position 0. Types 0 to 4 are None, Sub, Up, Average and Paeth. Any other type byte,
		/// including end of input, stops without writing. A short read stops after that row is
		/// written.
		/// </summary>
		private static void ApplyPngPredictor(Stream input, int rowLength, int bytesPerPixel, PdfBlockStream output)
		{
			byte[] row = new byte[rowLength];
			byte[] current = new byte[rowLength];
			byte[] previous = new byte[rowLength];
			input.Position = 0L;
			bool more = true;
			while (more)
			{
				int filterType = input.ReadByte();
				int read = input.Read(row, 0, rowLength);
				switch (filterType)
				{
				case 0:
					Buffer.BlockCopy(row, 0, current, 0, rowLength);
					Buffer.BlockCopy(current, 0, previous, 0, rowLength);
					break;
				case 1:
				{
					for (int i = 0; i < bytesPerPixel; i++)
					{
						current[i] = row[i];
					}
					for (int i = bytesPerPixel; i < rowLength; i++)
					{
						// Sub adds the byte one pixel to the left, wrapping at 256. With
						// bytesPerPixel 3, current[3] = row[3] + current[0].
						current[i] = (byte)((int)row[i] + (int)current[i - bytesPerPixel]);
					}
					Array.Copy(current, previous, rowLength);
					break;
				}
				case 2:
				{
					for (int i = 0; i < rowLength; i++)
					{
						current[i] = (byte)((int)row[i] + (int)previous[i]);
					}
					Array.Copy(current, previous, rowLength);
					break;
				}
				case 3:
				{
					// In the first pixel there is no left neighbour, so Average uses only half the
					// byte above.
					for (int i = 0; i < bytesPerPixel; i++)
					{
						current[i] = (byte)((int)row[i] + (int)previous[i] / 2);
					}
					for (int i = bytesPerPixel; i < rowLength; i++)
					{
						current[i] = (byte)((int)row[i] + (((int)current[i - bytesPerPixel] + (int)previous[i]) / 2 & 255));
					}
					Array.Copy(current, previous, rowLength);
					break;
				}
				case 4:
				{
					for (int i = 0; i < bytesPerPixel; i++)
					{
						current[i] = (byte)((int)row[i] + PaethPredictor(0, (int)previous[i], 0));
					}
					for (int i = bytesPerPixel; i < rowLength; i++)
					{
						current[i] = (byte)((int)row[i] + PaethPredictor((int)current[i - bytesPerPixel], (int)previous[i], (int)previous[i - bytesPerPixel]));
					}
					Array.Copy(current, previous, rowLength);
					break;
				}
				default:
					more = false;
					continue;
				}
				output.Write(current, 0, rowLength);
				if (read < rowLength)
				{
					more = false;
				}
			}
		}

		/// <summary>
		/// Rebuilds a width by height image from seven passes, each filtered like PNG rows. Every
		/// pass starts with zeroed previous-row buffers, and the pass data is collected in a
		/// separate buffer before any pixel is placed. Returns the same output object, sized
		/// width*height*bytesPerPixel.
		/// </summary>
		internal static PdfBlockStream DeinterlaceAdam7(Stream input, int width, int height, int bytesPerPixel, PdfBlockStream output)
		{
			int[] passWidths = new int[7];
			int[] passHeights = new int[7];
			// Pass sizes count the pixels each pass covers. For a 10 by 10 image the widths are 2,
			// 1, 3, 2, 5, 5 and 10, and the heights are 2, 2, 1, 3, 2, 5 and 5.
			passWidths[0] = (width - 1) / 8 + 1;
			passHeights[0] = (height - 1) / 8 + 1;
			passWidths[1] = (width - 5) / 8 + 1;
			passHeights[1] = (height - 1) / 8 + 1;
			passWidths[2] = (width - 1) / 4 + 1;
			passHeights[2] = (height - 5) / 8 + 1;
			passWidths[3] = (width - 3) / 4 + 1;
			passHeights[3] = (height - 1) / 4 + 1;
			passWidths[4] = (width - 1) / 2 + 1;
			passHeights[4] = (height - 3) / 4 + 1;
			passWidths[5] = (width - 2) / 2 + 1;
			passHeights[5] = (height - 1) / 2 + 1;
			passWidths[6] = width;
			passHeights[6] = (height - 2) / 2 + 1;
			PdfBlockStream passes = new PdfBlockStream();
			for (int pass = 0; pass < 7; pass++)
			{
				int rowLength = passWidths[pass] * bytesPerPixel;
				byte[] row = new byte[rowLength];
				byte[] current = new byte[rowLength];
				byte[] previous = new byte[rowLength];
				int rowIndex = 0;
				while (rowIndex < passHeights[pass])
				{
					int filterType = input.ReadByte();
					input.Read(row, 0, rowLength);
					rowIndex++;
					switch (filterType)
					{
					case 0:
						Buffer.BlockCopy(row, 0, current, 0, rowLength);
						Buffer.BlockCopy(current, 0, previous, 0, rowLength);
						break;
					case 1:
					{
						for (int j = 0; j < bytesPerPixel; j++)
						{
							current[j] = row[j];
						}
						for (int j = bytesPerPixel; j < rowLength; j++)
						{
							current[j] = (byte)((int)row[j] + (int)current[j - bytesPerPixel]);
						}
						Array.Copy(current, previous, rowLength);
						break;
					}
					case 2:
					{
						for (int j = 0; j < rowLength; j++)
						{
							current[j] = (byte)((int)row[j] + (int)previous[j]);
						}
						Array.Copy(current, previous, rowLength);
						break;
					}
					case 3:
					{
						for (int j = 0; j < bytesPerPixel; j++)
						{
							current[j] = (byte)((int)row[j] + (int)previous[j] / 2);
						}
						for (int j = bytesPerPixel; j < rowLength; j++)
						{
							current[j] = (byte)((int)row[j] + (((int)current[j - bytesPerPixel] + (int)previous[j]) / 2 & 255));
						}
						Array.Copy(current, previous, rowLength);
						break;
					}
					case 4:
					{
						for (int j = 0; j < bytesPerPixel; j++)
						{
							current[j] = (byte)((int)row[j] + PaethPredictor(0, (int)previous[j], 0));
						}
						for (int j = bytesPerPixel; j < rowLength; j++)
						{
							current[j] = (byte)((int)row[j] + PaethPredictor((int)current[j - bytesPerPixel], (int)previous[j], (int)previous[j - bytesPerPixel]));
						}
						Array.Copy(current, previous, rowLength);
						break;
					}
					}
					passes.Write(current, 0, rowLength);
				}
			}
			passes.Position = 0L;
			output.SetLength((long)(width * height * bytesPerPixel));
			byte[] pixel = new byte[bytesPerPixel];
			int x = 0;
			int y = 0;
			for (int pass = 0; pass < 7; pass++)
			{
				for (int j = 0; j < passHeights[pass]; j++)
				{
					for (int k = 0; k < passWidths[pass]; k++)
					{
						passes.Read(pixel, 0, pixel.Length);
						// Each pass has its own start and step, so pass 3 pixel (k, j) lands at x
						// = 4k+2, y = 4j.
						switch (pass)
						{
						case 0:
							x = 8 * k;
							y = 8 * j;
							break;
						case 1:
							x = 8 * k + 4;
							y = 8 * j;
							break;
						case 2:
							x = 4 * k;
							y = 8 * j + 4;
							break;
						case 3:
							x = 4 * k + 2;
							y = 4 * j;
							break;
						case 4:
							x = 2 * k;
							y = 4 * j + 2;
							break;
						case 5:
							x = 2 * k + 1;
							y = 2 * j;
							break;
						case 6:
							x = k;
							y = 2 * j + 1;
							break;
						}
						output.Position = (long)((y * width + x) * bytesPerPixel);
						output.Write(pixel, 0, pixel.Length);
					}
				}
			}
			return output;
		}

		/// <summary>
		/// Picks the neighbour nearest to left + above - upperLeft. Ties go to left first, then to
		/// above. For example, left 10, above 20 and upperLeft 15 give an estimate of 15, and
		/// distances of 5, 5 and 0 select upperLeft.
		/// </summary>
		private static int PaethPredictor(int left, int above, int upperLeft)
		{
			int aboveDelta = above - upperLeft;
			int leftDelta = left - upperLeft;
			int sum = aboveDelta + leftDelta;
			int distanceLeft = (aboveDelta < 0) ? (-aboveDelta) : aboveDelta;
			int distanceAbove = (leftDelta < 0) ? (-leftDelta) : leftDelta;
			int distanceUpperLeft = (sum < 0) ? (-sum) : sum;
			if (distanceLeft > distanceAbove || distanceLeft > distanceUpperLeft)
			{
				if (distanceAbove > distanceUpperLeft)
				{
					return upperLeft;
				}
				return above;
			}
			else
			{
				return left;
			}
		}
	}
}
