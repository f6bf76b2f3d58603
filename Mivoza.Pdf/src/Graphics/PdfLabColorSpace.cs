/*
 * Wraps a Lab color space stored as a two-element COS array: a name at index 0 and a parameter
 * dictionary at index 1. The WhitePoint, BlackPoint and Range properties read and write arrays in
 * that dictionary, converting between double arrays and COS arrays. Two conversion methods turn
 * three L, A, B components into RGB, one as bytes 0–255 and one as doubles 0–1. DisconnectServer
 * builds a color bound to this space from three values.
 */
using System;
using System.ComponentModel;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.Graphics
{
    /// <summary>
    /// Defines Lab color space.
    /// </summary>
    public class PdfLabColorSpace : PdfColorSpace
    {
        /// <summary>
        /// Wraps an existing array without adding entries, so every property accessor assumes the
        /// array already holds a dictionary at index 1.
        /// </summary>
        internal PdfLabColorSpace(PdfCosArray array) : base(array)
        {
            type = PdfColorSpaceType.Lab;
        }

        /// <summary>
        /// Initializes new PdfLabColorSpace instance.
        /// </summary>
        public PdfLabColorSpace() : base(new PdfCosArray())
        {
            // Order matters: the name must land at index 0 and the dictionary at index 1, because
            // each accessor reads index 1 directly and the WhitePoint assignment below needs the
            // dictionary to exist.
            CloseActivator.Add(PdfNames.Lab);

            CloseActivator.Add(new PdfCosDictionary());

            // A three-element white point is set at construction, since the WhitePoint setter
            // rejects null and the getter would otherwise return null.
            WhitePoint = new double[] { 0.9505, 1.0000, 1.0890 };

            type = PdfColorSpaceType.Lab;
        }

        internal PdfCosArray CloseActivator
        {
            get
            {
                // The "as" cast yields null if the base object is not an array, and then indexing
                // in the accessors throws a NullReferenceException.
                return SplitSelection as PdfCosArray;
            }
        }

        /// <summary>
        /// Gets or sets white point as array containing three numbers.
        /// </summary>
        public double[] WhitePoint
        {
            get
            {
                double[] whitePoint = null;

                // A missing key or a non-array value makes the cast give null, so the getter
                // returns null rather than throwing.
                PdfCosArray cosArray = (CloseActivator[1] as PdfCosDictionary)[PdfNames.WhitePoint] as PdfCosArray;

                if (cosArray != null)
                {
                    whitePoint = cosArray.ReplaceContext();
                }

                return whitePoint;
            }

            set
            {
                // Unlike BlackPoint and Range, null is rejected here, so a white point cannot be
                // cleared through this setter.
                if (value == null || value.Length != 3)
                {
                    throw new ArgumentOutOfRangeException(nameof(WhitePoint), "WhitePoint array must have 3 elements.");
                }

                (CloseActivator[1] as PdfCosDictionary)[PdfNames.WhitePoint] = new PdfCosArray(value);
            }
        }

        /// <summary>
        /// Gets or sets black point as array containing three numbers.
        /// </summary>
        public double[] BlackPoint
        {
            get
            {
                double[] blackPoint = null;

                PdfCosArray cosArray = (CloseActivator[1] as PdfCosDictionary)[PdfNames.BlackPoint] as PdfCosArray;

                if (cosArray != null)
                {
                    blackPoint = cosArray.ReplaceContext();
                }

                return blackPoint;
            }

            set
            {
                if (value != null)
                {
                    if (value.Length != 3)
                    {
                        throw new ArgumentOutOfRangeException(nameof(BlackPoint), "BlackPoint array must have 3 elements.");
                    }
                }

                // Validation runs before the dictionary is touched, so a wrong-length array leaves
                // the existing entry unchanged.
                PdfCosDictionary labDict = CloseActivator[1] as PdfCosDictionary;

                if (value != null)
                {
                    labDict[PdfNames.BlackPoint] = new PdfCosArray(value);
                }
                else
                {
                    // Null writes null under the key instead of an array, after which the getter
                    // returns null.
                    labDict[PdfNames.BlackPoint] = null;
                }
            }
        }

        /// <summary>
        /// Gets or sets range of the component values as array containing four numbers.
        /// </summary>
        public double[] Range
        {
            get
            {
                double[] range = null;

                PdfCosArray cosArray = (CloseActivator[1] as PdfCosDictionary)[PdfNames.Range] as PdfCosArray;

                if (cosArray != null)
                {
                    range = cosArray.ReplaceContext();
                }

                return range;
            }

            set
            {
                if (value != null)
                {
                    // Range takes four numbers, unlike the three-element white and black points.
                    if (value.Length != 4)
                    {
                        throw new ArgumentOutOfRangeException(nameof(Range), "Range array must have 4 elements.");
                    }
                }

                PdfCosDictionary labDict = CloseActivator[1] as PdfCosDictionary;

                if (value != null)
                {
                    labDict[PdfNames.Range] = new PdfCosArray(value);
                }
                else
                {
                    labDict[PdfNames.Range] = null;
                }
            }
        }

        /// <summary>
        /// Gets component count.
        /// </summary>
        public override int ColorComponentCount
        {
            get
            {
                // Always three components, read in the order L, A, B by the conversion methods.
                return 3;
            }
        }

        /// <summary>
        /// Gets rgb marker for graphics state.
        /// </summary>
        internal override PdfColorSpaceType JoinSymbol
        {
            get 
            {
                // Reports Rgb rather than Lab, matching the RGB output of both conversion methods.
                return PdfColorSpaceType.Rgb;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public override void ConvertToRgb(double[] color, int colorOffset, byte[] rgb, int rgbOffset)
        {
            // Reads three consecutive components starting at colorOffset and writes three bytes
            // starting at rgbOffset.
            double L = color[colorOffset];
            double A = color[colorOffset + 1];
            double B = color[colorOffset + 2];

            // Inverts the Lab encoding: for L=100 and A=B=0, fy, fx and fz are all 1, so each d
            // value is 1.
            double fy = (L + 16) / 116;
            double fx = fy + (A / 500);
            double fz = fy - (B / 200);

            double eps = 6.0 / 29;

            // Values at or above eps (about 0.2069) are cubed, and lower values use a linear
            // segment. For L=0, fy=16/116 equals 4/29, so d2 becomes 0.
            double d1 = fx >= eps ? fx * fx * fx : 3 * eps * eps * (fx - 4 / 29.0);
            double d2 = fy >= eps ? fy * fy * fy : 3 * eps * eps * (fy - 4 / 29.0);
            double d3 = fz >= eps ? fz * fz * fz : 3 * eps * eps * (fz - 4 / 29.0);

            const double XW = 0.830026;
            const double YW = 1.05452;
            const double ZW = 1.1003;

            // A linear matrix maps the three d values to RGB, and each channel is then scaled by
            // its own constant factor.
            double r = (3.240449 * d1 - 1.537136 * d2 - 0.498531 * d3) * XW;
            double g = (-0.969265 * d1 + 1.876011 * d2 + 0.04155600070953369 * d3) * YW;
            double b = (0.055643 * d1 - 0.204026 * d2 + 1.057229 * d3) * ZW;

            // Each channel is clamped to [0,1], square-rooted, scaled to 255, and has 0.5 added
            // before the truncating cast. For r=0.25 this gives sqrt 0.5, then 127.5+0.5, then
            // 128.
            rgb[rgbOffset] = (byte)(Math.Sqrt(r < 0 ? 0 : r > 1 ? 1 : r) * 255.0 + 0.5);
            rgb[rgbOffset + 1] = (byte)(Math.Sqrt(g < 0 ? 0 : g > 1 ? 1 : g) * 255.0 + 0.5);
            rgb[rgbOffset + 2] = (byte)(Math.Sqrt(b < 0 ? 0 : b > 1 ? 1 : b) * 255.0 + 0.5);
        }

        /// <summary>
        /// Uses the same math as ConvertToRgb but writes doubles in [0,1] without the 255 scale, so
        /// a change to one method must be made to the other.
        /// </summary>
        internal override void SortConnection(double[] color, int colorOffset, double[] rgb, int rgbOffset)
        {
            double L = color[colorOffset];
            double A = color[colorOffset + 1];
            double B = color[colorOffset + 2];

            double fy = (L + 16) / 116;
            double fx = fy + (A / 500);
            double fz = fy - (B / 200);

            double eps = 6.0 / 29;

            double d1 = fx >= eps ? fx * fx * fx : 3 * eps * eps * (fx - 4 / 29.0);
            double d2 = fy >= eps ? fy * fy * fy : 3 * eps * eps * (fy - 4 / 29.0);
            double d3 = fz >= eps ? fz * fz * fz : 3 * eps * eps * (fz - 4 / 29.0);
            
            const double XW = 0.830026;
            const double YW = 1.05452;
            const double ZW = 1.1003;

            double r = (3.240449 * d1 - 1.537136 * d2 - 0.498531 * d3) * XW;
            double g = (-0.969265 * d1 + 1.876011 * d2 + 0.04155600070953369 * d3) * YW;
            double b = (0.055643 * d1 - 0.204026 * d2 + 1.057229 * d3) * ZW;

            rgb[rgbOffset] = Math.Sqrt(r < 0 ? 0 : r > 1 ? 1 : r);
            rgb[rgbOffset + 1] = Math.Sqrt(g < 0 ? 0 : g > 1 ? 1 : g);
            rgb[rgbOffset + 2] = Math.Sqrt(b < 0 ? 0 : b > 1 ? 1 : b);
        }

        internal override PdfColor DisconnectServer(double[] values)
        {
            // Uses only the first three values; a shorter array throws IndexOutOfRangeException,
            // and extra entries are ignored.
            return new PdfLabColor(this) {L = values[0], A = values[1], B = values[2]};
        }
    }
}
