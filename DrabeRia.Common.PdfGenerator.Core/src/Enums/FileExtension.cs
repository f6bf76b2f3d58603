/*
 * Image formats passed when fetching and decoding image files; SketchElement uses Jpeg and Png.
 */
namespace DrabeRia.Common.PdfGenerator.Core.Enums
{
    public enum FileExtension
    {
        Unknown,
        Png,
        Jpeg
    }
}
