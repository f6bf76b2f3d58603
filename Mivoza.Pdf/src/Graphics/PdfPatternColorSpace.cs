/*
 * Describes a PDF Pattern colour space as a COS array and records which content-stream operators
 * set colours in it. Colours built from it carry no component values of their own.
 */
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.Graphics
{
    /// <summary>
    /// Represents pattern color space.
    /// </summary>
    public class PdfPatternColorSpace : PdfColorSpace
    {
        #region ctor

        private PdfPattern pattern;

        /// <summary>
        /// Initializes a new instance of the PdfPatternColorSpace class with specified pattern.
        /// </summary>
        /// <param name="pattern"></param>
        public PdfPatternColorSpace(PdfPattern pattern)
            : base(new PdfCosArray())
        {
            this.pattern = pattern;
            this.type = PdfColorSpaceType.Pattern;
            this.strokeOperator = "SCN";
            this.fillOperator = "scn";

            // Builds the array [/Pattern /DeviceRGB]; in PDF, the second entry is the underlying
            // space that supplies the colour components of uncoloured patterns.
            this.Array.Add(PdfNames.Pattern);
            this.Array.Add(PdfNames.DeviceRGB);
        }

        /// <summary>
        /// Wraps an existing array without a pattern, so Pattern returns null for spaces made this
        /// way.
        /// </summary>
        internal PdfPatternColorSpace(PdfCosArray array)
            : base(array)
        {
            this.type = PdfColorSpaceType.Pattern;
            this.strokeOperator = "SCN";
            this.fillOperator = "scn";
        }

        #endregion

        #region Properties

        internal PdfCosArray Array
        {
            get
            {
                return this.CosObject as PdfCosArray;
            }
        }

        /// <summary>
        /// Gets the pattern assigned to current color space.
        /// </summary>
        public PdfPattern Pattern
        {
            get
            {
                return pattern;
            }
        }

        #endregion

        #region Internal methods

        /// <summary>
        /// The values are ignored: the colour depends only on this space.
        /// </summary>
        internal override PdfColor DisconnectServer(double[] values)
        {
            return new PdfPatternColor(this);
        }

        #endregion
    }
}
