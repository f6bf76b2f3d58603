namespace Mivoza.Pdf.Annotations
{
    /// <summary>
    /// When a 3D annotation is activated (/A of the activation dictionary).
    /// </summary>
    public enum Pdf3DActivationMode
    {
        ExplicitActivation = 0,
        PageOpen = 1,
        PageVisible = 2
    }
}
