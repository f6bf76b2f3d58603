/*
 * Wraps the base recorder so that every drawing, clipping, state, pattern, mask and group step is
 * followed at once by a hand-off to the tile renderer. Each override calls the base method first,
 * then SplitControl(tail, settings), then moves tail to head, so the next hand-off begins where
 * this one stopped. The soft-mask begin and end steps do nothing at all without a soft mask. The
 * plain group steps skip the hand-off when tail already equals head.
 */
using System.ComponentModel; 
using Mivoza.Pdf.Graphics; 
using Mivoza.Pdf.Rendering; 
using Mivoza.Pdf.Rendering.Core; 

namespace Mivoza.Pdf.Render.NetStandard
{
    /// <summary>
    /// Forwards every drawing step to the base provider, then hands the accumulated work in
    /// tail to the tile renderer and resets tail to head, so each
    /// step's output reaches the tile renderer once.
    /// </summary>
    internal class TileForwardingNodeRecorder : RenderNodeRecorder
    {
        /// <summary>
        /// Passed unchanged to every SplitControl call.
        /// </summary>
        private PdfRendererSettings settings;
        /// <summary>
        /// Receives the tail after each step; no override checks it for null, so it must be set.
        /// </summary>
        private PdfTileRenderer tileRenderer;

    internal TileForwardingNodeRecorder(PdfTileRenderer tileRenderer, PdfRendererSettings settings)
    {
      this.tileRenderer = tileRenderer;
      this.settings = settings; 
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    internal override void SaveGraphicsState(PdfRenderingGraphicsState state, PdfMatrix matrix)
    {
      // The base step runs before the hand-off, so SplitControl sees tail and head as that step
      // left them.
      base.SaveGraphicsState(state, matrix);
      tileRenderer.SplitControl(tail, settings);
      // Without this reset the next step would pass the same tail again.
      tail = head; 
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    internal override void RestoreGraphicsState(PdfRenderingGraphicsState state, PdfMatrix matrix)
    {
      base.RestoreGraphicsState(state, matrix);
      tileRenderer.SplitControl(tail, settings);
      tail = head; 
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    internal override void SetBlendMode(PdfRenderingGraphicsState state)
    {
      base.SetBlendMode(state); 
      tileRenderer.SplitControl(tail, settings);
      tail = head; 
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    internal override void StrokePath(GraphicPath path, PdfRenderingGraphicsState state, PdfMatrix matrix, bool flag)
    {
      // The flag only reaches the base call; the hand-off does not depend on it.
      base.StrokePath(path, state, matrix, flag);
      tileRenderer.SplitControl(this.tail, settings);
      this.tail = this.head; 
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    internal override void FillPath(GraphicPath path, PdfRenderingGraphicsState state, PdfMatrix matrix, PdfFillMode fillMode, bool flag)
    {
      // Fill mode and flag matter only to the base call.
      base.FillPath(path, state, matrix, fillMode, flag);
      tileRenderer.SplitControl(this.tail, settings);
      this.tail = this.head; 
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    internal override void ClipPath(GraphicPath path, PdfRenderingGraphicsState state, PdfMatrix matrix, PdfFillMode fillMode, bool flag)
    {
      // Clips hand off just like fills, so clip changes reach the tile renderer in the same order
      // as the drawing steps around them.
      base.ClipPath(path, state, matrix, fillMode, flag);
      tileRenderer.SplitControl(this.tail, settings);
      this.tail = this.head; 
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    internal override void ClipStrokePath(GraphicPath path, PdfRenderingGraphicsState state, PdfMatrix matrix)
    {
      base.ClipStrokePath(path, state, matrix);
      tileRenderer.SplitControl(tail, settings);
      tail = this.head; 
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    internal override void EndClip()
    {
      // Ending a clip is handed off like any other step, though it takes no state.
      base.EndClip(); 
      tileRenderer.SplitControl(tail, settings);
      tail = head; 
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    internal override void FillShading(GraphicShading shading, PdfRenderingGraphicsState state, PdfMatrix matrix, bool firstFlag, bool secondFlag)
    {
      // Both flags go only to the base call.
      base.FillShading(shading, state, matrix, firstFlag, secondFlag);
      tileRenderer.SplitControl(this.tail, settings);
      this.tail = this.head; 
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    internal override void FillImage(GraphicImage image, PdfRenderingGraphicsState state, PdfMatrix matrix)
    {
      // The image steps and the mask clip below keep the same base-then-hand-off order.
      base.FillImage(image, state, matrix);
      tileRenderer.SplitControl(tail, settings);
      tail = this.head; 
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    internal override void ClipImageMask(GraphicImage image, PdfRenderingGraphicsState state, PdfMatrix matrix)
    {
      base.ClipImageMask(image, state, matrix);
      tileRenderer.SplitControl(tail, settings);
      tail = this.head; 
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    internal override void FillImageWithMask(GraphicImage image, PdfRenderingGraphicsState state, PdfMatrix matrix)
    {
      base.FillImageWithMask(image, state, matrix);
      tileRenderer.SplitControl(tail, settings);
      tail = this.head; 
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    internal override void FillImageMask(GraphicImage image, PdfRenderingGraphicsState state, PdfMatrix matrix)
    {
      base.FillImageMask(image, state, matrix);
      tileRenderer.SplitControl(tail, settings);
      tail = this.head; 
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    internal override void BeginPatternTile(GraphicPattern pattern, PdfRenderingGraphicsState state, PdfMatrix matrix)
    {
      // Pattern tile start and end are handed off separately, so the tile renderer gets one
      // hand-off at each boundary.
      base.BeginPatternTile(pattern, state, matrix);
      tileRenderer.SplitControl(tail, settings);
      tail = this.head; 
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    internal override void EndPatternTile(GraphicPattern pattern)
    {
      base.EndPatternTile(pattern);
      tileRenderer.SplitControl(tail, settings);
      tail = head; 
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    internal override void RenderPattern(GraphicPath path, PdfRenderingGraphicsState state, PdfMatrix matrix, bool flag)
    {
      base.RenderPattern(path, state, matrix, flag);
      tileRenderer.SplitControl(this.tail, settings);
      this.tail = this.head; 
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    internal override void BeginSoftMask(double[] values, PdfRenderingGraphicsState state)
    {
      // Without a soft mask neither the base step nor the hand-off runs, and tail keeps its value
      // for the next step.
      if (state.SoftMask != null)
      {
        base.BeginSoftMask(values, state);
        tileRenderer.SplitControl(tail, settings);
        tail = head;
      } 
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    internal override void EndSoftMask(PdfRenderingGraphicsState state)
    {
      // Same rule as BeginSoftMask: a null SaveOptions skips both the base step and the hand-off.
      if (state.SoftMask != null)
      {
        base.EndSoftMask(state); 
        tileRenderer.SplitControl(tail, settings); 
        tail = head; 
      } 
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    internal override void SetSoftMask(PdfRenderingGraphicsState state)
    {
      // Unlike BeginSoftMask and EndSoftMask, this step hands off even when state.SoftMask is
      // null.
      base.SetSoftMask(state);
      tileRenderer.SplitControl(tail, settings);
      tail = head; 
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    internal override void BeginGroup(double[] values, PdfRenderingGraphicsState state)
    {
      // The base call comes before the tail check, so the check sees any change the base step made
      // to tail or head.
      base.BeginGroup(values, state); 
      // Only sends when tail differs from head, so a step that left nothing new
      // does not call the tile renderer.
      if (tail != head)
      {
        tileRenderer.SplitControl(tail, settings);
        tail = head; 
      } 
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    internal override void EndGroup(PdfRenderingGraphicsState state)
    {
      // Same order as BeginGroup: base step first, then the guarded hand-off.
      base.EndGroup(state); 
      // Same guard as BeginGroup: no hand-off when tail still equals
      // head.
      if (tail != head)
      {
        tileRenderer.SplitControl(tail, settings);
        tail = head; 
      } 
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    internal override void BeginTransparencyGroup(double[] firstValues, double[] secondValues, PdfRenderingGraphicsState state, PdfMatrix matrix, PdfTransparencyGroup group)
    {
      // Unlike BeginGroup, this hands off without comparing tail to head, so SplitControl can
      // receive a tail equal to head.
      base.BeginTransparencyGroup(firstValues, secondValues, state, matrix, group);
      tileRenderer.SplitControl(this.tail, settings);
      this.tail = this.head; 
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    internal override void EndTransparencyGroup(PdfRenderingGraphicsState state, PdfTransparencyGroup group)
    {
      // Ending a transparency group is likewise unguarded.
      base.EndTransparencyGroup(state, group); 
      tileRenderer.SplitControl(tail, settings);
      tail = head; 
    }
    }
}
