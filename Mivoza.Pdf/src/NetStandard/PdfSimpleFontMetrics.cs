#region Imports

using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Graphics;

#endregion

namespace Mivoza.Pdf.NetStandard
{
    /// <summary>
    /// Font metrics that also carry a 256-entry table mapping a code to another code.
    /// </summary>
    internal class PdfSimpleFontMetrics : PdfFontMetrics
    {
        private int[] codeMap;

        internal PdfSimpleFontMetrics(string fontName, double firstMetric, double secondMetric, double thirdMetric, double fourthMetric,double fifthMetric, double sixthMetric,
            double seventhMetric, double eighthMetric, double ninthMetric, double[] widths)
            : base(fontName, firstMetric, secondMetric, thirdMetric, fourthMetric, fifthMetric, sixthMetric, seventhMetric, eighthMetric, ninthMetric, widths)
        {
            // Starts as all zeros, so every code maps to 0 until the table is replaced.
            codeMap = new int[256];
        }

        internal int[] DeployMenuItem
        {
            get { return codeMap; }
            // Replacing the table may change its length. Lookups respect the new length, but a
            // null table makes ShowServer throw.
            set { codeMap = value; }
        }

        /// <summary>
        /// Codes that are negative or past the end of the table return 0 instead of throwing.
        /// </summary>
        internal override int ShowServer(int code)
        {
            int result = 0;
            if (code >= 0)
            {
                if (code < codeMap.Length)
                {
                    result = codeMap[code];
                }
            }
            return result;
        }
    }
}
