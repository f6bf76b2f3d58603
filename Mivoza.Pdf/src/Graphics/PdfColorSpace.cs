using System;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.Graphics
{
    /// <summary>
    /// Represents a PDF color space.
    /// </summary>
	public class PdfColorSpace
	{
		/// <summary>
		/// Internal buffer that is used to pass value for ColorSpace.ConvertToRgb method.
		/// </summary>
		protected byte[] workBuffer;
		/// <summary>
		/// Stroke Operator to be used when drawing with current color space
		/// </summary>
		protected string strokeOperator;
		/// <summary>
		/// Fill Operator to be used when drawing with current color space
		/// </summary>
		protected string fillOperator;
		/// <summary>
		/// Internal PdfObject of the color space.
		/// </summary>
		private PdfCosObject cosObject;
		/// <summary>
		/// Name of the color space in content string.
		/// </summary>
		protected string name;
		/// <summary>
		/// Type of the color space.
		/// </summary>
		protected PdfColorSpaceType type;

		internal PdfColorSpace(PdfCosObject cosObject)
		{
			this.cosObject = cosObject;
			type = PdfColorSpaceType.Unknown;

			// A GUID gives each instance a distinct resource name, such as /CS_ followed by 32
			// uppercase hex digits.
			name = "/CS_" + Guid.NewGuid().ToString("N").ToUpper();

			strokeOperator = "SC";
			fillOperator = "sc";

			// Eight bytes covers the three RGB bytes that AllocateAspect reads, plus headroom.
			workBuffer = new byte[8];
		}

		internal string TestStream
		{
			get
			{
				return strokeOperator;
			}
		}
		internal string DeployMenuItem
		{
			get { return fillOperator; }
		}
        internal PdfCosObject SplitSelection
		{
			get
			{
				return cosObject;
			}
			set
			{
				cosObject = value;
			}
		}

		/// <summary>
		/// Gets internal PdfObject of the color space.
		/// </summary>
        public PdfCosObject CosObject
		{
			get
			{
				return cosObject;
			}
		}

		internal virtual string SearchOutline
		{
			get
			{
				return name;
			}
			set
			{
				name = value;
			}
		}

		/// <summary>
		/// Gets type of the color space.
		/// </summary>
		public PdfColorSpaceType Type
		{
			get
			{
				return type;
			}
		}

		/// <summary>
		/// Gets the number of color component in the current color space.
		/// </summary>
		public virtual int ColorComponentCount
		{
			get
			{
				return 1;
			}
		}

		internal virtual PdfColorSpaceType JoinSymbol
		{
			get
			{
				return PdfColorSpaceType.Gray;
			}
		}

		internal virtual PdfRgbColor AllocateAspect(double[] components)
		{
			ConvertToRgb(components, 0, workBuffer, 0);
			// Reads the bytes that ConvertToRgb just wrote at offset 0; the base ConvertToRgb
			// writes nothing, so the result is whatever is already in the buffer.
			return new PdfRgbColor(((workBuffer[0])), ((workBuffer[1])), ((workBuffer[2])));
		}

		/// <summary>
		/// Converts color represented by current colorspace to RGB color.
		/// </summary>
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public virtual void ConvertToRgb(double[] color, int colorOffset, byte[] rgb, int rgbOffset)
		{
		}

		internal virtual void SortConnection(double[] source, int sourceOffset, double[] destination, int destinationOffset)
		{
		}

		/// <summary>
		/// Initializes cached color space internal data on serialization.
		/// Should be called before actual serialization.
		/// </summary>
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public virtual void Init()
		{
		}

		internal virtual PdfColor DisconnectServer(double[] components)
		{
			return null;
		}

		/// <summary>
		/// Creates instance of PdfColorSpace object from specified PdfObject.
		/// </summary>
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public static PdfColorSpace CreateFromCosColorSpace(PdfCosObject cosColorSpace)
		{
			PdfColorSpace space = null;
            PdfCosName cosName = cosColorSpace as PdfCosName;
			if (cosName != null)
			{
				// The short names are accepted as aliases.
				if (cosName.Value == "/DeviceRGB" || cosName.Value == "/RGB")
				{
					space = new PdfRgbColorSpace();
				}
				else if (cosName.Value == "/DeviceCMYK" || cosName.Value == "/CMYK")
				{
					space = new PdfCmykColorSpace();
				}
				else if (cosName.Value == "/DeviceGray" || cosName.Value == "/G")
				{
					space = new PdfGrayColorSpace();
				}
				else if (cosName.Value == "/Pattern")
				{
					// A bare /Pattern name has no underlying space, so it is created with a null
					// pattern.
					space = new PdfPatternColorSpace((PdfPattern)null);
				}
			}
			else
			{
                PdfCosArray cosArray = cosColorSpace as PdfCosArray;
				if (cosArray != null)
				{
					// An empty array, or an input that is neither a name nor an array, returns
					// null.
					if (cosArray.Length > 0)
					{
						string type = cosArray.GetElementAsString(0);
						if (type == "/DeviceRGB")
						{
							space = new PdfRgbColorSpace();
						}
						else if (type == "/DeviceCMYK")
						{
							space = new PdfCmykColorSpace();
						}
						else if (type == "/DeviceGray")
						{
							space = new PdfGrayColorSpace();
						}
						else if (type == "/ICCBased")
						{
							space = new PdfIccColorSpace(cosArray);
						}
						else if (type == "/Indexed" || type == "/I")
						{
							space = new PdfIndexedColorSpace(cosArray);
						}
						else if (type == "/Separation")
						{
							space = new PdfSeparationColorSpace(cosArray);
						}
						else if (type == "/Lab")
						{
							space = new PdfLabColorSpace(cosArray);
						}
						else if (type == "/CalGray")
						{
							space = new PdfCalGrayColorSpace(cosArray);
						}
						else if (type == "/CalRGB")
						{
							space = new PdfCalRgbColorSpace(cosArray);
						}
						else if (type == "/DeviceN")
						{
							space = new PdfDeviceNColorSpace(cosArray);
						}
						else if (type == "/Pattern")
						{
							space = new PdfPatternColorSpace(cosArray);
						}
						else
						{
							// Unrecognised families still wrap the array, with type set to
							// Unknown.
							space = new PdfColorSpace(cosArray);
						}
					}
				}
			}

			// An unrecognised name returns null.
			return space;
		}
	}


}
