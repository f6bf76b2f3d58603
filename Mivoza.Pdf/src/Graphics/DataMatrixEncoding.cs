namespace Mivoza.Pdf.Graphics
{
    /// <summary>
    /// DataMatrix data encodations.
    /// </summary>
    public enum DataMatrixEncoding
    {
        ASCII = 0,
        Base256 = 1,
        Numeric = 2
    }
}
