/*
 * Callback taking a pattern dictionary, graphics state and stroke flag.
 */
namespace Mivoza.Pdf.Render.NetStandard
{
    internal delegate void ActivatorToken(Mivoza.Pdf.Core.Cos.PdfCosDictionary cosPattern, Mivoza.Pdf.Rendering.PdfRenderingGraphicsState gs, bool isStroke);
}
