namespace Mivoza.Pdf.Annotations
{
    /// <summary>
    /// 3D projection types (/Subtype of the projection dictionary).
    /// </summary>
    public enum Pdf3DProjectionType
    {
        Orthographic = 0,
        Perspective = 1
    }
}
