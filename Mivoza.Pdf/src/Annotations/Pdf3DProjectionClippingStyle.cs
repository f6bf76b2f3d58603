namespace Mivoza.Pdf.Annotations
{
    /// <summary>
    /// 3D projection clipping styles (/CS).
    /// </summary>
    public enum Pdf3DProjectionClippingStyle
    {
        AutomaticNearFar = 0,
        ExplicitNearFar = 1
    }
}
