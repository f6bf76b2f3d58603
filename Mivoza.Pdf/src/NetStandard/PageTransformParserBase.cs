using System;
using System.Collections.Generic;
using System.IO;
using Mivoza.Pdf.Content;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Graphics.Operators;
using Mivoza.Pdf.Transforms;

namespace Mivoza.Pdf.NetStandard
{
    /// <summary>
    /// Turns each parsed content-stream operator into an operator object and passes it to the page
    /// transform. Operator types without a case here are dropped.
    /// </summary>
    internal class PageTransformParserBase : PdfContentParser
    {
        private PdfPageTransform transform;

        private FontTextConverter textConverter;

        internal PageTransformParserBase(PdfPageTransform transform)
            : base(null)
        {
            this.transform = transform;
        }

        /// <summary>
        /// Numeric operands start at index 1 and index 0 holds their count, which the colour cases
        /// use to size their arrays. Example: three components 0.1 0.2 0.3 arrive as [3, 0.1, 0.2,
        /// 0.3].
        /// </summary>
        public override void HandleOperator(PdfContentStreamOperatorType operatorType, double[] doubleOperands, List<PdfCosObject> objectOperands)
        {
            PdfContentStreamOperator pdfContentStreamOperator = null;
            switch (operatorType)
            {
                case PdfContentStreamOperatorType.CloseFillNonZeroStroke:
                case PdfContentStreamOperatorType.CloseFillEvenOddStroke:
                case PdfContentStreamOperatorType.FillNonZeroStroke:
                case PdfContentStreamOperatorType.FillEvenOddStroke:
                case PdfContentStreamOperatorType.BeginText:
                case PdfContentStreamOperatorType.BeginCompatibilitySection:
                case PdfContentStreamOperatorType.EndMarkedContent:
                case PdfContentStreamOperatorType.EndText:
                case PdfContentStreamOperatorType.EndCompatibilitySection:
                case PdfContentStreamOperatorType.FillNonZero:
                case PdfContentStreamOperatorType.FillNonZero2:
                case PdfContentStreamOperatorType.FillOddEven:
                case PdfContentStreamOperatorType.CloseSubpath:
                case PdfContentStreamOperatorType.EndPath:
                case PdfContentStreamOperatorType.SaveGraphicsState:
                case PdfContentStreamOperatorType.RestoreGraphicsState:
                case PdfContentStreamOperatorType.Stroke:
                case PdfContentStreamOperatorType.CloseStroke:
                case PdfContentStreamOperatorType.MoveStartNextTextLine:
                case PdfContentStreamOperatorType.SetClipNonZero:
                case PdfContentStreamOperatorType.SetClipEvenOdd:
                    // These operators take no operands and are carried by type alone.
                    pdfContentStreamOperator = new PdfContentStreamOperator(operatorType);
                    break;
                case PdfContentStreamOperatorType.CCurveTo:
                    pdfContentStreamOperator = new PdfCCurveToOperator(doubleOperands[1], doubleOperands[2], doubleOperands[3], doubleOperands[4], doubleOperands[5], doubleOperands[6]);
                    break;
                case PdfContentStreamOperatorType.ConcatenateMatrix:
                    pdfContentStreamOperator = new PdfConcatenateMatrixOperator(doubleOperands[1], doubleOperands[2], doubleOperands[3], doubleOperands[4], doubleOperands[5], doubleOperands[6]);
                    break;
                case PdfContentStreamOperatorType.SetType3GlyphWidth:
                    pdfContentStreamOperator = new PdfSetType3GlyphWidthOperator(doubleOperands[1], doubleOperands[2]);
                    break;
                case PdfContentStreamOperatorType.SetType3GlyphWidthAndBoundingBox:
                    pdfContentStreamOperator = new PdfSetType3GlyphWidthAndBoundingBoxOperator(doubleOperands[1], doubleOperands[2], doubleOperands[3], doubleOperands[4], doubleOperands[5], doubleOperands[6]);
                    break;
                case PdfContentStreamOperatorType.SetGrayFill:
                    pdfContentStreamOperator = new PdfSetGrayFillOperator(doubleOperands[1]);
                    break;
                case PdfContentStreamOperatorType.SetGrayStroke:
                    pdfContentStreamOperator = new PdfSetGrayStrokeOperator(doubleOperands[1]);
                    break;
                case PdfContentStreamOperatorType.SetRgbFill:
                    pdfContentStreamOperator = new PdfSetRgbFillOperator(doubleOperands[1], doubleOperands[2], doubleOperands[3]);
                    break;
                case PdfContentStreamOperatorType.SetRgbStroke:
                    pdfContentStreamOperator = new PdfSetRgbStrokeOperator(doubleOperands[1], doubleOperands[2], doubleOperands[3]);
                    break;
                case PdfContentStreamOperatorType.SetCmykFill:
                    pdfContentStreamOperator = new PdfSetCmykFillOperator(doubleOperands[1], doubleOperands[2], doubleOperands[3], doubleOperands[4]);
                    break;
                case PdfContentStreamOperatorType.SetCmykStroke:
                    pdfContentStreamOperator = new PdfSetCmykStrokeOperator(doubleOperands[1], doubleOperands[2], doubleOperands[3], doubleOperands[4]);
                    break;
                case PdfContentStreamOperatorType.SetFlatnessTolerance:
                    pdfContentStreamOperator = new PdfSetFlatnessToleranceOperator(doubleOperands[1]);
                    break;
                case PdfContentStreamOperatorType.SetLineJoin:
                    // The double is truncated and cast without range checking, so an out-of-range
                    // value becomes an undefined enum member rather than an error.
                    pdfContentStreamOperator = new PdfSetLineJoinOperator((PdfLineJoin)doubleOperands[1]);
                    break;
                case PdfContentStreamOperatorType.SetLineCap:
                    pdfContentStreamOperator = new PdfSetLineCapOperator((PdfLineCap)doubleOperands[1]);
                    break;
                case PdfContentStreamOperatorType.LineTo:
                    pdfContentStreamOperator = new PdfLineToOperator(doubleOperands[1], doubleOperands[2]);
                    break;
                case PdfContentStreamOperatorType.MoveTo:
                    pdfContentStreamOperator = new PdfMoveToOperator(doubleOperands[1], doubleOperands[2]);
                    break;
                case PdfContentStreamOperatorType.SetMiterLimit:
                    pdfContentStreamOperator = new PdfSetMiterLimitOperator(doubleOperands[1]);
                    break;
                case PdfContentStreamOperatorType.Rectangle:
                    pdfContentStreamOperator = new PdfRectangleOperator(doubleOperands[1], doubleOperands[2], doubleOperands[3], doubleOperands[4]);
                    break;
                case PdfContentStreamOperatorType.SetFillColor:
                    {
                        // The component count comes from index 0. If it exceeds the values
                        // present, Array.Copy throws.
                        double[] array = new double[(int)doubleOperands[0]];
                        Array.Copy(doubleOperands, 1, array, 0, array.Length);
                        pdfContentStreamOperator = new PdfSetFillColorOperator(array);
                        break;
                    }
                case PdfContentStreamOperatorType.SetStrokeColor:
                    {
                        double[] array = new double[(int)doubleOperands[0]];
                        Array.Copy(doubleOperands, 1, array, 0, array.Length);
                        pdfContentStreamOperator = new PdfSetStrokeColorOperator(array);
                        break;
                    }
                case PdfContentStreamOperatorType.SetFillColorN:
                    {
                        double[] item = null;
                        // A zero count leaves the components null rather than empty, so an
                        // operator that carries only a pattern name has no component array.
                        if (doubleOperands[0] > 0.0)
                        {
                            item = new double[(int)doubleOperands[0]];
                            Array.Copy(doubleOperands, 1, item, 0, item.Length);
                        }
                        PdfCosName name = null;
                        if (objectOperands.Count > 0)
                        {
                            // The as cast yields null instead of throwing when the first object
                            // operand is not a name.
                            name = (objectOperands[0] as PdfCosName);
                        }
                        pdfContentStreamOperator = new PdfSetFillColorNOperator(item, name);
                        break;
                    }
                case PdfContentStreamOperatorType.SetStrokeColorN:
                    {
                        double[] item = null;
                        if (doubleOperands[0] > 0.0)
                        {
                            item = new double[(int)doubleOperands[0]];
                            Array.Copy(doubleOperands, 1, item, 0, item.Length);
                        }
                        PdfCosName name = null;
                        if (objectOperands.Count > 0)
                        {
                            name = (objectOperands[0] as PdfCosName);
                        }
                        pdfContentStreamOperator = new PdfSetStrokeColorNOperator(item, name);
                        break;
                    }
                case PdfContentStreamOperatorType.SetCharacterSpacing:
                    pdfContentStreamOperator = new PdfSetCharacterSpacingOperator(doubleOperands[1]);
                    break;
                case PdfContentStreamOperatorType.MoveTextPosition:
                    pdfContentStreamOperator = new PdfMoveTextPositionOperator(doubleOperands[1], doubleOperands[2]);
                    break;
                case PdfContentStreamOperatorType.MoveTextPositionSetLeading:
                    pdfContentStreamOperator = new PdfMoveTextPositionSetLeadingOperator(doubleOperands[1], doubleOperands[2]);
                    break;
                case PdfContentStreamOperatorType.SetTextLeading:
                    pdfContentStreamOperator = new PdfSetTextLeadingOperator(doubleOperands[1]);
                    break;
                case PdfContentStreamOperatorType.SetTextMatrix:
                    pdfContentStreamOperator = new PdfSetTextMatrixOperator(doubleOperands[1], doubleOperands[2], doubleOperands[3], doubleOperands[4], doubleOperands[5], doubleOperands[6]);
                    break;
                case PdfContentStreamOperatorType.SetTextRendering:
                    pdfContentStreamOperator = new PdfSetTextRenderingOperator((int)doubleOperands[1]);
                    break;
                case PdfContentStreamOperatorType.SetTextRise:
                    pdfContentStreamOperator = new PdfSetTextRiseOperator(doubleOperands[1]);
                    break;
                case PdfContentStreamOperatorType.SetWordSpacing:
                    pdfContentStreamOperator = new PdfSetWordSpacingOperator(doubleOperands[1]);
                    break;
                case PdfContentStreamOperatorType.SetTextHorizontalScaling:
                    pdfContentStreamOperator = new PdfSetTextHorizontalScalingOperator(doubleOperands[1]);
                    break;
                case PdfContentStreamOperatorType.VCurveTo:
                    pdfContentStreamOperator = new PdfVCurveToOperator(doubleOperands[1], doubleOperands[2], doubleOperands[3], doubleOperands[4]);
                    break;
                case PdfContentStreamOperatorType.SetLineWidth:
                    pdfContentStreamOperator = new PdfSetLineWidthOperator(doubleOperands[1]);
                    break;
                case PdfContentStreamOperatorType.YCurveTo:
                    pdfContentStreamOperator = new PdfYCurveToOperator(doubleOperands[1], doubleOperands[2], doubleOperands[3], doubleOperands[4]);
                    break;
                case PdfContentStreamOperatorType.SetFillColorSpace:
                    {
                        PdfCosName pdfCosName = null;
                        PdfCosObject pdfCosObject = null;
                        if (objectOperands.Count > 0)
                        {
                            pdfCosName = (objectOperands[0] as PdfCosName);
                            // A name that is not found in the resources is passed on as the colour
                            // space itself. This covers device colour spaces, which are named
                            // directly. With no object operand, both the name and the colour space
                            // source stay null.
                            pdfCosObject = (base.context as PdfContentStreamContainer).GetColorSpaceResource(pdfCosName);
                            if (pdfCosObject == null)
                            {
                                pdfCosObject = pdfCosName;
                            }
                        }
                        pdfContentStreamOperator = new PdfSetFillColorSpaceOperator(pdfCosName, PdfColorSpace.CreateFromCosColorSpace(pdfCosObject));
                        // Only the colour-space, XObject and font operators are given the
                        // container as Context here.
                        pdfContentStreamOperator.Context = (base.context as PdfContentStreamContainer);
                        break;
                    }
                case PdfContentStreamOperatorType.SetStrokeColorSpace:
                    {
                        PdfCosName pdfCosName = null;
                        PdfCosObject pdfCosObject = null;
                        if (objectOperands.Count > 0)
                        {
                            pdfCosName = (objectOperands[0] as PdfCosName);
                            pdfCosObject = (base.context as PdfContentStreamContainer).GetColorSpaceResource(pdfCosName);
                            if (pdfCosObject == null)
                            {
                                pdfCosObject = pdfCosName;
                            }
                        }
                        pdfContentStreamOperator = new PdfSetStrokeColorSpaceOperator(pdfCosName, PdfColorSpace.CreateFromCosColorSpace(pdfCosObject));
                        pdfContentStreamOperator.Context = (base.context as PdfContentStreamContainer);
                        break;
                    }
                case PdfContentStreamOperatorType.SetGraphicsState:
                    {
                        PdfCosName pdfCosName = null;
                        if (objectOperands.Count > 0)
                        {
                            pdfCosName = (objectOperands[0] as PdfCosName);
                        }
                        pdfContentStreamOperator = new PdfSetGraphicsStateOperator(pdfCosName);
                        break;
                    }
                case PdfContentStreamOperatorType.SetShading:
                    {
                        PdfCosName pdfCosName = null;
                        PdfCosDictionaryContainer pattern = null;
                        if (objectOperands.Count > 0)
                        {
                            pdfCosName = (objectOperands[0] as PdfCosName);
                            pattern = (base.context as PdfContentStreamContainer).GetShadingResource(pdfCosName) as PdfCosDictionaryContainer;
                        }
                        pdfContentStreamOperator = new PdfSetShadingOperator(pdfCosName, pattern);
                        break;
                    }
                case PdfContentStreamOperatorType.SetRenderingIntent:
                    {
                        PdfCosName pdfCosName = null;
                        if (objectOperands.Count > 0)
                        {
                            pdfCosName = (objectOperands[0] as PdfCosName);
                        }
                        pdfContentStreamOperator = new PdfSetRenderingIntentOperator(pdfCosName);
                        break;
                    }
                case PdfContentStreamOperatorType.BeginMarkedContentPropertyList:
                    {
                        PdfCosName textName = null;
                        if (objectOperands.Count > 0)
                        {
                            textName = (objectOperands[0] as PdfCosName);
                        }
                        pdfContentStreamOperator = new PdfBeginMarkedContentPropertyListOperator(textName, objectOperands[1]);
                        break;
                    }
                case PdfContentStreamOperatorType.BeginMarkedContent:
                    {
                        PdfCosName textName = null;
                        if (objectOperands.Count > 0)
                        {
                            textName = (objectOperands[0] as PdfCosName);
                        }
                        pdfContentStreamOperator = new PdfBeginMarkedContentOperator(textName);
                        break;
                    }
                case PdfContentStreamOperatorType.DefineMarkedContentPropertyList:
                    {
                        PdfCosName textName = null;
                        if (objectOperands.Count > 0)
                        {
                            textName = (objectOperands[0] as PdfCosName);
                        }
                        pdfContentStreamOperator = new PdfDefineMarkedContentPropertyListOperator(textName, objectOperands[1]);
                        break;
                    }
                case PdfContentStreamOperatorType.DefineMarkedContent:
                    {
                        PdfCosName textName = null;
                        if (objectOperands.Count > 0)
                        {
                            textName = (objectOperands[0] as PdfCosName);
                        }
                        pdfContentStreamOperator = new PdfDefineMarkedContentOperator(textName);
                        break;
                    }
                case PdfContentStreamOperatorType.SetLineDashPattern:
                    {
                        PdfCosArray pdfCosArray = null;
                        if (objectOperands.Count > 0)
                        {
                            pdfCosArray = (objectOperands[0] as PdfCosArray);
                        }
                        // The dash array is an object operand, so the phase is the first numeric
                        // operand at index 1. A non-array operand gives a null dash array.
                        pdfContentStreamOperator = new PdfSetLineDashPatternOperator((pdfCosArray != null) ? pdfCosArray.ReplaceContext() : null, doubleOperands[1]);
                        break;
                    }
                case PdfContentStreamOperatorType.DisplayXObject:
                    {
                        PdfCosName key = objectOperands[0] as PdfCosName;
                        PdfContentStreamContainer pdfContentStreamContainer = base.context as PdfContentStreamContainer;
                        PdfCosStream xObjectResource = pdfContentStreamContainer.GetXObjectResource(key) as PdfCosStream;
                        if (xObjectResource != null)
                        {
                            // Only an XObject whose /Subtype is /Image becomes an image operator;
                            // any other subtype becomes a form operator.
                            if (xObjectResource.SelectSolution("/Subtype", null) == "/Image")
                            {
                                pdfContentStreamOperator = new PdfDisplayImageXObjectOperator(objectOperands[0] as PdfCosName, xObjectResource);
                            }
                            else
                            {
                                pdfContentStreamOperator = new PdfDisplayFormXObjectOperator(objectOperands[0] as PdfCosName);
                            }
                        }
                        else
                        {
                            // An unresolved XObject still yields an image operator, with a null
                            // stream.
                            pdfContentStreamOperator = new PdfDisplayImageXObjectOperator(objectOperands[0] as PdfCosName, null);
                        }
                        pdfContentStreamOperator.Context = pdfContentStreamContainer;
                        break;
                    }
                case PdfContentStreamOperatorType.SetTextFontAndSize:
                    {
                        PdfCosName pdfCosName = null;
                        PdfFont resource = null;
                        if (objectOperands.Count > 0)
                        {
                            pdfCosName = (objectOperands[0] as PdfCosName);
                            PdfCosDictionary fontResource = (base.context as PdfContentStreamContainer).GetFontResource(pdfCosName);
                            if (fontResource != null)
                            {
                                resource = PdfFont.DisconnectOptions(fontResource);
                            }
                        }
                        PdfSetTextFontAndSizeOperator pdfSetTextFontAndSizeOperator = new PdfSetTextFontAndSizeOperator(pdfCosName, doubleOperands[1], resource);
                        pdfSetTextFontAndSizeOperator.Context = (base.context as PdfContentStreamContainer);
                        if (resource != null)
                        {
                            // The converter follows the current font. It is cleared when the font
                            // cannot be resolved, so one from a previous font is never kept.
                            this.textConverter = new FontTextConverter(resource.SelectConfig, null);
                        }
                        else
                        {
                            this.textConverter = null;
                        }
                        pdfContentStreamOperator = pdfSetTextFontAndSizeOperator;
                        break;
                    }
                case PdfContentStreamOperatorType.ShowText:
                    {
                        PdfCosString text = null;
                        if (objectOperands.Count > 0)
                        {
                            text = (objectOperands[0] as PdfCosString);
                        }
                        pdfContentStreamOperator = new PdfShowTextOperator(text);
                        break;
                    }
                case PdfContentStreamOperatorType.ShowText2:
                    {
                        PdfCosArray text_raw = null;
                        if (objectOperands.Count > 0)
                        {
                            text_raw = (objectOperands[0] as PdfCosArray);
                        }
                        pdfContentStreamOperator = new PdfShowText2Operator(text_raw);
                        break;
                    }
                case PdfContentStreamOperatorType.ShowText3:
                    {
                        PdfCosString text = null;
                        if (objectOperands.Count > 0)
                        {
                            text = (objectOperands[0] as PdfCosString);
                        }
                        pdfContentStreamOperator = new PdfShowText3Operator(text);
                        break;
                    }
                case PdfContentStreamOperatorType.ShowText4:
                    {
                        PdfCosString text = null;
                        if (objectOperands.Count > 0)
                        {
                            text = (objectOperands[0] as PdfCosString);
                        }
                        // Text plus two numeric operands, at indexes 1 and 2.
                        pdfContentStreamOperator = new PdfShowText4Operator(text, doubleOperands[1], doubleOperands[2]);
                        break;
                    }
                case PdfContentStreamOperatorType.BeginImage:
                    {
                        // Reads the inline image dictionary from the parser's work buffer before
                        // the image data is handled.
                        PdfCosDictionary dictionary = base.nameAvailable.ReadDictionary(base.workBuffer, 0L, 0);
                        PdfVisualImage pdfVisualImage = this.HandleInlineImage(base.context as PdfContentStreamContainer, dictionary, true, null);
                        // A MemoryStream over a fixed array cannot grow, so the array is sized to
                        // exactly the image stream's length.
                        byte[] array = new byte[pdfVisualImage.ImageStream.Length];
                        using (Stream stream = new MemoryStream(array))
                        {
                            pdfVisualImage.ImageStream.WriteTo(stream);
                        }
                        // For image masks every byte is bit-inverted; 0x0F becomes 0xF0.
                        if (pdfVisualImage.IsImageMask)
                        {
                            for (int i = 0; i < array.Length; i++)
                            {
                                array[i] = (byte)~array[i];
                            }
                        }
                        // Filter is removed from the dictionary that accompanies the copied bytes,
                        // so the operator never describes them as filtered.
                        dictionary[PdfNames.Filter] = null;
                        pdfContentStreamOperator = new PdfBeginImageDataOperator(dictionary, array);
                        break;
                    }
            }
            // Unhandled operator types leave the operator null, and nothing reaches the transform.
            if (pdfContentStreamOperator == null)
            {
                return;
            }
            this.transform.DeployMenuItem(pdfContentStreamOperator);
        }
    }
}
