/*
 * Holds one entry of a canvas state stack; the copy constructor builds a new ClipRegion from the
 * previous entry's clip, keeps its blend mode and leaves the name null.
 */
using Mivoza.Pdf.Graphics;

namespace Mivoza.Pdf.Render.NetStandard
{
    internal class CanvasState
    {
        internal PdfBlendMode blendMode;
        internal ClipRegion clip;
        internal string name;

        internal CanvasState()
        {
            blendMode = PdfBlendMode.Normal;
        }

        internal CanvasState(CanvasState lastVariable)
        {
            clip = new ClipRegion(lastVariable.clip);
            blendMode = lastVariable.blendMode;
        }
    }
}
