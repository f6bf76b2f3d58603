/*
 * Identifies the pixel layouts of rendering surfaces; Unknown is 0 and therefore the default.
 */
namespace Mivoza.Pdf.Rendering.RenderingSurfaces
{
    public enum PdfRenderingSurfaceType
    {
        Unknown,
        ArgbInt,
        ArgbByte,
        RgbaInt,
        RgbaByte,
        RgbByte,
        BgraInt,
        BgraByte,
        BgrByte,
        Gray8,
        BlackWhite
    }
}
