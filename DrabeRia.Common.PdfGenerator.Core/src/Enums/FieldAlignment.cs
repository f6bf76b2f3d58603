/*
 * Horizontal alignment passed to text and image drawing calls: Left, Center or Right.
 */
namespace DrabeRia.Common.PdfGenerator.Core.Enums
{
    public enum FieldAlignment
    {
        Left, Center, Right
    }
}
