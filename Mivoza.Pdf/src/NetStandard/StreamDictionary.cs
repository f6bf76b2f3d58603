/*
 * Tracks the colour and line-style operators of a content stream on top of the text-extraction
 * parser it derives from, so each text fragment records how it was painted. HandleOperator applies
 * colour-space, colour, line-width, cap, join and matrix operators to the current graphics state
 * and hands every other operator to the base parser. The base parser calls DisposeTemplate right
 * after adding each fragment, and the brush and pen are built there from whatever state those
 * operators left. The base parser also creates instances of this class for nested form XObjects,
 * so forms collect paint details the same way.
 */
using System;
using System.Collections.Generic;
using Mivoza.Pdf;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Graphics.Operators;
using Mivoza.Pdf.Graphics.Text;
using Mivoza.Pdf.Content;
using Mivoza.Pdf.Core.RapidPath;

namespace Mivoza.Pdf.NetStandard
{
	/// <summary>
	/// Adds colour, line-style and matrix operators to the text parser so fragments carry the brush
	/// and pen in effect when they were drawn.
	/// </summary>
	internal class StreamDictionary : MethodAttribute
	{
		public StreamDictionary()
		{
		}

		/// <summary>
		/// The base parser uses this constructor for form XObjects, passing a state that already
		/// has the form matrix applied.
		/// </summary>
		internal StreamDictionary(PdfGraphicsState state) : base(state)
		{
		}

		public override void HandleOperator(PdfContentStreamOperatorType op, double[] doubleOperands, List<PdfCosObject> objectOperands)
		{
			if (!base.IsValidOperator(op, doubleOperands, objectOperands))
			{
				return;
			}
			// Colour space names are looked up in the connection tree's current resource
			// dictionary, which is the form's own dictionary while a form is being parsed.
			ConnectionTree connectionTree = this.context as ConnectionTree;
			// Every setting below goes to the state on top of the stack, so the save and restore
			// operators handled in the base class scope colours and line styles just as they scope
			// text state.
			PdfGraphicsState category = this.graphicsState.Peek();
			if (op == PdfContentStreamOperatorType.SetStrokeColorSpace)
			{
				this.HandleSetStrokeColorSpace(category, connectionTree.RemoveTextFile, objectOperands[0] as PdfCosName);
				return;
			}
			if (op == PdfContentStreamOperatorType.SetFillColorSpace)
			{
				this.HandleSetFillColorSpace(category, connectionTree.RemoveTextFile, objectOperands[0] as PdfCosName);
				return;
			}
			if (op == PdfContentStreamOperatorType.SetStrokeColor || op == PdfContentStreamOperatorType.SetStrokeColorN)
			{
				this.HandleSetStrokeColor(category, doubleOperands);
				return;
			}
			if (op == PdfContentStreamOperatorType.SetFillColor || op == PdfContentStreamOperatorType.SetFillColorN)
			{
				this.HandleSetFillColor(category, doubleOperands);
				return;
			}
			if (op == PdfContentStreamOperatorType.SetRgbStroke)
			{
				this.HandleSetRgbStroke(category, doubleOperands);
				return;
			}
			if (op == PdfContentStreamOperatorType.SetRgbFill)
			{
				this.HandleSetRgbFill(category, doubleOperands);
				return;
			}
			if (op == PdfContentStreamOperatorType.SetCmykStroke)
			{
				this.HandleSetCmykStroke(category, doubleOperands);
				return;
			}
			if (op == PdfContentStreamOperatorType.SetCmykFill)
			{
				this.HandleSetCmykFill(category, doubleOperands);
				return;
			}
			if (op == PdfContentStreamOperatorType.SetGrayStroke)
			{
				this.HandleSetGrayStroke(category, doubleOperands);
				return;
			}
			if (op == PdfContentStreamOperatorType.SetGrayFill)
			{
				this.HandleSetGrayFill(category, doubleOperands);
				return;
			}
			if (op == PdfContentStreamOperatorType.ConcatenateMatrix)
			{
				this.HandleConcatenateMatrix(category, doubleOperands);
				return;
			}
			if (op == PdfContentStreamOperatorType.SetLineWidth)
			{
				this.HandleSetLineWidth(category, doubleOperands);
				return;
			}
			if (op == PdfContentStreamOperatorType.SetLineCap)
			{
				this.HandleSetLineCap(category, doubleOperands);
				return;
			}
			if (op == PdfContentStreamOperatorType.SetLineJoin)
			{
				this.HandleSetLineJoin(category, doubleOperands);
				return;
			}
			// Text, font, state-stack and XObject operators fall through to the base handler.
			base.HandleOperator(op, doubleOperands, objectOperands);
		}

		protected override void DisposeTemplate(PdfTextFragment fragment, PdfGraphicsState state)
		{
			// A fill brush is recorded only for rendering modes that fill; pattern spaces produce
			// a pattern brush.
			if (state.TextRenderingMode == PdfTextRenderingMode.FillText || state.TextRenderingMode == PdfTextRenderingMode.FillAndClipText || state.TextRenderingMode == PdfTextRenderingMode.FillStrokeText || state.TextRenderingMode == PdfTextRenderingMode.FillStrokeAndClipText)
			{
				// With no colour space or no colour set, the fragment's brush is left unchanged.
				if (state.FillColorSpace != null)
				{
					if (state.FillColor != null)
					{
						if (state.FillColorSpace.Type == PdfColorSpaceType.Pattern)
						{
							// The as cast gives a null pattern colour when the converted colour is
							// of another type.
							fragment.Brush = new PdfPatternBrush(state.FillColorSpace.DisconnectServer(state.FillColor) as PdfPatternColor);
						}
						else
						{
							fragment.Brush = new PdfBrush(state.FillColorSpace.DisconnectServer(state.FillColor));
						}
					}
				}
			}
			// A pen is recorded only for stroking modes and takes the current line width, cap and
			// join.
			if (state.TextRenderingMode == PdfTextRenderingMode.StrokeText || state.TextRenderingMode == PdfTextRenderingMode.StrokeAndClipText || state.TextRenderingMode == PdfTextRenderingMode.FillStrokeText || state.TextRenderingMode == PdfTextRenderingMode.FillStrokeAndClipText)
			{
				if (state.StrokeColorSpace != null)
				{
					if (state.StrokeColor != null)
					{
						if (state.StrokeColorSpace.Type == PdfColorSpaceType.Pattern)
						{
							fragment.Pen = new PdfPatternPen(state.StrokeColorSpace.DisconnectServer(state.StrokeColor) as PdfPatternColor, state.LineWidth);
						}
						else
						{
							fragment.Pen = new PdfPen(state.StrokeColorSpace.DisconnectServer(state.StrokeColor), state.LineWidth);
						}
						// Cap and join are copied after construction, so both pattern pens and
						// plain pens get them.
						fragment.Pen.LineCap = state.LineCap;
						fragment.Pen.LineJoin = state.LineJoin;
					}
				}
			}
		}
	}
}
