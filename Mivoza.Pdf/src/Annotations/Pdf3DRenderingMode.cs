/*
 * Names fifteen 3D rendering modes, numbered from 0 in alphabetical order of their names.
 */
namespace Mivoza.Pdf.Annotations
{
    /// <summary>
    /// 3D rendering modes (/Subtype of the render mode dictionary).
    /// </summary>
    public enum Pdf3DRenderingMode
    {
        /// <summary>
        /// Values run from 0 to 14 without gaps, so each integer in that range maps to exactly one
        /// mode.
        /// </summary>
        BoundingBox = 0,
        HiddenWireframe = 1,
        Illustration = 2,
        ShadedIllustration = 3,
        ShadedVertices = 4,
        ShadedWireframe = 5,
        Solid = 6,
        SolidOutline = 7,
        SolidWireframe = 8,
        Transparent = 9,
        TransparentBoundingBox = 10,
        TransparentBoundingBoxOutline = 11,
        TransparentWireframe = 12,
        Vertices = 13,
        Wireframe = 14
    }
}
