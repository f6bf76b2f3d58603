namespace Mivoza.Pdf.Annotations
{
  using Core;
  using Core.Cos;
  using Graphics;

  /// <summary>
  /// Implements the Appearance Streams dictionary entry that identifies the annotation’s appearance, which may include an icon, to be used in displaying the annotation.
  /// </summary>
  public class PdfAnnotationAppearance : PdfFormXObject
  {
    /// <summary>
    /// Initializes new instance of the PdfAnnotationAppearance class.
    /// </summary>
    /// <param name="width">The width of the field appearance.</param>
    /// <param name="height">The height of the field appearance.</param>
    public PdfAnnotationAppearance(double width, double height)
      : base(width, height)
    {

    }

    internal PdfAnnotationAppearance(PdfCosStream fdfDictionary)
      : base(fdfDictionary)
    {
    }

    internal virtual int PublishDirectory
    {
      get
      {
        return 0;
      }
      set
      {
        // The setter maps a page rotation in degrees to a form matrix that rotates the appearance
        // about its bounding box, so the box lands back at the origin; BBox must hold four numbers
        // ordered llx, lly, urx, ury.
        double[] bbox = (this.ContentStreamContainer[PdfNames.BBox] as PdfCosArray).ReplaceContext();
        double[] matrix = null;
        switch (value)
        {
          case 0:
            // With no rotation only a translation is needed, moving the box's lower-left corner to
            // the origin; a box of 10 20 110 70 gives the offset -10 -20.
            matrix = new double[] { 1, 0, 0, 1, -bbox[0], -bbox[1] };
            break;
          case 90:
          case -270:
            // A quarter turn maps x to y and y to -x, so the top edge bbox[3] becomes the new x
            // offset; for 10 20 110 70 the matrix ends in 70 -10.
            matrix = new double[] { 0, 1, -1, 0, bbox[3], -bbox[0] };
            break;
          case 180:
          case -180:
            matrix = new double[] { -1, 0, 0, -1, bbox[2], bbox[3] };
            break;
          case 270:
          case -90:
            matrix = new double[] { 0, -1, 1, 0, -bbox[1], bbox[2] };
            break;
        }
        // Any angle outside the listed cases leaves the matrix null, and a null array is what gets
        // written here.
        this.ContentStreamContainer[PdfNames.Matrix] = new PdfCosArray(matrix);
      }
    }
  }
}
