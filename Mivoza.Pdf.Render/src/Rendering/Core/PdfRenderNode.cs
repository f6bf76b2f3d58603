/*
 * Holds one recorded rendering step as a linked node: the command, the item to draw, two matrices,
 * color and alpha, pattern, stroke context, blend mode, soft mask, flags and a
 * lower-left/upper-right box. Nodes are chained through Next.
 */
using System; 
using System.ComponentModel; 
using System.Diagnostics; 
using Mivoza.Pdf.Graphics; 

namespace Mivoza.Pdf.Rendering.Core
{
    /// <summary>
    /// The debugger shows only the command.
    /// </summary>
    [DebuggerDisplay("{Command}")]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public class PdfRenderNode
    {
    [EditorBrowsable(EditorBrowsableState.Never)]
    public PdfRenderCommand Command;

    [EditorBrowsable(EditorBrowsableState.Never)]
    public object DisplayItem;

    [EditorBrowsable(EditorBrowsableState.Never)]
    public PdfMatrix RenderingMatrix;

    [EditorBrowsable(EditorBrowsableState.Never)]
    public PdfMatrix CTM;

    [EditorBrowsable(EditorBrowsableState.Never)]
    public PdfColorSpace ColorSpace;

    [EditorBrowsable(EditorBrowsableState.Never)]
    public double[] Color;

    [EditorBrowsable(EditorBrowsableState.Never)]
    public double Alpha;

    [EditorBrowsable(EditorBrowsableState.Never)]
    public GraphicPattern Pattern;

    [EditorBrowsable(EditorBrowsableState.Never)]
    public StrokeContext StrokeCtx;

    [EditorBrowsable(EditorBrowsableState.Never)]
    public PdfBlendMode BlendMode;

    [EditorBrowsable(EditorBrowsableState.Never)]
    public GraphicSoftMask SoftMask;

    [EditorBrowsable(EditorBrowsableState.Never)]
    public uint Flags;

    /// <summary>
    /// LLX, LLY, URX and URY form the node's box; new nodes start with a very wide one.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public double LLX;

    [EditorBrowsable(EditorBrowsableState.Never)]
    public double LLY;

    [EditorBrowsable(EditorBrowsableState.Never)]
    public double URX;

    [EditorBrowsable(EditorBrowsableState.Never)]
    public double URY;

    #region "Constructor"
    /// <summary>
    /// Next is a plain field inside the constructor region; neither constructor sets it.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public PdfRenderNode Next;

    [EditorBrowsable(EditorBrowsableState.Never)]
    public PdfRenderNode(PdfRenderCommand command)
    {
      Command = command;
      Flags = 0;
      // New nodes start with no flags and a box from -999999 to 999999 on both axes.
      LLX = -999999;
      LLY = -999999;
      URX = 999999;
      URY = 999999; 
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public PdfRenderNode(PdfRenderNode source)
    {
      // The copy is shallow: the Color array and the other reference fields are shared with the
      // source, and Next is left null, so the copy starts unlinked.
      Command = source.Command;
      DisplayItem = source.DisplayItem;
      RenderingMatrix = source.RenderingMatrix;
      CTM = source.CTM;
      ColorSpace = source.ColorSpace;
      Color = source.Color;
      Alpha = source.Alpha;
      Pattern = source.Pattern;
      StrokeCtx = source.StrokeCtx;
      BlendMode = source.BlendMode;
      SoftMask = source.SoftMask;
      Flags = source.Flags;
      LLX = source.LLX;
      LLY = source.LLY;
      URX = source.URX;
      URY = source.URY; 
    }
    #endregion
  }
}
