/*
 * Orientation choice for the list view layout: Horizontal or Vertical.
 */
namespace DrabeRia.Common.PdfGenerator.Core.ListView
{
    public enum Direction
    {
        Horizontal,
        Vertical
    }
}
