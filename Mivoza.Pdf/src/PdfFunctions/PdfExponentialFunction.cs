/*
 * Wraps a PDF function dictionary of type 2 and evaluates it. C0, C1, Exponent, Domain and Range
 * are read from and written to the shared CosDictionary, so every read reflects the dictionary's
 * current entries. Calculate gets the output count from OutputConstraint and fills in missing or
 * short coefficient arrays and a default range. It then clamps the first input to Domain, raises
 * it to Exponent, interpolates each output between C0 and C1 and clips it to Range.
 */
using System;
using System.ComponentModel;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.PdfFunctions
{
    public class PdfExponentialFunction : PdfFunction
    {
        /// <summary>
        /// Wraps an existing dictionary as it is, without setting FunctionType;
        /// CreateFromCosFunction uses it when FunctionType is 2.
        /// </summary>
        internal PdfExponentialFunction(PdfCosDictionary dictionary)
            : base(dictionary)
        {
        }

        /// <summary>
        /// The base constructor has already created an empty dictionary, so this only marks it as
        /// type 2.
        /// </summary>
        public PdfExponentialFunction()
        {
            CosDictionary[PdfNames.FunctionType] = new PdfCosNumber(2.0);
        }

        /// <summary>
        /// Sets four outputs, each in [0,1], with C0 zeros; C1 is not set, so Calculate treats it
        /// as ones.
        /// </summary>
        internal PdfExponentialFunction(bool init)
            : this()
        {
            Domain = new double[] { 0, 1 };
            // Eight values make four [min, max] pairs, which OutputConstraint turns into four
            // outputs.
            Range = new double[] { 0, 1, 0, 1, 0, 1, 0, 1 };
            Exponent = 1.0;
            C0 = new double[] { 0.0, 0.0, 0.0, 0.0 };
            CosDictionary[PdfNames.FunctionType] = new PdfCosNumber(2.0);
        }

        /// <summary>
        /// Goes through the base parameterless constructor, so a new dictionary is created; a null
        /// c0 or c1 stores null under its key, and the int exponent is stored as a number.
        /// </summary>
        public PdfExponentialFunction(double[] c0, double[] c1, int exponent)
        {
            C0 = c0;
            C1 = c1;
            Exponent = exponent;
            CosDictionary[PdfNames.FunctionType] = new PdfCosNumber(2.0);
        }

        public double[] C0
        {
            // Returns null when the entry is absent or is not an array, which Calculate turns into
            // zeros.
            get
            {
                double[] result = null;

                if (CosDictionary[PdfNames.C0] is PdfCosArray)
                {
                    result = ((PdfCosArray)(CosDictionary[PdfNames.C0])).ReplaceContext();
                }

                return result;
            }
            set
            {
                if (value != null)
                {
                    CosDictionary[PdfNames.C0] = new PdfCosArray(value);
                }
                else
                {
                    CosDictionary[PdfNames.C0] = null;
                }
            }
        }

        public double[] C1
        {
            // A null here, from an absent or non-array entry, makes Calculate use ones for every
            // output.
            get
            {
                double[] result = null;

                if (CosDictionary[PdfNames.C1] is PdfCosArray)
                {
                    result = ((PdfCosArray)(CosDictionary[PdfNames.C1])).ReplaceContext();
                }

                return result;
            }

            set
            {
                if (value != null)
                {
                    CosDictionary[PdfNames.C1] = new PdfCosArray(value);
                }
                else
                {
                    CosDictionary[PdfNames.C1] = null;
                }
            }
        }

        public double Exponent
        {
            get
            {
                return CosDictionary.DeployNode("/N", 0);
            }
            set
            {
                CosDictionary[PdfNames.N] = new PdfCosNumber(value);
            }
        }

        /// <summary>
        /// Falls back in order to Range pairs, then C0 length, then C1 length, then 1; for example,
        /// no Range and C0 = {0, 0, 0} gives 3.
        /// </summary>
        internal override int OutputConstraint
        {
            get
            {
                int output = base.OutputConstraint;

                if (output == 0)
                {
                    double[] c0 = C0;

                    if (c0 != null)
                    {
                        output = c0.Length;
                    }
                    else
                    {
                        double[] c1 = C1;

                        if (c1 != null)
                        {
                            output = c1.Length;
                        }
                        else
                        {
                            output = 1;
                        }
                    }
                }
                return output;
            }
        }

        /// <summary>
        /// Hides Calculate from IntelliSense in other assemblies, but it can still be called.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public override double[] Calculate(double[] input)
        {
            // Implementation of the exponential function transform.
            double[] C0; // output values at input 0
            double[] C1; // output values at input 1
            double[] range; // range values
            int i;
            // This count sizes every array below, so all per-output indexing runs from 0 to
            // numOutputs - 1.
            int numOutputs = OutputConstraint;

            C0 = this.C0;
            if (C0 == null)
            {
                // Missing C0 becomes zeros and missing C1 ones here, and short arrays are padded
                // with zeros to the output count.
                C0 = new double[numOutputs]; // default is { 0.0 }
            }
            else if (C0.Length < numOutputs)
            {
                Array.Resize(ref C0, numOutputs);
            }

            C1 = this.C1;
            if (C1 == null)
            {
                C1 = new double[numOutputs]; // default is { 1.0 }
                for (i = 0; i < numOutputs; i++)
                {
                    C1[i] = 1.0;
                }
            }
            else if (C1.Length < numOutputs)
            {
                // Because padding uses zeros rather than ones, extra outputs interpolate from C0
                // toward 0.
                Array.Resize(ref C1, numOutputs);
            }

            range = Range;
            // Without a Range, every output is clipped to [0, 1].
            if (range == null)
            {
                range = new double[2 * numOutputs];
                for (i = 0; i < range.Length; i += 2)
                {
                    range[i] = 0.0;
                    range[i + 1] = 1.0;
                }
            }

            double[] domain = Domain;
            double exponent = Exponent;

            double resultingExpressionValue1;

            // Only the first input is used, and an empty input array throws
            // IndexOutOfRangeException.
            double x = input[0];
            if (domain != null && domain.Length >= 2)
            {
                x = x > domain[1] ? domain[1] : x < domain[0] ? domain[0] : x;
            }

            // For x = 0.5 and exponent 2 this gives 0.25.
            resultingExpressionValue1 = Math.Pow(x, exponent);


            double[] fResult = new double[numOutputs];
            for (int j = 0; j < numOutputs; j++)
            {
                // With C0 = 0.2, C1 = 0.6 and a factor of 0.25, the output is 0.2 + 0.25 * 0.4 =
                // 0.3.
                fResult[j] = C0[j] + resultingExpressionValue1 * (C1[j] - C0[j]);

                // Clipping the value by the range
                if (2 * j + 1 < range.Length)
                {
                    // The guard above skips clipping when an output has no complete pair;
                    // otherwise a value above range[2j+1] becomes that maximum and one below
                    // range[2j] becomes that minimum.
                    fResult[j] = fResult[j] > range[2 * j + 1] ? range[2 * j + 1] : fResult[j] < range[2 * j] ?
                        range[2 * j] : fResult[j];
                }
            }
            return fResult;
        }
    }
}
