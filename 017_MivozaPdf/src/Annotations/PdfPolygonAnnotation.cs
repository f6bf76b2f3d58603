using Mivoza.Pdf.Core;
using Cos = Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.Annotations
{
    /// <summary>
    /// Represents polygon annotation that  displays a closed polygon.
    /// </summary>
    public class PdfPolygonAnnotation : PdfPolylineAnnotation
    {
        /// <summary>
        /// Constructs a PdfPolygonAnnotation object.
        /// </summary>
        public PdfPolygonAnnotation()
        {
            // A new polygon starts with a placeholder rectangle and red color, and builds its
            // appearance immediately.
            m_cosAnnotation[PdfNames.Subtype] = PdfNames.Polygon;
            m_cosAnnotation[PdfNames.Rect] = new Cos.PdfCosArray(new double[] { 0, 0, 1, 1 });
            m_cosAnnotation[PdfNames.C] = new Cos.PdfCosArray(new double[] { 1, 0, 0 });

            m_type = Mivoza.Pdf.Annotations.PdfAnnotationType.Polygon;
            UpdateAppearances();
        }

        internal PdfPolygonAnnotation(Cos.PdfCosDictionary baseannotation) :
            base(baseannotation)
        {
            m_type = PdfAnnotationType.Polygon;
        }
    }
}
