using Mivoza.Pdf.Graphics;

namespace Mivoza.Pdf.Rendering.Core
{
    /// <summary>
    /// Pen state captured for one stroke: line style, dash state and the matrix the stroke is drawn
    /// with. Sn, Bn, IsDot, Toggle, Offset and Phase are the running dash state of the stroker.
    /// </summary>
    public class StrokeContext
    {
        public PdfMatrix Ctm;
        public PdfLineJoin LineJoin;
        public PdfLineCap LineCap;
        public double LineWidth;
        public double MiterLimit;
        public double[] DashPattern;
        public double DashPhase;
        public double Flatness;
        public int Sn;
        public int Bn;
        public bool IsDot;
        public bool Toggle;
        public double Offset;
        public double Phase;

        public StrokeContext()
        {
        }
    }
}
