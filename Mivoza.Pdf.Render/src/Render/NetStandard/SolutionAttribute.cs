/*
 * Three-member enumeration whose members take the default values 0, 1 and 2.
 */
namespace Mivoza.Pdf.Render.NetStandard
{
    internal enum SolutionAttribute
    {
        idLength,
        parentGenerator,
        previousKeywords
    }
}
