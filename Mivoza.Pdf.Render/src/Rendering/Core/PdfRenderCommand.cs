/*
 * Lists the render command kinds, many of which share a name with an IGraphicRenderer method, such
 * as StrokePath, ClipPath, BeginSoftMask and EndGroup.
 */
using System.ComponentModel;

// ReSharper disable InconsistentNaming

namespace Mivoza.Pdf.Rendering.Core
{
    [EditorBrowsable(EditorBrowsableState.Never)]
    public enum PdfRenderCommand
    {
        /// <summary>
        /// None has the value 0, so an unassigned field of this type reads as None.
        /// </summary>
        None,
        SaveGraphicsState,
        RestoreGraphicsState,
        SetBlendMode,
        StrokePath,
        FillPath,
        FillAndStrokePath,
        ClipPath,
        ClipStrokePath,
        EndClip,
        FillShading,
        FillImage,
        FillImageMask,
        FillImageWithMask,
        ClipImageMask,
        BeginPatternTile,
        EndPatternTile,
        RenderPattern,
        BeginSoftMask,
        EndSoftMask,
        SetSoftMask,
        BeginTransparencyGroup,
        EndTransparencyGroup,
        BeginType3Glyph,
        EndType3Glyph,
        RenderType3Text,
        BeginGroup,
        EndGroup
    }
}
