namespace Mivoza.Pdf.Forms
{
    /// <summary>
    /// Push button icon and caption layout (/TP of the appearance characteristics).
    /// </summary>
    public enum PdfPushButtonIconLayout
    {
        NoIcon = 0,
        IconOnly = 1,
        IconTop = 2,
        IconBottom = 3,
        IconLeft = 4,
        IconRight = 5,
        IconOverlay = 6
    }
}
