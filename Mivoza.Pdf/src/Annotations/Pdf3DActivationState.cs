namespace Mivoza.Pdf.Annotations
{
    /// <summary>
    /// The state of the 3D artwork on activation (/AIS).
    /// </summary>
    public enum Pdf3DActivationState
    {
        Instantiated = 0,
        Live = 1
    }
}
