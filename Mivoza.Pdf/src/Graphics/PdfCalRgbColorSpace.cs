/*
 * Holds a CalRGB colour space as a two-element COS array, the /CalRGB name followed by a parameter
 * dictionary, and converts its colours to RGB. WhitePoint, BlackPoint, Gamma and Matrix each read
 * and write one entry of that dictionary at index 1. ConvertToRgb and SortConnection share a
 * conversion path: quantise and gamma-correct each component, map through Matrix to XYZ, apply the
 * XYZ-to-linear-sRGB matrix and the sRGB transfer curve, then clamp. ConvertToRgb outputs bytes,
 * SortConnection outputs doubles in 0..1, and both use the shared workComponents scratch buffer.
 */
using System;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.Graphics
{
    /// <summary>
    /// Represents a PDF CalRGB color space.
    /// </summary>
    public class PdfCalRgbColorSpace : PdfColorSpace
    {

        /// <summary>
        /// Gets CopyCondition array used to initialize color space.
        /// </summary>
        internal PdfCosArray CopyCondition
        {
            get
            {
                // Returns the backing COS object as an array, or null when it is not one; every
                // property below indexes element 1 of it as the parameter dictionary.
                return SplitSelection as PdfCosArray;
            }
        }

        /// <summary>
        /// Gets or sets WhitePoint of the current color space.
        /// </summary>
        public double[] WhitePoint
        {
            get
            {
                double[] whitePoint = null;
                // The explicit cast throws when element 1 is not a dictionary; a missing or
                // non-array WhitePoint entry makes the getter return null.
                PdfCosArray whitePointArray = ((PdfCosDictionary)CopyCondition[1])[PdfNames.WhitePoint] as PdfCosArray;
                if (whitePointArray != null)
                {
                    whitePoint = whitePointArray.ReplaceContext();
                }
                return whitePoint;
            }

            set
            {
                // WhitePoint cannot be cleared: null or any length other than three throws, unlike
                // the optional entries below, which accept null.
                if (value == null || value.Length != 3)
                {
                    throw new ArgumentOutOfRangeException("WhitePoint", "WhitePoint array must have 3 elements.");
                }
                ((PdfCosDictionary)CopyCondition[1])[PdfNames.WhitePoint] = new PdfCosArray(value);
            }
        }

        /// <summary>
        /// Gets or sets BlackPoint of the current color space.
        /// </summary>
        public double[] BlackPoint
        {
            get
            {
                double[] blackPoint = null;
                PdfCosArray blackPointArray = ((PdfCosDictionary)CopyCondition[1])[PdfNames.BlackPoint] as PdfCosArray;
                if (blackPointArray != null)
                {
                    blackPoint = blackPointArray.ReplaceContext();
                }
                return blackPoint;
            }

            set
            {
                // Null skips the length check and clears the entry in the else branch below; a
                // non-null array must hold exactly one value per component.
                if (value != null)
                {
                    if (value.Length != 3)
                    {
                        throw new ArgumentOutOfRangeException("BlackPoint", "BlackPoint array must have 3 elements.");
                    }
                }
                PdfCosDictionary dic = (PdfCosDictionary)CopyCondition[1];
                if (value != null)
                {
                    dic[PdfNames.BlackPoint] = new PdfCosArray(value);
                }
                else
                {
                    // Assigns null to the BlackPoint key, so the getter's array cast yields null
                    // and it reports no black point.
                    dic[PdfNames.BlackPoint] = null;
                }
            }
        }

        /// <summary>
        /// Gets or sets Gamma of the current color space.
        /// </summary>
        public double[] Gamma
        {
            get
            {
                double[] gamma = null;
                PdfCosArray gammaArray = ((PdfCosDictionary)CopyCondition[1])[PdfNames.Gamma] as PdfCosArray;
                if (gammaArray != null)
                {
                    // Gamma is read as one exponent per component, in A, B, C order, as
                    // ConvertToRgb applies it.
                    gamma = gammaArray.ReplaceContext();
                }
                return gamma;
            }

            set
            {
                if (value != null)
                {
                    if (value.Length != 3)
                    {
                        throw new ArgumentOutOfRangeException("Gamma", "Gamma array must have 3 elements.");
                    }
                }
                PdfCosDictionary dic = (PdfCosDictionary)CopyCondition[1];
                if (value != null)
                {
                    dic[PdfNames.Gamma] = new PdfCosArray(value);
                }
                else
                {
                    dic[PdfNames.Gamma] = null;
                }
            }
        }

        /// <summary>
        /// Gets or sets Matrix of the current color space.
        /// </summary>
        public double[] Matrix
        {
            get
            {
                double[] matrix = null;
                PdfCosArray matrixArray = ((PdfCosDictionary)CopyCondition[1])[PdfNames.Matrix] as PdfCosArray;
                if (matrixArray != null)
                {
                    matrix = matrixArray.ReplaceContext();
                }
                return matrix;
            }

            set
            {
                if (value != null)
                {
                    // Nine values form three groups of three, one group per component;
                    // ConvertToRgb reads matrix[0], [3] and [6] for X, so each group holds the X,
                    // Y, Z contribution of one component.
                    if (value.Length != 9)
                    {
                        throw new ArgumentOutOfRangeException("Matrix", "Matrix array must have 9 elements.");
                    }
                }
                PdfCosDictionary dic = (PdfCosDictionary)CopyCondition[1];
                if (value != null)
                {
                    dic[PdfNames.Matrix] = new PdfCosArray(value);
                }
                else
                {
                    dic[PdfNames.Matrix] = null;
                }
            }
        }

        /// <summary>
        /// Wraps an existing CalRGB array found while parsing; its contents are not checked, so a
        /// missing or malformed dictionary only shows up when a property is read.
        /// </summary>
        internal PdfCalRgbColorSpace(PdfCosArray cosArray)
            : base(cosArray)
        {
            type = PdfColorSpaceType.CalRgb;
            // Scratch buffer for the conversions below, which use only its first three slots;
            // because it is per instance, conversions on the same space overwrite each other's
            // intermediate values.
            this.workComponents = new double[32];
        }

        /// <summary>
        /// Creates new PDF CalRGB color space.
        /// </summary>
        public PdfCalRgbColorSpace()
            : base(new PdfCosArray())
        {
            // The name and the dictionary must be added before the WhitePoint setter runs, because
            // that setter indexes element 1.
            CopyCondition.Add(PdfNames.CalRGB);
            CopyCondition.Add(new PdfCosDictionary());
            WhitePoint = new double[3] { 0.9505, 1.0, 1.089 };
            type = PdfColorSpaceType.CalRgb;
            workComponents = new double[32];
        }

        /// <summary>
        /// Gets the number of color component in the current color space.
        /// </summary>
        public override int ColorComponentCount
        {
            get
            {
                // Always three components (A, B, C), matching the three gamma values and the three
                // matrix groups.
                return 3;
            }
        }

        internal override PdfColorSpaceType JoinSymbol
        {
            get
            {
                // Reports Rgb, which matches the three values in 0..1 that SortConnection writes.
                return PdfColorSpaceType.Rgb;
            }
        }

        private double[] workComponents;

        /// <summary>
        /// <para>
        /// Converts color represented by current colorspace to RGB color.
        /// Calling this method instead of ToRgbColor of the PdfColor for CalRGB colors have better performance.
        /// </para>
        /// <para>
        /// If passed color parameter is not PdfCalRgbColor exception with be thrown in DEBUG mode.
        /// </para>
        /// </summary>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public override void ConvertToRgb(double[] color, int colorOffset, byte[] rgb, int rgbOffset)
        {
            // When Gamma is absent, an exponent of 1.0 leaves each quantised component unchanged.
            double[] gamma = Gamma;
            if (gamma == null)
            {
                gamma = new double[3] { 1.0, 1.0, 1.0 };
            }

            // Reads three values starting at colorOffset, so color must hold at least colorOffset
            // + 3 entries.
            Array.Copy(color, colorOffset, workComponents, 0, 3);
            for (int i = 0; i < 3; i++)
            {
                // Quantises each component to 0..255 before the gamma is applied; for example 0.5
                // becomes (int)(128.0) = 128.
                workComponents[i] = (int)(255.0 * workComponents[i] + 0.5);
                // Example with gamma 2.2: 128/255 = 0.50196, raised to 2.2 gives 0.2195, times 255
                // plus 0.5 gives 56.47, which truncates to 56; the next line turns this into
                // 56/255 = 0.2196.
                workComponents[i] = (int)(255.0 * Math.Pow(workComponents[i] / 255.0, gamma[i]) + 0.5);
                workComponents[i] = workComponents[i] / 255.0;
            }

            double[] matrix = Matrix;
            if (matrix == null)
            {
                // The identity matrix used when Matrix is absent passes the gamma-corrected A, B
                // and C straight through as X, Y and Z.
                matrix = new double[9] { 1.0, 0.0, 0.0, 0.0, 1.0, 0.0, 0.0, 0.0, 1.0 };
            }

            double x = matrix[0] * workComponents[0] + matrix[3] * workComponents[1] + matrix[6] * workComponents[2];
            double y = matrix[1] * workComponents[0] + matrix[4] * workComponents[1] + matrix[7] * workComponents[2];
            double z = matrix[2] * workComponents[0] + matrix[5] * workComponents[1] + matrix[8] * workComponents[2];

            double[] tempRgb = new double[3];
            // The standard XYZ-to-linear-sRGB matrix; its results can fall outside 0..1 and are
            // clamped only after encoding.
            tempRgb[0] = x * 3.240479 - y * 1.53715 - z * 0.498535;
            tempRgb[1] = -x * 0.969256 + y * 1.875992 + z * 0.041556;
            tempRgb[2] = x * 0.055648 - y * 0.204043 + z * 1.057311;

            for (int i = 0; i < 3; i++)
            {
                // sRGB transfer curve: a linear segment up to 0.0031308, then 1.055·v^(1/2.4) −
                // 0.055; for example 0.2 becomes 0.4845. Negative values take the linear branch
                // and stay negative until the clamp on the next line.
                tempRgb[i] = tempRgb[i] <= 0.0031308 ? 12.92 * tempRgb[i] : 1.055 * Math.Pow(tempRgb[i], 0.4166666666666667) - 0.055;
                tempRgb[i] = tempRgb[i] > 1.0 ? 1.0 : tempRgb[i] < 0.0 ? 0.0 : tempRgb[i];
            }

            // Scales to 0..255 and rounds half up; 0.4845 × 255 + 0.5 = 124.05, giving byte 124.
            // The clamp above keeps the cast within byte range.
            rgb[rgbOffset] = (byte)(tempRgb[0] * 255.0 + 0.5);
            rgb[rgbOffset + 1] = (byte)(tempRgb[1] * 255.0 + 0.5);
            rgb[rgbOffset + 2] = (byte)(tempRgb[2] * 255.0 + 0.5);
        }

        /// <summary>
        /// Same path as ConvertToRgb, but it leaves doubles in 0..1 in destination rather than
        /// bytes; destination needs room for three values at destinationOffset.
        /// </summary>
        internal override void SortConnection(double[] source, int sourceOffset, double[] destination, int destinationOffset)
        {
            double[] gamma = Gamma;
            if (gamma == null)
            {
                gamma = new double[3] { 1.0, 1.0, 1.0 };
            }

            Array.Copy(source, sourceOffset, this.workComponents, 0, 3);
            for (int i = 0; i < 3; i++)
            {
                this.workComponents[i] = (int)(255.0 * this.workComponents[i] + 0.5);
                this.workComponents[i] = (int)(255.0 * Math.Pow(this.workComponents[i] / 255.0, gamma[i]) + 0.5);
                this.workComponents[i] = this.workComponents[i] / 255.0;
            }

            double[] matrix = Matrix;
            if (matrix == null)
            {
                matrix = new double[9] { 1.0, 0.0, 0.0, 0.0, 1.0, 0.0, 0.0, 0.0, 1.0 };
            }

            double x = matrix[0] * this.workComponents[0] + matrix[3] * this.workComponents[1] + matrix[6] * this.workComponents[2];
            double y = matrix[1] * this.workComponents[0] + matrix[4] * this.workComponents[1] + matrix[7] * this.workComponents[2];
            double z = matrix[2] * this.workComponents[0] + matrix[5] * this.workComponents[1] + matrix[8] * this.workComponents[2];

            // The raw matrix results are stored in destination first and then encoded and clamped
            // in place by the loop below.
            destination[destinationOffset] = x * 3.240479 - y * 1.53715 - z * 0.498535;
            destination[destinationOffset + 1] = -x * 0.969256 + y * 1.875992 + z * 0.041556;
            destination[destinationOffset + 2] = x * 0.055648 - y * 0.204043 + z * 1.057311;

            for (int i = 0; i < 3; i++)
            {
                destination[destinationOffset + i] = destination[destinationOffset + i] <= 0.0031308 ? 12.92 * destination[destinationOffset + i] : 1.055 * Math.Pow(destination[destinationOffset + i], 0.4166666666666667) - 0.055;
                destination[destinationOffset + i] = destination[destinationOffset + i] > 1.0 ? 1.0 : destination[destinationOffset + i] < 0.0 ? 0.0 : destination[destinationOffset + i];
            }
        }

        internal override PdfColor DisconnectServer(double[] components)
        {
            // Builds a colour bound to this space from the first three entries of components, as
            // red, green and blue.
            return new PdfCalRgbColor(this) { Red = components[0], Green = components[1], Blue = components[2] };
        }
    }
}
