namespace Mivoza.Pdf.NetStandard
{
    using System;
    using System.Collections.Generic;
    using Core.Encodings;
    using Mivoza.Pdf.Core.Cos;
    using Mivoza.Pdf.Core;
    using Mivoza.Pdf.Graphics;

    /// <summary>
    /// These are CID-keyed metrics. Widths come from a sparse map that falls back to /DW, and
    /// vertical metrics come from an optional map whose presence switches on vertical mode.
    /// </summary>
    class CidFontMetrics : PdfFontMetrics
    {
        Dictionary<Int32, double> widths = new Dictionary<int, double>();
        Dictionary<Int32, double[]> verticalMetrics;
        bool useHalfWidths = false;
        PdfEncoding encoding;
        double defaultWidth;
        /// <summary>
        /// These are the default vertical metrics (w1y, vx, vy), used for any CID that has no /W2
        /// entry.
        /// </summary>
        double[] defaultVerticalMetrics = new double[] {-1000, 500, 880};

        /////////////////////////////////////////////////

        #region Constructors

        internal CidFontMetrics(String name,
                                double ascent,
                                double descent,
                                double leading,
                                double capHeight,
                                double xHeight,
                                double stemV,
                                double stemH,
                                double averageWidth,
                                double maxWidth,
                                double[] boundingBox)
            : base(name,
                    ascent,
                    descent,
                    leading,
                    capHeight,
                    xHeight,
                    stemV,
                    stemH,
                    averageWidth,
                    maxWidth,
                    boundingBox)
        {
        }

        #endregion

        /////////////////////////////////////////////////

        #region Protected Internal Methods

        internal override bool AllocateAspect
        {
            get
            {
                return this.verticalMetrics != null;
            }
        }

        internal Dictionary<Int32, double> Widths
        {
            get
            {
                return this.widths;
            }
            set
            {
                this.widths = value;
            }
        }

        internal Dictionary<Int32, double[]> VerticalMetrics
        {
            get
            {
                return this.verticalMetrics;
            }
            set
            {
                this.verticalMetrics = value;
            }
        }

        internal PdfEncoding Encoding
        {
            get
            {
                return this.encoding;
            }
            set
            {
                this.encoding = value;
                // The half-width rule is fixed here when the encoding is set, so it must be set
                // again for any change of encoding to take effect.
                this.useHalfWidths = this.encoding is ShiftJisEncoding;
            }
        }

        internal double DefaultWidth
        {
            get
            {
                return this.defaultWidth;
            }
            set
            {
                this.defaultWidth = value;
            }
        }

        internal double[] DefaultVerticalMetrics
        {
            get
            {
                return this.defaultVerticalMetrics;
            }
            set
            {
                this.defaultVerticalMetrics = value;
            }
        }

        internal override int ShowServer(int code)
        {
            double wd;
            if (this.widths.TryGetValue(code, out wd) == false)
            {
                wd = this.defaultWidth;

                if (this.useHalfWidths)
                {
                    // Only CIDs that are missing from /W are halved, and only those below 128 or
                    // in the range 161 to 223. With a /DW of 1000, those codes measure 500.
                    if (code < 128 || (code >= 161 && code <= 223))
                    {
                        wd /= 2;
                    }
                }
            }
            // The width is truncated toward zero, so fractional widths lose their fraction.
            return (int) wd;
        }

        internal override double[] CopyCondition(int cid)
        {
            double[] metrics;

            // This requires VerticalMetrics to be non-null, meaning AllocateAspect is true.
            // Otherwise the lookup throws.
            if (this.verticalMetrics.TryGetValue(cid, out metrics) == false)
            {
                metrics = this.defaultVerticalMetrics;
            }
            return metrics;
        }

        #endregion
    }
}
