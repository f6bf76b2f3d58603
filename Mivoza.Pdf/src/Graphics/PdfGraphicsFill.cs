namespace Mivoza.Pdf.Graphics
{
    /// <summary>
    /// Shape fill kinds.
    /// </summary>
    public enum PdfGraphicsFill
    {
        None = 0,
        Solid = 1,
        Background = 2,
        Gradient = 3
    }
}
