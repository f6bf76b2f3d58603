/*
 * Pairs one text fragment with text-state values: rendering mode, character and word spacing,
 * horizontal scaling, leading, rise and text matrix. The fragment is fixed at construction, while
 * the state values and the internal FormatDrive and PrintLine values are assigned later through
 * internal setters. Both the bounds and the string form come from the fragment alone.
 */
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Graphics.Text;
using Mivoza.Pdf.NetStandard;

namespace Mivoza.Pdf.Content;

public class PdfTextVisualObject : PdfVisualObject
{
    /// <summary>
    /// Assigned only in the constructor; VisualBounds assumes it is non-null.
    /// </summary>
    private PdfTextFragment? textFragment;
    private PdfTextRenderingMode renderingMode;
    private double characterSpacing;
    private double wordSpacing;
    private double horizontalScaling;
    private double textLeading;
    private double textRise;
    private PdfMatrix textMatrix;
    private string? formatDrive;
    private PdfCosDictionary? printLine;

    internal PdfTextVisualObject(PdfTextFragment fragment, PdfContentStreamContainer container) : base(container)
    {
        textFragment = fragment;
        type = PdfVisualObjectType.Text;
    }

    public PdfTextFragment? TextFragment => textFragment;

    public PdfTextRenderingMode RenderingMode
    {
        get => renderingMode;
        internal set => renderingMode = value;
    }

    public double CharacterSpacing
    {
        get => characterSpacing;
        internal set => characterSpacing = value;
    }

    public double WordSpacing
    {
        get => wordSpacing;
        internal set => wordSpacing = value;
    }

    public double HorizontalScaling
    {
        get => horizontalScaling;
        internal set => horizontalScaling = value;
    }

    public double TextLeading
    {
        get => textLeading;
        internal set => textLeading = value;
    }

    public double TextRise
    {
        get => textRise;
        internal set => textRise = value;
    }

    public PdfMatrix TextMatrix
    {
        get => textMatrix;
        internal set => textMatrix = value;
    }

    public override PdfVisualRectangle VisualBounds
    {
        get
        {
            // The box comes entirely from the fragment's corner points passed to
            // PdfMath.BuildBuilder; none of the text-state fields on this object are consulted.
            return PdfMath.BuildBuilder(textFragment!.FragmentCorners);
        }
    }

    internal string? FormatDrive
    {
        get => formatDrive;
        set => formatDrive = value;
    }

    internal PdfCosDictionary? PrintLine
    {
        get => printLine;
        set => printLine = value;
    }

    public override string ToString()
    {
        // An object with no fragment prints as an empty string rather than throwing.
        if (textFragment == null)
        {
            return "";
        }

        return textFragment.ToString();
    }
}
