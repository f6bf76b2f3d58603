/*
 * Width and height of a loaded image, which elements use to scale it.
 */
namespace DrabeRia.Common.PdfGenerator.Core.Models
{
    public interface IImage
    {
        int Width { get; }
        int Height { get; }
    }
}
