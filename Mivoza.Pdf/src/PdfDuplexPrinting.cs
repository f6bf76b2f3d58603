namespace Mivoza.Pdf
{
    /// <summary>
    /// Duplex printing (/Duplex); each name is the PDF name it writes.
    /// </summary>
    public enum PdfDuplexPrinting
    {
        None = 0,
        DuplexFlipLongEdge = 1,
        DuplexFlipShortEdge = 2,
        Simplex = 3
    }
}
