/*
 * Models a PDF Indexed color space backed by a four-element COS array: the Indexed name, a base
 * color space, the highest palette index and the palette bytes, held as a stream or a string. The
 * properties read and write those array slots directly, so edits land in the COS object itself.
 * Init must run before ConvertToRgb or SortConnection, because it fills the two lookup tables they
 * read: an RGB byte table and a table of normalized component values. Conversions treat a color's
 * single component as a palette index and copy the matching entry out of those tables.
 */
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using System;

namespace Mivoza.Pdf.Graphics
{
	/// <summary>
	/// Represents an Indexed color space.
	/// </summary>
	public class PdfIndexedColorSpace : PdfColorSpace
	{
		/// <summary>
		/// The base space that the palette entries are expressed in; an ICC-based base may be
		/// swapped for a device space by the loading constructor.
		/// </summary>
		private PdfColorSpace m_baseColorSpace;
		/// <summary>
		/// Three bytes per palette entry, filled once by Init and read by ConvertToRgb.
		/// </summary>
		private byte[] m_rgbColorTable;
		/// <summary>
		/// Palette entries as doubles, filled once by Init and read by SortConnection; for a
		/// Separation or DeviceN base each entry uses the component count of that base's alternate
		/// space.
		/// </summary>
		private double[] m_colorComponentTable;

		internal PdfIndexedColorSpace(PdfCosArray cosArray)
			: base(cosArray)
		{
			PdfCosObject baseColorSpace = this.CosArray.SortPath(1);
			m_baseColorSpace = PdfColorSpace.CreateFromCosColorSpace(baseColorSpace);
			// An ICC-based base whose alternate is Gray, Rgb or Cmyk is replaced by the matching
			// device space, so Init converts the palette with device formulas; any other alternate
			// keeps the ICC space.
			PdfIccColorSpace iccBasedCs = m_baseColorSpace as PdfIccColorSpace;
			if (iccBasedCs != null)
			{
				switch (iccBasedCs.AlternateColorSpace.Type)
				{
					case PdfColorSpaceType.Gray:
						m_baseColorSpace = new PdfGrayColorSpace();
						break;
					case PdfColorSpaceType.Rgb:
						m_baseColorSpace = new PdfRgbColorSpace();
						break;
					case PdfColorSpaceType.Cmyk:
						m_baseColorSpace = new PdfCmykColorSpace();
						break;
				}
			}
			// Marks the instance as Indexed for both constructors, since the base constructor is
			// given only the array.
			type = PdfColorSpaceType.Indexed;
		}

		/// <summary>
		/// Creates new instance of PdfIndexedColorSpace
		/// </summary>
		public PdfIndexedColorSpace()
			: base(new PdfCosArray())
		{
			// Builds the array [Indexed, RGB base, 0, stream], which is a palette of one color:
			// highest index 0 and three table bytes, one RGB entry.
			this.CosArray.Add(PdfNames.Indexed);
			m_baseColorSpace = new PdfRgbColorSpace();
			this.CosArray.Add(m_baseColorSpace.CosObject);
			this.CosArray.Add(new PdfCosNumber(0));
			PdfCosStream colorStream = new PdfCosStream();
			colorStream.Stream = new byte[3];
			this.CosArray.Add(colorStream);
			type = PdfColorSpaceType.Indexed;
		}

		/// <summary>
		/// Gets the underlying COS array.
		/// </summary>
		internal PdfCosArray CosArray
		{
			get
			{
				return CosObject as PdfCosArray;
			}
		}

		/// <summary>
		/// Gets or sets base color space.
		/// </summary>
		public PdfColorSpace BaseColorSpace
		{
			get
			{
				return m_baseColorSpace;
			}
			set
			{
				if (value == null)
				{
					throw new ArgumentNullException("BaseColorSpace", "BaseColorSpace cannot be null");
				}
				m_baseColorSpace = value;
				// Keeps array element 1 in step with the field, so the written COS object names
				// the same base space.
				this.CosArray[1] = m_baseColorSpace.CosObject;
			}
		}

		/// <summary>
		/// Gets or sets the number of colors in the color palette.
		/// </summary>
		public int ColorCount
		{
			get
			{
				// Element 2 stores the highest valid index, not the count; a stored 255 gives 256
				// colors.
				return this.CosArray.SortActivator(2) + 1;
			}
			set
			{
				if (value <= 0)
				{
					throw new ArgumentOutOfRangeException("ColorCount", "ColorCount cannot be less than or equal to zero.");
				}

				// A count of 16 is stored as 15; zero or negative counts are rejected because the
				// stored value must be at least 0.
				this.CosArray[2] = new PdfCosNumber(value - 1);
			}
		}

		/// <summary>
		/// Gets or sets the color table.
		/// </summary>
		public byte[] ColorTable
		{
			get
			{
				byte[] result = null;
				// The table may be a stream or a string; the stream is read in decoded form.
				PdfCosStream stream = this.CosArray[3] as PdfCosStream;
				PdfCosString str;
				if (stream != null)
				{
					result = (stream.DecodedStream as PdfBlockStream).ToArray();
				}
				else
				{
					str = this.CosArray.SortPath(3) as PdfCosString;
					if (str != null)
					{
						result = str.BinaryValue;
					}
				}

				// Expected length is one byte per component per color; 4 colors in an RGB base
				// need 12 bytes.
				int size = ColorCount * m_baseColorSpace.ColorComponentCount;
				// A short or missing table is padded with 0xff; with 9 stored bytes and size 12,
				// the 9 bytes are copied and bytes 9 to 11 become 0xff. A longer table is returned
				// unchanged.
				if (result == null || result.Length < size)
				{
					byte[] array = new byte[size];
					if (result == null)
					{
						for (int i = 0; i < array.Length; i++)
						{
							array[i] = 0xff;
						}
					}
					else
					{
						Buffer.BlockCopy(result, 0, array, 0, result.Length);
						for (int i = result.Length; i < array.Length; i++)
						{
							array[i] = 0xff;
						}
					}

					result = array;
				}

				return result;
			}
			set
			{
				if (value == null)
				{
					throw new ArgumentNullException("ColorTable", "ColorTable cannot be null");
				}

				PdfCosStream stream = this.CosArray[3] as PdfCosStream;
				if (stream != null)
				{
					// Clearing the Filter entry makes the stream hold the new bytes as plain data
					// instead of being decoded with the old filter.
					stream[PdfNames.Filter] = null;
					stream.Stream = value;
				}
				else
				{
					PdfCosString str = this.CosArray[3] as PdfCosString;
					if (str != null)
					{
						str.BinaryValue = value;
					}
				}
			}
		}

		/// <summary>
		/// Gets the rgb color table for faster preview. This property is used internally for preview and should not be used by other classes.
		/// </summary>
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public byte[] RgbColorTable
		{
			get
			{
				return m_rgbColorTable;
			}
		}

		internal double[] ColorComponentTable
		{
			get
			{
				return m_colorComponentTable;
			}
		}

		/// <summary>
		/// Gets the number of color components defined in the color space.
		/// </summary>
		public override int ColorComponentCount
		{
			get
			{
				return 1;
			}
		}

		/// <summary>
		/// Gets the PdfColorSpaceType of the internal/possible color space.
		/// </summary>
		internal override PdfColorSpaceType JoinSymbol
		{
			get
			{
				// Reports the base space's value, so an Indexed space answers like the space its
				// entries are in.
				return m_baseColorSpace.JoinSymbol;
			}
		}

		/// <summary>
		/// Initializes color space after loading it from a container.
		/// </summary>
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public override void Init()
		{
			base.Init();
			// Each table is built only while null, so later calls leave the existing tables as
			// they are.
			if (m_rgbColorTable == null)
			{
				PdfColorSpaceType joinedType = m_baseColorSpace.Type;
				switch (joinedType)
				{
					case PdfColorSpaceType.Rgb:
					case PdfColorSpaceType.CalRgb:
						m_rgbColorTable = this.ColorTable;
						break;
					case PdfColorSpaceType.Gray:
					case PdfColorSpaceType.CalGray:
						// Each gray byte is repeated three times; a gray value of 128 at entry 2
						// fills RGB bytes 6, 7 and 8 with 128.
						byte[] gray = this.ColorTable;
						m_rgbColorTable = new byte[3 * gray.Length];
						for (int i = 0; i < gray.Length; i++)
						{
							m_rgbColorTable[3 * i] = gray[i];
							m_rgbColorTable[3 * i + 1] = gray[i];
							m_rgbColorTable[3 * i + 2] = gray[i];
						}
						break;
					default:
						// Any other base is converted entry by entry: the entry's bytes are scaled
						// to 0 to 1 and passed to the base space's ConvertToRgb, which writes
						// three bytes at offset 3 * i.
						int colorCount = this.ColorCount;
						m_rgbColorTable = new byte[3 * colorCount];
						byte[] cmyk = this.ColorTable;
						int colorComponentCount = m_baseColorSpace.ColorComponentCount;
						double[] color = new double[colorComponentCount];
						for (int i = 0; i < colorCount; i++)
						{
							for (int j = 0; j < colorComponentCount; j++)
							{
								color[j] = cmyk[i * colorComponentCount + j] / 255.0;
							}

							m_baseColorSpace.ConvertToRgb(color, 0, m_rgbColorTable, i * 3);
						}
						break;
				}
			}


			if (m_colorComponentTable == null)
			{
				PdfColorSpaceType joinedType = m_baseColorSpace.Type;
				switch (joinedType)
				{
					case PdfColorSpaceType.Rgb:
					case PdfColorSpaceType.CalRgb:
						m_rgbColorTable = this.ColorTable;
						m_colorComponentTable = new double[m_rgbColorTable.Length];
						for (int i = 0; i < m_rgbColorTable.Length; i++)
						{
							m_colorComponentTable[i] = m_rgbColorTable[i] / 255.0;
						}
						break;
					case PdfColorSpaceType.Gray:
					case PdfColorSpaceType.CalGray:
						byte[] gray = this.ColorTable;
						m_colorComponentTable = new double[gray.Length];
						for (int i = 0; i < gray.Length; i++)
						{
							m_colorComponentTable[i] = gray[i] / 255.0;
						}
						break;
					// A DeviceN base writes each entry into the table using its alternate space's
					// component count, so the table has that many values per color.
					case PdfColorSpaceType.DeviceN:
						int colorCountdn = this.ColorCount;
						byte[] colorsdn = this.ColorTable;
						int colorComponentCountAlternatedDeviceN = (m_baseColorSpace as PdfDeviceNColorSpace).AlternateColorSpace.ColorComponentCount;
						int colorComponentCountdn = m_baseColorSpace.ColorComponentCount;
						double[] colordn = new double[colorComponentCountdn];
						m_colorComponentTable = new double[colorComponentCountAlternatedDeviceN * colorCountdn];
						for (int i = 0; i < colorCountdn; i++)
						{
							for (int j = 0; j < colorComponentCountdn; j++)
							{
								colordn[j] = colorsdn[i * colorComponentCountdn + j] / 255.0;
							}

							m_baseColorSpace.SortConnection(colordn, 0, m_colorComponentTable, i * colorComponentCountAlternatedDeviceN);
						}
					    break;
					default:
						int colorCountcmyk = this.ColorCount;
						byte[] colorscmyk = this.ColorTable;
						int colorComponentCountAlternated = m_baseColorSpace.ColorComponentCount;
						int colorComponentCountcmyk = m_baseColorSpace.ColorComponentCount;
						double[] colorcmyk = new double[colorComponentCountcmyk];

						// A Separation base gets the same treatment as DeviceN: the table stride
						// becomes its alternate space's component count, while the input still has
						// the base's own component count.
						var iccBasedColorspace = m_baseColorSpace as PdfSeparationColorSpace;
						if (iccBasedColorspace != null)
						{
						    colorComponentCountAlternated = (iccBasedColorspace).AlternateColorSpace.ColorComponentCount;
						}

						m_colorComponentTable = new double[colorComponentCountAlternated * colorCountcmyk];
						for (int i = 0; i < colorCountcmyk; i++)
						{
							for (int j = 0; j < colorComponentCountcmyk; j++)
							{
								colorcmyk[j] = colorscmyk[i * colorComponentCountcmyk + j] / 255.0;
							}

							m_baseColorSpace.SortConnection(colorcmyk, 0, m_colorComponentTable, i * colorComponentCountAlternated);
						}
						break;
				}
			}
		}

		/// <summary>
		/// Converts color values to equivalent RGB values.
		/// </summary>
		/// <param name="color">An array containing color values to convert to RGB.</param>
		/// <param name="colorOffset">The offset in color array from where to begin reading.</param>
		/// <param name="rgb">An array containing the equivalent RGB values.</param>
		/// <param name="rgbOffset">The offset in rgb array from where to begin writing.</param>
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public override void ConvertToRgb(double[] color, int colorOffset, byte[] rgb, int rgbOffset)
		{
			// The cast applies before the multiply, so a component of 5.7 gives index 5 and byte
			// offset 15.
			int idx = (int)color[colorOffset] * 3;
			// Offsets outside the table leave the output untouched; offset 15 needs a table of at
			// least 18 bytes.
			if (idx < 0 || idx >= m_rgbColorTable.Length - 2)
			{
				return;
			}
				
			rgb[rgbOffset] = m_rgbColorTable[idx];
			rgb[rgbOffset + 1] = m_rgbColorTable[idx + 1];
			rgb[rgbOffset + 2] = m_rgbColorTable[idx + 2];
		}

		internal override void SortConnection(double[] color, int colorOffset, double[] componentValues, int componentOffset)
		{
			int colorIndex = (int)color[colorOffset];
			// Init stores the entries of a Separation or DeviceN base as components of its alternate space.
			PdfColorSpace entrySpace = m_baseColorSpace is PdfSeparationColorSpace ? (m_baseColorSpace as PdfSeparationColorSpace).AlternateColorSpace
				: m_baseColorSpace is PdfDeviceNColorSpace ? (m_baseColorSpace as PdfDeviceNColorSpace).AlternateColorSpace : m_baseColorSpace;
			int colorComponentCount = entrySpace.ColorComponentCount;
			// The start is computed as a long so that a large index cannot overflow; with 4
			// components, index 2 starts at 8 and needs at least 12 table values.
			long start = (long)colorComponentCount * colorIndex;
			if (colorIndex < 0 || start + colorComponentCount > m_colorComponentTable.Length)
			{
				return;
			}

			for (int i = 0; i < colorComponentCount; i++)
			{
				componentValues[componentOffset + i] = m_colorComponentTable[colorComponentCount * colorIndex + i];
			}
		}

		internal override PdfColor DisconnectServer(double[] componentValues)
		{
			// Builds a color bound to this space, taking the first component, truncated, as its
			// palette index.
			PdfIndexedColor clr = new PdfIndexedColor(this);
			clr.ColorIndex = (int)componentValues[0];
			return clr;
		}
	}
}
