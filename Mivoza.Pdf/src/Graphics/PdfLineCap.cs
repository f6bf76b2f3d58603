namespace Mivoza.Pdf.Graphics
{
    /// <summary>
    /// Line cap styles (J operator).
    /// </summary>
    public enum PdfLineCap
    {
        Flat = 0,
        Round = 1,
        Square = 2
    }
}
