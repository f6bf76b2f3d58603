/*
 * Models a PDF Separation color space, kept as a four-element array of the family name, the
 * colorant name, the alternate color space and the tint transform function. Both constructors fill
 * the alternateColorSpace and tintTransform fields to mirror array elements 2 and 3, and the
 * setters replace the field and the array element together. Colors in this space carry one tint.
 * To reach RGB or the alternate space's components, the tint is run through the function and the
 * results are handed to the alternate space. Converted RGB bytes are memoized per tint in
 * rgbCache.
 */
using System.ComponentModel;
using System.Collections.Generic;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.PdfFunctions;

namespace Mivoza.Pdf.Graphics
{
    public class PdfSeparationColorSpace : PdfColorSpace
    {
        PdfFunction tintTransform;
        PdfColorSpace alternateColorSpace;
        Dictionary<double, byte[]> rgbCache;

        internal PdfSeparationColorSpace(PdfCosArray array)
            : base(array)
        {
            PdfCosObject cosValue = this.CosArray.SortPath(2);
            alternateColorSpace = CreateFromCosColorSpace(cosValue);

            // If element 3 is not a dictionary, tintTransform is left null.
            var func = this.CosArray[3] as PdfCosDictionary;
            if (func != null)
                tintTransform = PdfFunction.CreateFromCosFunction(func);

            type = PdfColorSpaceType.Separation;

            // SCN and scn are the PDF operators for setting stroke and fill colors in this space.
            strokeOperator = "SCN";
            fillOperator = "scn";

            rgbCache = new Dictionary<double, byte[]>();
        }

        /// <summary>
        /// Creates new instance of the <see cref="PdfSeparationColorSpace"/> class.
        /// </summary>
        public PdfSeparationColorSpace()
            : base(new PdfCosArray())
        {
            CosArray.Add(PdfNames.Separation);
            // A new space defaults to the All colorant with a CMYK alternate.
            CosArray.Add(PdfNames.All);
            alternateColorSpace = new PdfCmykColorSpace();
            CosArray.Add(alternateColorSpace.CosObject);

            // The PostScript code duplicates the input tint three times, giving four equal CMYK
            // values: tint 0.3 maps to C, M, Y and K of 0.3 each, which matches the four 0 to 1
            // pairs in Range.
            tintTransform = new PdfPostScriptFunction { Domain = new double[] { 0, 1 }, Range = new double[] { 0, 1, 0, 1, 0, 1, 0, 1 } };
            (tintTransform as PdfPostScriptFunction).PostScript = System.Text.Encoding.ASCII.GetBytes("{dup dup dup}");
            CosArray.Add(tintTransform.CosDictionary);

            type = PdfColorSpaceType.Separation;

            strokeOperator = "SCN";
            fillOperator = "scn";

            rgbCache = new Dictionary<double, byte[]>();
        }

        internal PdfCosArray CosArray
        {
            get { return this.CosObject as PdfCosArray; }
        }

        /// <summary>
        /// Returns the transform function.
        /// </summary>
        public PdfFunction TintTransform
        {
            get { return tintTransform; }
            set
            {
                if (value == null)
                    throw new System.ArgumentNullException("TintTransform", "TintTransform cannot be null");

                tintTransform = value;
                CosArray[3] = tintTransform.CosDictionary;
            }
        }

        /// <summary>
        /// Gets or sets the colorant of this color space.
        /// </summary>
        public string Colorant
        {
            get
            {
                // The stored name begins with a slash, which is stripped before unescaping; the
                // setter escapes the value and prepends the slash again.
                return NetStandard.PdfSyntaxHelper.UnescapeName(CosArray.GetElementAsString(1).Substring(1));
            }
            set
            {
                if (value == null || value.Length == 0)
                    throw new System.ArgumentNullException("Colorant", "Colorant cannot be null or empty.");

                CosArray[1] = new PdfCosName("/" + NetStandard.PdfSyntaxHelper.EscapeName(value));
            }
        }

        /// <summary>
        /// Gets or sets the alternate color space.
        /// </summary>
        public PdfColorSpace AlternateColorSpace
        {
            get
            {
                return alternateColorSpace;
            }
            set
            {
                if (value == null)
                    throw new System.ArgumentNullException("AlternateColorSpace", "AlternateColorSpace cannot be null");

                alternateColorSpace = value;
                CosArray[2] = this.alternateColorSpace.CosObject;
            }
        }

        /// <summary>
        /// See base class.
        /// </summary>
        public override int ColorComponentCount
        {
            get { return 1; }
        }

        /// <summary>
        /// See base class.
        /// </summary>
        internal override PdfColorSpaceType JoinSymbol
        {
            // Reports the alternate space's value rather than Separation.
            get { return alternateColorSpace.JoinSymbol; }
        }

        /// <summary>
        /// See base class.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public override void ConvertToRgb(double[] color, int colorOffset, byte[] rgb, int rgbOffset)
        {
            byte[] colors;

            // The cache is keyed by the tint in color[colorOffset], so each tint value is converted
            // through the function only once.
            double tint = color[colorOffset];
            if (rgbCache.ContainsKey(tint))
            {
                colors = rgbCache[tint];
                rgb[rgbOffset] = colors[0];
                rgb[rgbOffset + 1] = colors[1];
                rgb[rgbOffset + 2] = colors[2];
            }
            else
            {
                colors = new byte[3];
                // On a cache miss the alternate space writes straight into rgb, and those three
                // bytes are then copied into a new array, so the cache entry does not share the
                // caller's buffer.
                double[] cs = tintTransform.Calculate(new double[] { tint });
                alternateColorSpace.ConvertToRgb(cs, 0, rgb, rgbOffset);
                colors[0] = rgb[rgbOffset];
                colors[1] = rgb[rgbOffset + 1];
                colors[2] = rgb[rgbOffset + 2];
                rgbCache[tint] = colors;
            }
        }

        internal override void SortConnection(double[] lastVariable, int valuesPosition, double[] variableCache, int variableLength)
        {
            // The tint becomes the alternate space's components, which that space then writes into
            // variableCache, so the number of values written is set by the alternate space.
            double[] rgb = this.tintTransform.Calculate(new double[] { lastVariable[valuesPosition] });
            alternateColorSpace.SortConnection(rgb, 0, variableCache, variableLength);
        }

        internal override PdfColor DisconnectServer(double[] lastVariable)
        {
            // Only the first value is read, and the Tint setter clamps it to 0 to 1.
            return new PdfSeparationColor(this) { Tint = lastVariable[0] };
        }
    }
}
