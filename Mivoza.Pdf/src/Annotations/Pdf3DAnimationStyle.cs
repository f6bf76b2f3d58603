namespace Mivoza.Pdf.Annotations
{
    /// <summary>
    /// 3D animation styles (/Subtype of the animation dictionary).
    /// </summary>
    public enum Pdf3DAnimationStyle
    {
        None = 0,
        Linear = 1,
        Oscillating = 2
    }
}
