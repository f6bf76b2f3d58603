namespace Mivoza.Pdf.Annotations
{
    /// <summary>
    /// How an orthographic 3D projection scales (/OB).
    /// </summary>
    public enum Pdf3DProjectionOrthoScaleStrategy
    {
        Absolute = 0,
        Height = 1,
        Max = 2,
        Min = 3,
        Width = 4
    }
}
