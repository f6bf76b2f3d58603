/*
 * Carries a shading ID string and a PdfShading, both set internally after construction; the
 * constructor tags the object with the Shading type.
 */
using Mivoza.Pdf.Graphics;

namespace Mivoza.Pdf.Content;

public class PdfShadingVisualObject : PdfVisualObject
{
    private string? shadingId;
    private PdfShading? shading;

    internal PdfShadingVisualObject(PdfContentStreamContainer container) : base(container)
    {
        type = PdfVisualObjectType.Shading;
    }

    public string? ShadingID
    {
        get => shadingId;
        internal set => shadingId = value;
    }

    public PdfShading? Shading
    {
        get => shading;
        internal set => shading = value;
    }
}
