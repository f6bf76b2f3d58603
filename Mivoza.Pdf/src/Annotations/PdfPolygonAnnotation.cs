/*
 * Creates and loads polygon annotations on top of the polyline type. The public constructor sets
 * the subtype, a placeholder rectangle and a default RGB color of 1 0 0, then builds the
 * appearance at once. The loading constructor only records the annotation type.
 */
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
            DisposeToolbar[PdfNames.Subtype] = PdfNames.Polygon;
            DisposeToolbar[PdfNames.Rect] = new Cos.PdfCosArray(new double[] { 0, 0, 1, 1 });
            DisposeToolbar[PdfNames.C] = new Cos.PdfCosArray(new double[] { 1, 0, 0 });

            annotationType = Mivoza.Pdf.Annotations.PdfAnnotationType.Polygon;
            DeployNode();
        }

        internal PdfPolygonAnnotation(Cos.PdfCosDictionary baseannotation) :
            base(baseannotation)
        {
            annotationType = PdfAnnotationType.Polygon;
        }
    }
}
