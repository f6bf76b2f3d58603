using System.IO;
using BitMiracle.LibTiff.Classic;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.NetStandard
{
	/// <summary>
	/// The CCITTFaxDecode filter: decodes Group 3 (K of 0 or more) and Group 4 (K below 0) fax
	/// data into rows of 1-bit pixels, 0 for black unless BlackIs1. The fax decoding is
	/// LibTiff.Net's: the data is wrapped as the single strip of an in-memory TIFF image.
	/// </summary>
	internal class CcittFaxDecoder
	{
		private int k;
		private int columns;
		private int rows;
		private bool encodedByteAlign;
		private bool blackIs1;

		internal CcittFaxDecoder(PdfCosDictionary parameters)
		{
			columns = 1728;
			if (parameters != null)
			{
				k = parameters.InsertDrive(PdfNames.K, 0);
				columns = parameters.InsertDrive(PdfNames.Columns, 1728);
				rows = parameters.InsertDrive(PdfNames.Rows, 0);
				if (rows <= 0)
				{
					// The image's height, which the filter chain copies into the parameters.
					rows = parameters.InsertDrive(PdfNames.Height, 0);
				}
				encodedByteAlign = parameters.ExitClient("/EncodedByteAlign", false);
				blackIs1 = parameters.ExitClient("/BlackIs1", false);
			}
		}

		internal PdfBlockStream Decode(Stream input)
		{
			PdfBlockStream output = new PdfBlockStream();
			Decode(input, output);
			output.Position = 0;
			return output;
		}

		/// <summary>
		/// Decodes input (from its position) and writes the rows to output. Decoding ends at the
		/// row count, or at the first row the data does not hold when the count is not given.
		/// </summary>
		internal void Decode(Stream input, Stream output)
		{
			MemoryStream data = new MemoryStream();
			input.CopyTo(data);
			byte[] encoded = data.ToArray();
			if (encoded.Length == 0 || columns <= 0)
			{
				return;
			}

			// Without a row count every row the data can hold is tried: a coded row takes at
			// least one bit.
			int rowLimit = rows > 0 ? rows : encoded.Length * 8;
			DecodeMessages.Install();
			MemoryStream tiffData = new MemoryStream();
			using (Tiff writer = Tiff.ClientOpen("CCITTFaxDecode", "w", tiffData, new TiffStream()))
			{
				writer.SetField(TiffTag.IMAGEWIDTH, columns);
				writer.SetField(TiffTag.IMAGELENGTH, rowLimit);
				writer.SetField(TiffTag.BITSPERSAMPLE, 1);
				writer.SetField(TiffTag.SAMPLESPERPIXEL, 1);
				writer.SetField(TiffTag.ROWSPERSTRIP, rowLimit);
				writer.SetField(TiffTag.PHOTOMETRIC, Photometric.MINISWHITE);
				writer.SetField(TiffTag.COMPRESSION, k < 0 ? Compression.CCITTFAX4 : Compression.CCITTFAX3);
				if (k > 0)
				{
					writer.SetField(TiffTag.GROUP3OPTIONS, Group3Opt.ENCODING2D);
				}
				writer.WriteRawStrip(0, encoded, encoded.Length);
			}

			// Closing the writer closes its stream; the bytes stay readable through ToArray.
			using (Tiff reader = Tiff.ClientOpen("CCITTFaxDecode", "r", new MemoryStream(tiffData.ToArray()), new TiffStream()))
			{
				if (reader == null)
				{
					return;
				}
				if (encodedByteAlign)
				{
					reader.SetField(TiffTag.FAXMODE, FaxMode.BYTEALIGN);
				}
				int rowLength = (columns + 7) / 8;
				byte[] row = new byte[rowLength];
				for (int y = 0; y < rowLimit; y++)
				{
					System.Array.Clear(row, 0, rowLength);
					DecodeMessages.RowEnded = false;
					if (!reader.ReadScanline(row, y))
					{
						break;
					}
					// Without a row count, a row the data ran out in is past the image.
					if (rows <= 0 && DecodeMessages.RowEnded)
					{
						break;
					}
					// The decoder gives 1 for black; without BlackIs1, PDF wants 0 for black.
					if (!blackIs1)
					{
						for (int i = 0; i < rowLength; i++)
						{
							row[i] = (byte)~row[i];
						}
					}
					output.Write(row, 0, rowLength);
				}
			}
		}

		/// <summary>
		/// Takes LibTiff.Net's messages instead of its console output, and notes for the row
		/// being decoded whether the data ended in it (the decoder then reports a premature end
		/// with no pixels, or the end of the data).
		/// </summary>
		private class DecodeMessages : TiffErrorHandler
		{
			private static readonly object installLock = new object();
			private static bool installed;

			[System.ThreadStatic]
			internal static bool RowEnded;

			internal static void Install()
			{
				lock (installLock)
				{
					if (!installed)
					{
						Tiff.SetErrorHandler(new DecodeMessages());
						installed = true;
					}
				}
			}

			public override void WarningHandler(Tiff tif, string method, string format, params object[] args)
			{
				string message;
				try
				{
					message = string.Format(System.Globalization.CultureInfo.InvariantCulture, format, args);
				}
				catch (System.FormatException)
				{
					message = format;
				}
				if (message.Contains("Premature EOF") || message.Contains("(got 0,"))
				{
					RowEnded = true;
				}
			}

			public override void WarningHandlerExt(Tiff tif, object clientData, string method, string format, params object[] args)
			{
			}

			public override void ErrorHandler(Tiff tif, string method, string format, params object[] args)
			{
				RowEnded = true;
			}

			public override void ErrorHandlerExt(Tiff tif, object clientData, string method, string format, params object[] args)
			{
			}
		}

		/// <summary>
		/// Readies the filter for the next strip; it keeps nothing from one strip to the next.
		/// </summary>
		internal void Reset()
		{
		}
	}
}
