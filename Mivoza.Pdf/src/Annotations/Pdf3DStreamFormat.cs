namespace Mivoza.Pdf.Annotations
{
    /// <summary>
    /// 3D stream formats (/Subtype of the 3D stream).
    /// </summary>
    public enum Pdf3DStreamFormat
    {
        Unknown = 0,
        PRC = 1,
        U3D = 2
    }
}
