/*
 * Shared static PDF name objects for structure elements, their type, a security entry and the
 * annotation and form-field layer resources, each created once when the class is first used.
 */
using System;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.NetStandard
{
    internal class ConditionSerializer
    {
        // Structured Elements

        internal static PdfCosName STRUCT_PARENT = new PdfCosName("/XFSPDF:StructureElements");
        internal static PdfCosName STRUCT_TYPE = new PdfCosName("/XFSPDF:Type");
        internal static PdfCosName SECURITY_SALT = new PdfCosName("/XFSPDF:TrueTypeParser");
        internal static PdfCosName RESOURCE_ANNOTATIONS = new PdfCosName("/AnnotationsLayer");
        internal static PdfCosName RESOURCE_FORMANNOTATIONS = new PdfCosName("/FormFieldsLayer");
    }
}
