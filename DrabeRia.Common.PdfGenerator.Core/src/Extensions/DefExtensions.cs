/*
 * Adds a GeneratePaddingValues extension to FieldPositionDto; its body is empty, so a call leaves
 * the object unchanged.
 */
using DrabeRia.Common.Contracts.Template.Dtos;
using DrabeRia.Common.PdfGenerator.Core.Enums;

namespace DrabeRia.Common.PdfGenerator.Core.Extensions
{
    public static class DefExtensions
    {
        public static void GeneratePaddingValues(this FieldPositionDto def)
        {
        }
    }
}
