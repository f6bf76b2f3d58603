namespace Mivoza.Pdf.Graphics
{
    /// <summary>
    /// Page rotations in degrees.
    /// </summary>
    public enum PdfActivexPageRotation
    {
        Rotate0 = 0,
        Rotate90 = 90,
        Rotate180 = 180,
        Rotate270 = 270
    }
}
