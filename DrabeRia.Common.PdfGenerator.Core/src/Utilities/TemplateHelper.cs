/*
 * Maps an alignment string to FieldAlignment. The compare is exact and case-sensitive against
 * "Center" and "Right", so null, "center" or anything else gives Left.
 */
using DrabeRia.Common.Contracts.Template.Dtos;
using DrabeRia.Common.Contracts.Template.Enums;
using DrabeRia.Common.PdfGenerator.Core.Enums;

namespace DrabeRia.Common.PdfGenerator.Core.Utilities
{
    public static class TemplateHelper
    {
        public static FieldAlignment ConvertAlignment(string alignment)
        {
            if (alignment == nameof(FieldAlignment.Center))
            {
                return FieldAlignment.Center;
            }

            if (alignment == nameof(FieldAlignment.Right))
            {
                return FieldAlignment.Right;
            }

            return FieldAlignment.Left;
        }
    }
}
