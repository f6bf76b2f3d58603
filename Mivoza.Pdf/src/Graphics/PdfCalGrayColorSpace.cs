/*
 * Models a calibrated gray color space whose state lives in a two-element COS array: a name at
 * index 0 and a dictionary at index 1 holding the white point, black point and gamma entries,
 * which the properties read and write directly. There is a single gray component. ConvertToRgb and
 * SortConnection both scale that component to an index from 0 to 255 and look it up in a shared
 * 256-entry ARGB table, yielding either three RGB bytes or one averaged value. DisconnectServer
 * wraps a component value in a PdfCalGrayColor bound to this space.
 */
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using System.ComponentModel;

namespace Mivoza.Pdf.Graphics
{
    /// <summary>
    /// Represents CalGray ColorSpace object.
    /// </summary>
    public class PdfCalGrayColorSpace : PdfColorSpace
    {
        #region Constructors

        /// <summary>
        /// The array is used as given, but every property indexes Array[1] as a dictionary; if that
        /// slot holds something else, the as-cast yields null and property access throws
        /// NullReferenceException.
        /// </summary>
        internal PdfCalGrayColorSpace(PdfCosArray array)
            :
            base(array)
        {
            type = PdfColorSpaceType.CalGray;
        }

        /// <summary>
        /// Initializes a new instance of the PdfCalGrayColorSpace class.
        /// </summary>
        public PdfCalGrayColorSpace()
            :
            base(new PdfCosArray())
        {
            // The name and then the dictionary must be added before WhitePoint and Gamma are
            // assigned below, because those setters write into Array[1].
            Array.Add(PdfNames.CalGray);
            //Create Dictionary Element
            Array.Add(new PdfCosDictionary());
            // WhitePoint is the one entry whose setter rejects null, so a fresh space always
            // starts with a three-element white point.
            this.WhitePoint = new double[3] { 0.9505d, 1d, 1.089d };
            Gamma = 1d;
            type = PdfColorSpaceType.CalGray;
        }

        #endregion
        #region Private Static Fields

        #region RGB colors for grays from 0 to 1

        /// <summary>
        /// Holds 256 packed ARGB values, one per index from 0 to 255; the conversions take red from
        /// bits 16–23, green from bits 8–15 and blue from bits 0–7.
        /// </summary>
        private static uint[] argb =
            {
                0xFF000000, 0xFF0D0D0D, 0xFF161616, 0xFF1C1C1C, 0xFF222222, 0xFF262626, 0xFF2A2A2A, 0xFF2E2E2E, 0xFF323232, 0xFF353535,
                0xFF383838, 0xFF3B3B3B, 0xFF3D3D3D, 0xFF404040, 0xFF424242, 0xFF454545, 0xFF474747, 0xFF494949, 0xFF4B4B4B, 0xFF4D4D4D,
                0xFF4F4F4F, 0xFF515151, 0xFF535353, 0xFF555555, 0xFF565656, 0xFF585858, 0xFF5A5A5A, 0xFF5C5C5C, 0xFF5D5D5D, 0xFF5F5F5F,
                0xFF606060, 0xFF626262, 0xFF636363, 0xFF656565, 0xFF666666, 0xFF686868, 0xFF696969, 0xFF6A6A6A, 0xFF6C6C6C, 0xFF6D6D6D,
                0xFF6E6E6E, 0xFF707070, 0xFF717171, 0xFF727272, 0xFF737373, 0xFF757575, 0xFF767676, 0xFF777777, 0xFF787878, 0xFF797979,
                0xFF7A7A7A, 0xFF7C7C7C, 0xFF7D7D7D, 0xFF7E7E7E, 0xFF7F7F7F, 0xFF808080, 0xFF818181, 0xFF828282, 0xFF838383, 0xFF848484,
                0xFF858585, 0xFF868686, 0xFF878787, 0xFF888888, 0xFF898989, 0xFF8A8A8A, 0xFF8B8B8B, 0xFF8C8C8C, 0xFF8D8D8D, 0xFF8E8E8E,
                0xFF8F8F8F, 0xFF909090, 0xFF919191, 0xFF929292, 0xFF939393, 0xFF949494, 0xFF949494, 0xFF959595, 0xFF969696, 0xFF979797,
                0xFF989898, 0xFF999999, 0xFF9A9A9A, 0xFF9B9B9B, 0xFF9B9B9B, 0xFF9C9C9C, 0xFF9D9D9D, 0xFF9E9E9E, 0xFF9F9F9F, 0xFF9F9F9F,
                0xFFA0A0A0, 0xFFA1A1A1, 0xFFA2A2A2, 0xFFA3A3A3, 0xFFA3A3A3, 0xFFA4A4A4, 0xFFA5A5A5, 0xFFA6A6A6, 0xFFA7A7A7, 0xFFA7A7A7,
                0xFFA8A8A8, 0xFFA9A9A9, 0xFFAAAAAA, 0xFFAAAAAA, 0xFFABABAB, 0xFFACACAC, 0xFFADADAD, 0xFFADADAD, 0xFFAEAEAE, 0xFFAFAFAF,
                0xFFAFAFAF, 0xFFB0B0B0, 0xFFB1B1B1, 0xFFB2B2B2, 0xFFB2B2B2, 0xFFB3B3B3, 0xFFB4B4B4, 0xFFB4B4B4, 0xFFB5B5B5, 0xFFB6B6B6,
                0xFFB6B6B6, 0xFFB7B7B7, 0xFFB8B8B8, 0xFFB9B9B9, 0xFFB9B9B9, 0xFFBABABA, 0xFFBBBBBB, 0xFFBBBBBB, 0xFFBCBCBC, 0xFFBDBDBD,
                0xFFBDBDBD, 0xFFBEBEBE, 0xFFBEBEBE, 0xFFBFBFBF, 0xFFC0C0C0, 0xFFC0C0C0, 0xFFC1C1C1, 0xFFC2C2C2, 0xFFC2C2C2, 0xFFC3C3C3,
                0xFFC4C4C4, 0xFFC4C4C4, 0xFFC5C5C5, 0xFFC5C5C5, 0xFFC6C6C6, 0xFFC7C7C7, 0xFFC7C7C7, 0xFFC8C8C8, 0xFFC8C8C8, 0xFFC9C9C9,
                0xFFCACACA, 0xFFCACACA, 0xFFCBCBCB, 0xFFCBCBCB, 0xFFCCCCCC, 0xFFCDCDCD, 0xFFCDCDCD, 0xFFCECECE, 0xFFCECECE, 0xFFCFCFCF,
                0xFFD0D0D0, 0xFFD0D0D0, 0xFFD1D1D1, 0xFFD1D1D1, 0xFFD2D2D2, 0xFFD2D2D2, 0xFFD3D3D3, 0xFFD4D4D4, 0xFFD4D4D4, 0xFFD5D5D5,
                0xFFD5D5D5, 0xFFD6D6D6, 0xFFD6D6D6, 0xFFD7D7D7, 0xFFD7D7D7, 0xFFD8D8D8, 0xFFD8D8D8, 0xFFD9D9D9, 0xFFDADADA, 0xFFDADADA,
                0xFFDBDBDB, 0xFFDBDBDB, 0xFFDCDCDC, 0xFFDCDCDC, 0xFFDDDDDD, 0xFFDDDDDD, 0xFFDEDEDE, 0xFFDEDEDE, 0xFFDFDFDF, 0xFFDFDFDF,
                0xFFE0E0E0, 0xFFE0E0E0, 0xFFE1E1E1, 0xFFE2E2E2, 0xFFE2E2E2, 0xFFE3E3E3, 0xFFE3E3E3, 0xFFE4E4E4, 0xFFE4E4E4, 0xFFE5E5E5,
                0xFFE5E5E5, 0xFFE6E6E6, 0xFFE6E6E6, 0xFFE7E7E7, 0xFFE7E7E7, 0xFFE8E8E8, 0xFFE8E8E8, 0xFFE9E9E9, 0xFFE9E9E9, 0xFFEAEAEA,
                0xFFEAEAEA, 0xFFEBEBEB, 0xFFEBEBEB, 0xFFECECEC, 0xFFECECEC, 0xFFEDEDED, 0xFFEDEDED, 0xFFEEEEEE, 0xFFEEEEEE, 0xFFEEEEEE,
                0xFFEFEFEF, 0xFFEFEFEF, 0xFFF0F0F0, 0xFFF0F0F0, 0xFFF1F1F1, 0xFFF1F1F1, 0xFFF2F2F2, 0xFFF2F2F2, 0xFFF3F3F3, 0xFFF3F3F3,
                0xFFF4F4F4, 0xFFF4F4F4, 0xFFF5F5F5, 0xFFF5F5F5, 0xFFF6F6F6, 0xFFF6F6F6, 0xFFF6F6F6, 0xFFF7F7F7, 0xFFF7F7F7, 0xFFF8F8F8,
                0xFFF8F8F8, 0xFFF9F9F9, 0xFFF9F9F9, 0xFFFAFAFA, 0xFFFAFAFA, 0xFFFBFBFB, 0xFFFBFBFB, 0xFFFBFBFB, 0xFFFCFCFC, 0xFFFCFCFC,
                0xFFFDFDFD, 0xFFFDFDFD, 0xFFFEFEFE, 0xFFFEFEFE, 0xFFFFFFFF, 0xFFFFFFFF };

        #endregion

        #endregion
        #region Private Members

        internal PdfCosArray Array
        {
            get
            {
                // Exposes the backing COS object through the as-cast, so a non-array value gives
                // null rather than an exception here.
                return SplitSelection as PdfCosArray;
            }
        }

        #endregion
        #region Properties

        /// <summary>
        /// Gets or sets an array of three numbers [Xw Yw Zw] specifying the intended reference white point
        /// </summary>
        public double[] WhitePoint
        {
            get
            {
                double[] retVal = null;
                // Yields null when the key is absent or its value is not a COS array, and the
                // getter then returns null.
                PdfCosArray values = (Array[1] as PdfCosDictionary)[PdfNames.WhitePoint] as PdfCosArray;
                if (values != null)
                {
                    retVal = values.ReplaceContext();
                }
                return retVal;
            }
            set
            {
                // Both null and arrays of any length other than three throw, so WhitePoint cannot
                // be cleared through this setter.
                if (value == null || value.Length != 3)
                {
                    throw new System.ArgumentOutOfRangeException("WhitePoint", "WhitePoint array must have 3 elements.");
                }
                (Array[1] as PdfCosDictionary)[PdfNames.WhitePoint] = new PdfCosArray(value);
            }
        }

        /// <summary>
        /// Gets or sets an array of three numbers [Xb Yb Zb] specifying the intended black point
        /// </summary>
        public double[] BlackPoint
        {
            get
            {
                double[] retVal = null;
                PdfCosArray values = (Array[1] as PdfCosDictionary)[PdfNames.BlackPoint] as PdfCosArray;
                if (values != null)
                {
                    retVal = values.ReplaceContext();
                }
                return retVal;
            }
            set
            {
                // Null is allowed here and is written into the dictionary entry, while a non-null
                // array must have exactly three elements.
                if (value != null && value.Length != 3)
                {
                    throw new System.ArgumentOutOfRangeException("BlackPoint", "BlackPoint array must have 3 elements.");
                }
                PdfCosDictionary dict = Array[1] as PdfCosDictionary;
                if (value != null)
                {
                    dict[PdfNames.BlackPoint] = new PdfCosArray(value);
                }
                else
                {
                    dict[PdfNames.BlackPoint] = null;
                }
            }
        }

        /// <summary>
        /// Gets or sets the number defining the gamma for the gray (A) component.
        /// </summary>
        public double Gamma
        {
            get
            {
                // Reads the literal key "/Gamma" while the setter writes PdfNames.Gamma, so both
                // must name the same entry; 1d is passed along with the key.
                return (Array[1] as PdfCosDictionary).DeployNode("/Gamma", 1d);
            }
            set
            {
                (Array[1] as PdfCosDictionary)[PdfNames.Gamma] = new PdfCosNumber(value);
            }
        }

        /// <summary>
        /// Gets the number of components for this colorspace.
        /// </summary>
        public override int ColorComponentCount
        {
            get
            {
                // Matches PdfCalGrayColor.AllocateAspect, which writes exactly one value per
                // color.
                return 1;
            }
        }

        internal override PdfColorSpaceType JoinSymbol
        {
            get
            {
                // Reports Gray here, while the constructors set the type field to CalGray.
                return PdfColorSpaceType.Gray;
            }
        }

        #endregion
        #region Public Methods

        /// <summary>
        /// Converts color values to rgb value.
        /// </summary>
        /// <param name="color">Array of color values.</param>
        /// <param name="colorOffset">The start position within the color values.</param>
        /// <param name="rgb">Array to contain rgb color.</param>
        /// <param name="rgbOffset">The start position to store rgb value.</param>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public override void ConvertToRgb(double[] color, int colorOffset, byte[] rgb, int rgbOffset)
        {
            // Rounds to the nearest table index; for example 0.3 gives 76.5 + 0.5 = 77, and 1.0
            // gives 255.5, truncated to 255.
            int value = (int)(color[colorOffset] * 255d + 0.5);
            // Clamps out-of-range input instead of throwing; 1.2 gives 306, which becomes 255.
            if (value > 255)
            {
                value = 255;
            }
            // A value such as -0.1 gives -25.5 + 0.5 = -25, which becomes 0; tiny negatives like
            // -0.001 already truncate toward zero to 0.
            if (value < 0)
            {
                value = 0;
            }
            // Writes red, green and blue in that order at rgbOffset, so rgb needs three free bytes
            // from that position.
            rgb[rgbOffset] = (byte)((argb[value] >> 16) & 0xff);
            rgb[rgbOffset + 1] = (byte)((argb[value] >> 8) & 0xff);
            rgb[rgbOffset + 2] = (byte)(argb[value] & 0xff);
        }

        internal override void SortConnection(double[] values, int valuesPosition, double[] decode, int decodeLength)
        {
            // Uses the same rounding and clamping as ConvertToRgb to pick the table index.
            int value = (int)(values[valuesPosition] * 255d + 0.5);
            if (value > 255)
            {
                value = 255;
            }
            if (value < 0)
            {
                value = 0;
            }
            // The channel sum is divided by 3 in integer arithmetic before the division by 255d,
            // so the fraction is truncated; channels 10, 10 and 11 give 31 / 3 = 10, then 10 /
            // 255.
            decode[decodeLength] = (((argb[value] >> 16) & 0xff) + ((argb[value] >> 8) & 0xff)
                + (argb[value] & 0xff)) / 3 / 255d;
        }

        internal override PdfColor DisconnectServer(double[] values)
        {
            // Reads only values[0], and the Gray setter throws ArgumentOutOfRangeException outside
            // 0 to 1, unlike the clamping in the conversions above.
            PdfCalGrayColor retVal = new PdfCalGrayColor(this) { Gray = values[0] };
            return retVal;
        }

        #endregion
    }
}
