namespace Mivoza.Pdf.Annotations
{
    /// <summary>
    /// The state of the 3D artwork on deactivation (/DIS).
    /// </summary>
    public enum Pdf3DDeactivationState
    {
        Instantiated = 0,
        Live = 1,
        Uninstantiated = 2
    }
}
