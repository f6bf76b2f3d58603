namespace Mivoza.Pdf.Annotations
{
    /// <summary>
    /// 3D lighting schemes (/Subtype of the lighting scheme dictionary).
    /// </summary>
    public enum Pdf3DLightingStyle
    {
        None = 0,
        Artwork = 1,
        Blue = 2,
        CAD = 3,
        Cube = 4,
        Day = 5,
        Hard = 6,
        Headlamp = 7,
        Night = 8,
        Primary = 9,
        Red = 10,
        White = 11
    }
}
