namespace Mivoza.Pdf.Graphics
{
    /// <summary>
    /// Line join styles (j operator).
    /// </summary>
    public enum PdfLineJoin
    {
        Miter = 0,
        Round = 1,
        Bevel = 2
    }
}
