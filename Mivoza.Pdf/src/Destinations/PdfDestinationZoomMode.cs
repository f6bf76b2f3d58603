namespace Mivoza.Pdf.Destinations
{
    /// <summary>
    /// Destination zoom modes; each name is the PDF name it writes.
    /// </summary>
    public enum PdfDestinationZoomMode
    {
        Fit = 0,
        FitB = 1,
        FitBH = 2,
        FitBV = 3,
        FitH = 4,
        FitR = 5,
        FitV = 6,
        XYZ = 7
    }
}
