/*
 * Names two origins for drawing inside a crop box: Original and CropX2.
 */
namespace DrabeRia.Common.PdfGenerator.Core.Enums
{
    public enum CropBoxDrawOrigin
    {
        Original, CropX2
    }
}
