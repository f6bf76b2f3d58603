/*
 * Exposes a byte array through a single read-only Bitmap property.
 */
namespace Mivoza.Pdf.Render.NetStandard
{
    internal interface PackageDesigner
    {
        byte[] Bitmap { get; }
    }
}
