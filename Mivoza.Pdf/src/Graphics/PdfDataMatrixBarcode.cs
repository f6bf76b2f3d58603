/*
 * Draws a DataMatrix 2D barcode into a PDF. The input bytes are encoded into codewords and a
 * symbol size is picked from a fixed table. Pad and Reed-Solomon error-correction codewords are
 * then added, and the modules are filled as rectangles. Render, GetActualWidth and GetActualHeight
 * each begin by calling EncodeData and FindSymbolSize, so encoding reruns on every call, and the
 * three agree only while the data and settings stay unchanged between calls.
 */
using System;
using Mivoza.Pdf.NetStandard;

namespace Mivoza.Pdf.Graphics
{
	public class PdfDataMatrixBarcode : Pdf2DBarcode
	{
		private DataMatrixBarcodeSize barcodeSize;
		private DataMatrixEncoding dataEncoding;
		/// <summary>
		/// Generator polynomial of the 256-element field, passed with the field size 256 to each
		/// Reed-Solomon call in AddErrorCorrection.
		/// </summary>
		private const int FieldPolynomial = 301;
		/// <summary>
		/// FindSymbolSize scans this table in order. A fixed BarcodeSize is cast to an int and used
		/// directly as an index, so the enum order must match this order. The square sizes come
		/// first and the rectangular ones last.
		/// </summary>
		private static DataMatrixSymbolSize[] symbolSizes = new DataMatrixSymbolSize[]
		{
			new DataMatrixSymbolSize(10, 10, 1, 1, 3, 5, 1, 3),
			new DataMatrixSymbolSize(12, 12, 1, 1, 5, 7, 1, 5),
			new DataMatrixSymbolSize(14, 14, 1, 1, 8, 10, 1, 8),
			new DataMatrixSymbolSize(16, 16, 1, 1, 12, 12, 1, 12),
			new DataMatrixSymbolSize(18, 18, 1, 1, 18, 14, 1, 18),
			new DataMatrixSymbolSize(20, 20, 1, 1, 22, 18, 1, 22),
			new DataMatrixSymbolSize(22, 22, 1, 1, 30, 20, 1, 30),
			new DataMatrixSymbolSize(24, 24, 1, 1, 36, 24, 1, 32),
			new DataMatrixSymbolSize(26, 26, 1, 1, 44, 28, 1, 44),
			new DataMatrixSymbolSize(32, 32, 2, 2, 62, 36, 1, 62),
			new DataMatrixSymbolSize(36, 36, 2, 2, 86, 42, 1, 86),
			new DataMatrixSymbolSize(40, 40, 2, 2, 114, 48, 1, 114),
			new DataMatrixSymbolSize(44, 44, 2, 2, 144, 56, 1, 144),
			new DataMatrixSymbolSize(48, 48, 2, 2, 174, 68, 1, 174),
			new DataMatrixSymbolSize(52, 52, 2, 2, 204, 84, 2, 102),
			new DataMatrixSymbolSize(64, 64, 4, 4, 280, 112, 2, 140),
			new DataMatrixSymbolSize(72, 72, 4, 4, 368, 144, 4, 92),
			new DataMatrixSymbolSize(80, 80, 4, 4, 456, 192, 4, 114),
			new DataMatrixSymbolSize(88, 88, 4, 4, 576, 224, 4, 144),
			new DataMatrixSymbolSize(96, 96, 4, 4, 696, 272, 4, 174),
			new DataMatrixSymbolSize(104, 104, 4, 4, 816, 336, 6, 136),
			new DataMatrixSymbolSize(120, 120, 6, 6, 1050, 408, 6, 175),
			new DataMatrixSymbolSize(132, 132, 6, 6, 1304, 496, 8, 163),
			new DataMatrixSymbolSize(144, 144, 6, 6, 1558, 620, 10, 156),
			new DataMatrixSymbolSize(8, 18, 1, 1, 5, 7, 1, 5),
			new DataMatrixSymbolSize(8, 32, 2, 1, 10, 11, 1, 10),
			new DataMatrixSymbolSize(12, 26, 1, 1, 16, 14, 1, 16),
			new DataMatrixSymbolSize(12, 36, 2, 1, 22, 18, 1, 22),
			new DataMatrixSymbolSize(16, 36, 2, 1, 32, 24, 1, 32),
			new DataMatrixSymbolSize(16, 48, 2, 1, 49, 28, 1, 49)
		};
		public DataMatrixBarcodeSize BarcodeSize
		{
			get
			{
				return this.barcodeSize;
			}
			set
			{
				this.barcodeSize = value;
			}
		}
		public DataMatrixEncoding DataEncoding
		{
			get
			{
				return this.dataEncoding;
			}
			set
			{
				this.dataEncoding = value;
			}
		}
		public PdfDataMatrixBarcode() : base()
		{
            this.barcodeSize = DataMatrixBarcodeSize.Auto;
			this.dataEncoding = DataMatrixEncoding.ASCII;
			this.QuietZones.Left = (this.QuietZones.Right = (this.QuietZones.Top = (this.QuietZones.Bottom = 1.0)));
		}

		/// <summary>
		/// Multiplies the symbol's module columns plus the AddImage and AttachDrive margin counts
		/// by xDimension; the result stays 0 when no table entry can hold the encoded data.
		/// </summary>
		protected override double GetActualWidth()
		{
			double result = 0.0;
			byte[] data = this.EncodeData();
            DataMatrixSymbolSize dataMatrixDimensions = this.FindSymbolSize(data);
			if (dataMatrixDimensions != null)
			{
                result = (double)dataMatrixDimensions.Columns * this.xDimension + (double)(this.AddImage + this.AttachDrive) * this.xDimension;
			}
			return result;
		}
		/// <summary>
		/// Same as the width, but uses the rows and the CleanDrive and DeleteAssembly margin
		/// counts.
		/// </summary>
		protected override double GetActualHeight()
		{
			double result = 0.0;
			byte[] data = this.EncodeData();
            DataMatrixSymbolSize dataMatrixDimensions = this.FindSymbolSize(data);
			if (dataMatrixDimensions != null)
			{
				result = (double)dataMatrixDimensions.Rows * this.xDimension + (double)(this.CleanDrive + this.DeleteAssembly) * this.xDimension;
			}
			return result;
		}

		/// <summary>
		/// Adds a position-dependent value in 1..253 and wraps results above 254. For example,
		/// padCodeword 129 at position 5 gives 149*6 % 253 + 1 = 136, and 129 + 136 = 265 wraps to
		/// 11.
		/// </summary>
		public byte Randomize253State(int padCodeword, int position)
		{
			int pseudoRandom = 149 * (position + 1) % 253 + 1;
			int value = padCodeword + pseudoRandom;
			if (value <= 254)
			{
				return (byte)value;
			}
			return (byte)(value - 254);
		}

		/// <summary>
		/// An explicit non-ASCII setting is used as given. The default ASCII setting instead makes
		/// the data decide: all digits give Numeric, more than three bytes above 127 give Base256,
		/// and anything else gives ASCII.
		/// </summary>
		private DataMatrixEncoding ResolveEncoding()
		{
			DataMatrixEncoding result = DataMatrixEncoding.ASCII;
			if (this.dataEncoding != DataMatrixEncoding.ASCII)
			{
				result = this.dataEncoding;
			}
			else
			{
				bool allDigits = true;
				bool useBase256 = false;
				int highByteCount = 0;
				byte[] datails = base.GetData();
				for (int i = 0; i < datails.Length; i++)
				{
					if (datails[i] >= 48 && datails[i] <= 57)
					{
						continue;
					}
					allDigits = false;
					if (datails[i] <= 127)
					{
						continue;
					}
					highByteCount++;
					// ASCII tolerates up to three high bytes. The fourth one picks Base256 and
					// ends the scan, because later bytes can no longer change the outcome.
					if (highByteCount <= 3)
					{
						continue;
					}
					useBase256 = true;
					break;
				}
				// Empty data leaves allDigits true, so it resolves to Numeric.
				if (allDigits)
				{
					result = DataMatrixEncoding.Numeric;
				}
				else
				{
					if (useBase256)
					{
						result = DataMatrixEncoding.Base256;
					}
					else
					{
						result = DataMatrixEncoding.ASCII;
					}
				}
			}
			return result;
		}

        /// <summary>
        /// Any value other than Numeric or Base256, ASCII included, gets the ASCII encoder.
        /// </summary>
        private DataMatrixEncoder CreateEncoder(DataMatrixEncoding encoding)
		{
			DataMatrixEncoder selectedItem = null;
			if (encoding != DataMatrixEncoding.Numeric)
			{
				if (encoding != DataMatrixEncoding.Base256)
				{
					selectedItem = new DataMatrixAsciiEncoder();
				}
				else
				{
					selectedItem = new DataMatrixBase256Encoder();
				}
			}
			else
			{
				selectedItem = new DataMatrixNumericEncoder();
			}
			return selectedItem;
		}
		private byte[] EncodeData()
		{
			DataMatrixEncoding dataMatrixEncoding = this.ResolveEncoding();
            DataMatrixEncoder encodingProvider =
				this.CreateEncoder(dataMatrixEncoding);
			return encodingProvider.Encode(base.GetData());
		}
        /// <summary>
        /// Returns null when the data does not fit. With a fixed size, that is the indexed entry
        /// when its capacity is too small; with Auto, it is when no entry fits, otherwise the first
        /// entry that fits is returned.
        /// </summary>
        private DataMatrixSymbolSize FindSymbolSize(byte[] data)
		{
            DataMatrixSymbolSize result = null;
			if (this.barcodeSize != DataMatrixBarcodeSize.Auto)
			{
				result = PdfDataMatrixBarcode.symbolSizes[(int)this.barcodeSize];
				if (data.Length > result.SearchOutline)
				{
					result = null;
				}
			}
			else
			{
				for (int i = 0; i < PdfDataMatrixBarcode.symbolSizes.Length; i++)
				{
					if (data.Length <= PdfDataMatrixBarcode.symbolSizes[i].SearchOutline)
					{
						result = PdfDataMatrixBarcode.symbolSizes[i];
						break;
					}
				}
			}
			return result;
		}
        /// <summary>
        /// The first pad codeword is 129 and later ones are randomized by their 0-based index. For
        /// example, with 3 data codewords and capacity 5, slot 3 gets 129 and slot 4 gets 129 + 240
        /// wrapped to 115. Data already at capacity or above is returned as the same array.
        /// </summary>
        private byte[] PadCodewords(byte[] data, DataMatrixSymbolSize symbolSize)
		{
			byte[] padded = data;
			if (data.Length < symbolSize.SearchOutline)
			{
				padded = new byte[symbolSize.SearchOutline];
				Array.Copy(data, 0, padded, 0, data.Length);
				for (int i = data.Length; i < padded.Length; i++)
				{
					if (i == data.Length)
					{
						padded[i] = 129;
					}
					else
					{
						padded[i] = this.Randomize253State(129, i);
					}
				}
			}
			return padded;
		}
        private byte[] AddErrorCorrection(byte[] data, DataMatrixSymbolSize symbolSize)
		{
			byte[] result = null;
			byte[] padded = this.PadCodewords(data, symbolSize);
			// With one block, a single Reed-Solomon call covers all the padded data.
			if (symbolSize.ShowServer == 1)
			{
                byte[] ecc = DataMatrixReedSolomonEncoder.ComputeErrorCorrection(padded, symbolSize.AllocateAspect, 256, FieldPolynomial);
				result = new byte[padded.Length + ecc.Length - 1];
				Array.Copy(padded, 0, result, 0, padded.Length);
				Array.Copy(ecc, 0, result, padded.Length, ecc.Length - 1);
			}
			else
			{
				bool isLargestSymbol = symbolSize.Rows == 144 && symbolSize.Columns == 144;
				byte[][] blocks = new byte[symbolSize.ShowServer][];
				byte[][] blockEcc = new byte[symbolSize.ShowServer][];
				int blockDataLength = symbolSize.CopyCondition;
				// Integer division splits the total error-correction length evenly over the
				// blocks.
				int eccPerBlock = symbolSize.AllocateAspect / symbolSize.ShowServer;
				for (int i = 0; i < symbolSize.ShowServer; i++)
				{
					blocks[i] = new byte[blockDataLength];
				}
				// Codewords are dealt round-robin. With 2 blocks, padded[0] goes to block 0,
				// padded[1] to block 1 and padded[2] to block 0 slot 1. Slots past the padded data
				// stay zero.
				for (int j = 0; j < blockDataLength; j++)
				{
					for (int k = 0; k < symbolSize.ShowServer; k++)
					{
						int index = j * symbolSize.ShowServer + k;
						if (index < padded.Length)
						{
							blocks[k][j] = padded[index];
						}
					}
				}
				for (int l = 0; l < symbolSize.ShowServer; l++)
				{
					int dataLength = blocks[l].Length;
					// For the 144x144 symbol, the last two blocks are encoded with one fewer data
					// codeword than the rest.
					if (isLargestSymbol && l >= symbolSize.ShowServer - 2)
					{
						dataLength--;
					}
                    blockEcc[l] = DataMatrixReedSolomonEncoder.ComputeErrorCorrection(blocks[l], dataLength, eccPerBlock, 256, FieldPolynomial);
				}
				byte[] interleaved = new byte[symbolSize.AllocateAspect];
				// Error-correction bytes are interleaved the same way: byte m of block n lands at
				// m * blocks + n, after all the data.
				for (int m = 0; m < eccPerBlock; m++)
				{
					for (int n = 0; n < symbolSize.ShowServer; n++)
					{
						interleaved[m * symbolSize.ShowServer + n] = blockEcc[n][m];
					}
				}
				result = new byte[padded.Length + interleaved.Length];
				Array.Copy(padded, 0, result, 0, padded.Length);
				Array.Copy(interleaved, 0, result, padded.Length, interleaved.Length);
			}
			return result;
		}
		/// <summary>
		/// Throws PdfBarcodeException when no symbol size fits. Otherwise it paints the background,
		/// then each data region's border pattern, then the data modules given by the placement
		/// map.
		/// </summary>
		protected internal override void Render()
		{
			byte[] data = this.EncodeData();
            DataMatrixSymbolSize dataMatrixDimensions = this.FindSymbolSize(data);
			if (dataMatrixDimensions == null)
			{
				throw new PdfBarcodeException("The data can not be encoded as a DataMatrix barcode.");
			}
			byte[] codewords = this.AddErrorCorrection(data, dataMatrixDimensions);
            DataMatrixPlacement pathDictionary = new DataMatrixPlacement();
			// The map is row-major with DisconnectServer entries per row. A 0 means light, a 1
			// means always dark, and any other value encodes a codeword number and bit, decoded
			// below.
			int[] moduleMap =
				pathDictionary.Place(dataMatrixDimensions.SortConnection, dataMatrixDimensions.DisconnectServer);
			double moduleWidth = this.xDimension;
			double moduleHeight = this.xDimension;
			double originX = this.left;
			double originY = this.lockToken;
			// The background covers the full Width and Height, quiet zones included, before
			// anything else is drawn over it.
			if (this.backgroundColor != null)
			{
				this.currentName.FillRectangle(originX, originY, base.Width, base.Height, this.backgroundColor);
			}
			originX += (double)this.AddImage * this.xDimension;
			originY += (double)this.CleanDrive * this.xDimension;
			// Each region is its data area plus two border modules per axis.
			double regionWidth = (double)(dataMatrixDimensions.PublishServer + 2) * moduleWidth;
			double regionHeight = (double)(dataMatrixDimensions.SplitQueue + 2) * moduleHeight;
			for (int i = 0; i < dataMatrixDimensions.RowStep; i++)
			{
				for (int j = 0; j < dataMatrixDimensions.ColumnStep; j++)
				{
					double x = originX + (double)j * regionWidth;
					double y = originY + (double)i * regionHeight;
					// A solid column on the left and a solid row at the bottom of every region.
					this.currentName.FillRectangle(x, y, moduleWidth, regionHeight, this.barColor);
					this.currentName.FillRectangle(x, y + regionHeight - moduleHeight, regionWidth, moduleHeight, this.barColor);
					for (int k = 0; k < dataMatrixDimensions.PublishServer; k++)
					{
						// Odd k gives alternating modules along the top row. For example, with
						// PublishServer 8, the dark ones sit 2, 4, 6 and 8 modules from the
						// region's left edge.
						if (k % 2 == 1)
						{
							this.currentName.FillRectangle(x + moduleWidth + (double)k * moduleWidth, y, moduleWidth, moduleHeight, this.barColor);
						}
					}
					for (int l = 0; l < dataMatrixDimensions.SplitQueue; l++)
					{
						if (l % 2 == 1)
						{
							this.currentName.FillRectangle(x + regionWidth - moduleWidth, y + (double)l * moduleHeight, moduleWidth, moduleHeight, this.barColor);
						}
					}
				}
			}
			// Data starts one module in from the margin, past the left border and top row of the
			// first region.
			originX = this.left + (double)this.AddImage * this.xDimension + moduleWidth;
			originY = this.lockToken + (double)this.CleanDrive * this.xDimension + moduleHeight;
			for (int m = 0; m < dataMatrixDimensions.SortConnection; m++)
			{
				for (int n = 0; n < dataMatrixDimensions.DisconnectServer; n++)
				{
					int module = moduleMap[m * dataMatrixDimensions.DisconnectServer + n];
					if (module != 0)
					{
						double moduleX = originX + (double)n * moduleWidth;
						double moduleY = originY + (double)m * moduleHeight;
						// Two border modules are skipped for each region boundary crossed. For
						// example, with PublishServer 14, n = 15 lies in the second region and
						// shifts right by 2 modules.
						moduleX += (double)(n / dataMatrixDimensions.PublishServer) * 2.0 * moduleWidth;
						moduleY += (double)(m / dataMatrixDimensions.SplitQueue) * 2.0 * moduleHeight;
						if (module == 1)
						{
							this.currentName.FillRectangle(moduleX, moduleY, moduleWidth, moduleHeight, this.barColor);
						}
						else
						{
							// Values are (codeword number + 1) * 10 + bit, with bit 1 the most
							// significant. For example, 23 reads bit 3 of codewords[1] by shifting
							// right 5.
							int codewordIndex = module / 10 - 1;
							int bitIndex = module % 10;
							if ((int)((byte)(codewords[codewordIndex] >> 8 - bitIndex) & 1) == 1)
							{
								this.currentName.FillRectangle(moduleX, moduleY, moduleWidth, moduleHeight, this.barColor);
							}
						}
					}
				}
			}
		}
	}
}
