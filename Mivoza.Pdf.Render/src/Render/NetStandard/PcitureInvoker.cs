/*
 * Four-member enumeration stored as a kind by PathDictionary.
 */
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Errors;
namespace Mivoza.Pdf.Render.NetStandard
{
    internal enum PcitureInvoker
    {
        idLength,
        parentGenerator,
        previousKeywords,
        childKeywords
    }
}
