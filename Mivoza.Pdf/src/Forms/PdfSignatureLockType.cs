namespace Mivoza.Pdf.Forms
{
    /// <summary>
    /// Which fields a signature locks.
    /// </summary>
    public enum PdfSignatureLockType
    {
        All = 0,
        Exclude = 1,
        Include = 2
    }
}
