using System.Collections.Generic;
using Mivoza.Pdf.Content;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Graphics.Operators;
using Mivoza.Pdf.Graphics.Text;

namespace Mivoza.Pdf.NetStandard
{
    internal class TextFragmentExtractionParser : TextFragmentParser
    {
        #region Constructors

        public TextFragmentExtractionParser() : base() { }

        internal TextFragmentExtractionParser(PdfContentStreamContainer container, PdfGraphicsState state, int level) : base(container, state, level) { }

        #endregion

        #region Methods

        #region Public

        public override void HandleOperator(PdfContentStreamOperatorType op, double[] doubleOperands, List<PdfCosObject> objectOperands)
        {          
            // Operators that fail validation are dropped without changing the graphics state, so a
            // malformed operator cannot leave a half-applied colour or width behind.
            if(!IsValidOperator(op, doubleOperands, objectOperands))
            {
                return;
            }

            ExtractionResources finder = context as ExtractionResources;
            // Every handler below mutates the state on top of the stack, so changes apply to the
            // current save level and are discarded when that level is popped.
            PdfGraphicsState lastState = graphicsState.Peek();
            
            if (op == PdfContentStreamOperatorType.SetStrokeColorSpace)
            {
                // Colour space names are resolved against the resources held by the finder; the
                // cast yields null when the operand is not a name.
                HandleSetStrokeColorSpace(lastState, finder.Resources, objectOperands[0] as PdfCosName);
                return;
            }

            if (op == PdfContentStreamOperatorType.SetFillColorSpace)
            {
                HandleSetFillColorSpace(lastState, finder.Resources, objectOperands[0] as PdfCosName);
                return;
            }

            if (op == PdfContentStreamOperatorType.SetStrokeColor || op == PdfContentStreamOperatorType.SetStrokeColorN)
            {
                HandleSetStrokeColor(lastState, doubleOperands);
                return;
            }

            if (op == PdfContentStreamOperatorType.SetFillColor || op == PdfContentStreamOperatorType.SetFillColorN)
            {
                HandleSetFillColor(lastState, doubleOperands);
                return;
            }

            if (op == PdfContentStreamOperatorType.SetRgbStroke)
            {
                HandleSetRgbStroke(lastState, doubleOperands);
                return;
            }

            if (op == PdfContentStreamOperatorType.SetRgbFill)
            {
                HandleSetRgbFill(lastState, doubleOperands);
                return;
            }

            if (op == PdfContentStreamOperatorType.SetCmykStroke)
            {
                HandleSetCmykStroke(lastState, doubleOperands);
                return;
            }

            if (op == PdfContentStreamOperatorType.SetCmykFill)
            {
                HandleSetCmykFill(lastState, doubleOperands);
                return;
            }

            if (op == PdfContentStreamOperatorType.SetGrayStroke)
            {
                HandleSetGrayStroke(lastState, doubleOperands);
                return;
            }

            if (op == PdfContentStreamOperatorType.SetGrayFill)
            {
                HandleSetGrayFill(lastState, doubleOperands);
                return;
            }

            if (op == PdfContentStreamOperatorType.ConcatenateMatrix)
            {
                HandleConcatenateMatrix(lastState, doubleOperands);
                return;
            }

            if (op == PdfContentStreamOperatorType.SetLineWidth)
            {
                HandleSetLineWidth(lastState, doubleOperands);
                return;
            }

            if (op == PdfContentStreamOperatorType.SetLineCap)
            {
                HandleSetLineCap(lastState, doubleOperands);
                return;
            }

            if (op == PdfContentStreamOperatorType.SetLineJoin)
            {
                HandleSetLineJoin(lastState, doubleOperands);
                return;
            }

            // Operators not handled here, including text and state save/restore, fall through to
            // the base class.
            base.HandleOperator(op, doubleOperands, objectOperands);
        }

        #endregion

        #region Protected

        protected override void OnFragmentAdded(PdfTextFragment fragment, PdfGraphicsState state)
        {
            // A fill brush is set only for rendering modes that paint the glyph interior;
            // stroke-only and invisible modes leave the fragment without one.
            if(state.TextRenderingMode == PdfTextRenderingMode.FillText
                || state.TextRenderingMode == PdfTextRenderingMode.FillAndClipText
                || state.TextRenderingMode == PdfTextRenderingMode.FillStrokeText
                || state.TextRenderingMode == PdfTextRenderingMode.FillStrokeAndClipText)
            {
                // Without both a fill colour space and a fill colour there is nothing to convert,
                // so the brush is left unset rather than defaulted.
                if(state.FillColorSpace != null && state.FillColor != null)
                {
                    // Pattern spaces produce a pattern colour, which needs its own brush type; the
                    // cast yields null if the converted colour is of another kind.
                    if(state.FillColorSpace.Type == PdfColorSpaceType.Pattern)
                    {
                        fragment.Brush = new PdfPatternBrush(state.FillColorSpace.DisconnectServer(state.FillColor) as PdfPatternColor);
                    }
                    else
                    {
                        fragment.Brush = new PdfBrush(state.FillColorSpace.DisconnectServer(state.FillColor));    
                    }
                }
            }

            // This is checked independently of the fill test, so the fill-and-stroke modes give
            // the fragment both a brush and a pen.
            if(state.TextRenderingMode == PdfTextRenderingMode.StrokeText
                || state.TextRenderingMode == PdfTextRenderingMode.StrokeAndClipText
                || state.TextRenderingMode == PdfTextRenderingMode.FillStrokeText
                || state.TextRenderingMode == PdfTextRenderingMode.FillStrokeAndClipText)
            {
                if(state.StrokeColorSpace != null)
                {
                    if(state.StrokeColor != null)
                    {
                        if (state.StrokeColorSpace.Type == PdfColorSpaceType.Pattern)
                        {
                            // The pen width is the line width in effect when the text is shown.
                            fragment.Pen = new PdfPatternPen(state.StrokeColorSpace.DisconnectServer(state.StrokeColor) as PdfPatternColor, state.LineWidth);
                        }
                        else
                        {
                            fragment.Pen = new PdfPen(state.StrokeColorSpace.DisconnectServer(state.StrokeColor), state.LineWidth);
                        }

                        // Cap and join are copied after the pen is built, so they apply to either
                        // pen type.
                        fragment.Pen.LineCap = state.LineCap;
                        fragment.Pen.LineJoin = state.LineJoin;
                    }
                }
            }

        }
        #endregion

        #endregion
    }
}
