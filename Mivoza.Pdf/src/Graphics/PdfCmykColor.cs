using System;

namespace Mivoza.Pdf.Graphics
{
    /// <summary>
    /// Represents a PDF color in the CMYK color space.
    /// </summary>
    public class PdfCmykColor : PdfColor
    {
        private double cyan;
        private double magenta;
        private double yellow;
        /// <summary>
        /// Default K is 1.0 with C, M and Y at 0, which gives black rather than the all-zero color
        /// the summary describes.
        /// </summary>
        private double black = 1.0;

        /// <summary>
        /// Creates new CMYK color. C,M, Y and K components equals to 0.
        /// </summary>
        public PdfCmykColor()
            : base(new PdfCmykColorSpace())
        {
        }

        /// <summary>
        /// Creates new CMYK color with specified C, M, Y and K components values.
        /// </summary>
        public PdfCmykColor(double c, double m, double y, double k)
            : this()
        {
            // Assigns the fields directly, so this constructor skips the 0..1 range checks the
            // properties enforce.
            this.cyan = c;
            this.magenta = m;
            this.yellow = y;
            this.black = k;
        }

        /// <summary>
        /// Gets or sets C component of CMYK color.
        /// Value must be between 0.0 and 1.0.
        /// </summary>
        public double C
        {
            get
            {
                return cyan;
            }

            set
            {
                if (value < 0.0 || value > 1.0)
                {
                    throw new ArgumentOutOfRangeException("C", "Value must be between 0 and 1");
                }
                cyan = value;
            }
        }

        /// <summary>
        /// Gets or sets M component of CMYK color.
        /// Value must be between 0.0 and 1.0.
        /// </summary>
        public double M
        {
            get
            {
                return magenta;
            }

            set
            {
                if (value < 0.0 || value > 1.0)
                {
                    throw new ArgumentOutOfRangeException("M", "Value must be between 0 and 1");
                }
                magenta = value;
            }
        }

        /// <summary>
        /// Gets or sets Y component of CMYK color.
        /// Value must be between 0.0 and 1.0.
        /// </summary>
        public double Y
        {
            get
            {
                return yellow;
            }

            set
            {
                if (value < 0.0 || value > 1.0)
                {
                    throw new ArgumentOutOfRangeException("Y", "Value must be between 0 and 1");
                }
                yellow = value;
            }
        }

        /// <summary>
        /// Gets or sets K component of CMYK color.
        /// Value must be between 0.0 and 1.0.
        /// </summary>
        public double K
        {
            get
            {
                return black;
            }

            set
            {
                if (value < 0.0 || value > 1.0)
                {
                    throw new ArgumentOutOfRangeException("K", "Value must be between 0 and 1");
                }
                black = value;
            }
        }

        /// <summary>
        /// Inherited.
        /// </summary>
        public override bool Equals(object obj)
        {
            PdfCmykColor cmyk = obj as PdfCmykColor;
            if (cmyk == null)
            {
                return false;
            }

            // Exact double comparison, so values that differ only by rounding are not equal.
            if (cmyk.C == cyan)
            {
                if (cmyk.M == magenta)
                {
                    if (cmyk.Y == yellow)
                    {
                        return cmyk.K == black;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Inherited.
        /// </summary>
        public override int GetHashCode()
        {
            // Weights the components into one double before hashing. For example, (0,0,0,1) hashes
            // as 1.0 and (0,0,0.1,0) also hashes as 1.0.
            return (cyan * 1000.0 + magenta * 100.0 + yellow * 10.0 + black).GetHashCode();
        }

        /// <summary>
        /// Inherited.
        /// </summary>
        public override PdfColor Copy()
        {
            return new PdfCmykColor(cyan, magenta, yellow, black);
        }

        internal override int AllocateAspect(double[] components, int offset)
        {

            // Writes four components starting at offset; the caller must provide room for offset +
            // 4 values.
            components[offset] = cyan;
            components[offset + 1] = magenta;
            components[offset + 2] = yellow;
            components[offset + 3] = black;
            return 4;
        }
    }
}
