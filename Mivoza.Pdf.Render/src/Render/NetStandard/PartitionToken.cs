/*
 * Renders one PDF page into a render context by parsing its content streams and annotation
 * appearances, turning each parser event into drawing calls. ReplaceBookmark must run first
 * because it builds pageMatrix; it then calls RenderPage, which picks the render context, joins
 * the content streams, runs a VectorService with the handlers attached and then draws annotation
 * appearances. Every handler combines the graphics state CTM with pageMatrix before handing
 * geometry to renderContext. Form XObjects, soft masks, tiling patterns and Type 3 glyph
 * procedures start nested VectorService parsers wired to the same handlers, so they share
 * pageMatrix, renderContext and fontSubstitution. QuoteActivity can be called to stop rendering
 * early.
 */
using Mivoza.Pdf.Annotations;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Core.Exceptions;
using Mivoza.Pdf.Forms;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Graphics.Text;
using Mivoza.Pdf.Imaging;
using Mivoza.Pdf.Rendering;
using Mivoza.Pdf.Rendering.Core;
using System;
using System.Collections.Generic;

namespace Mivoza.Pdf.Render.NetStandard
{
    /// <summary>
    /// Each instance is bound to one page by its constructor. ReplaceBookmark can be called again
    /// and rebuilds pageMatrix and the render context each time, but stopRequested is never
    /// cleared, so after QuoteActivity every later call returns null.
    /// </summary>
    internal class PartitionToken
    {
        private PdfPage page;

        /// <summary>
        /// Maps the page's default user space to output space. The handlers apply it after each
        /// state CTM. RenderType3Text swaps in a glyph matrix while a glyph procedure is parsed, so
        /// handlers running during that parse map through the glyph matrix instead.
        /// </summary>
        private PdfMatrix pageMatrix;

        /// <summary>
        /// Receives every drawing call and is replaced on each RenderPage; its DetachOutline is
        /// what rendering returns.
        /// </summary>
        private ClientContext renderContext;

        /// <summary>
        /// Holds the page and form XObject parsers while they run, so QuoteActivity can stop them;
        /// pattern and glyph parsers are never added.
        /// </summary>
        private List<VectorService> activeParsers;

        /// <summary>
        /// Copied from the settings in RenderPage and handed to the page and form parsers.
        /// </summary>
        private PdfFontSubstitution fontSubstitution;

        /// <summary>
        /// Set only by QuoteActivity and checked between content streams and annotations, so a stop
        /// takes effect at those points or inside a listed parser.
        /// </summary>
        private bool stopRequested;

        internal PartitionToken(PdfPage page)
        {
            this.page = page;
            activeParsers = new List<VectorService>();
            stopRequested = false;
        }

        /// <summary>
        /// Builds pageMatrix from the crop box (or the media box when there is none) and the page
        /// rotation, then renders. Returns null without rendering when a stop was already
        /// requested.
        /// </summary>
        internal PdfRenderNode ReplaceBookmark(PdfTileRenderer tileRenderer, double width, double height, PdfRendererSettings settings, Dictionary<string, string> options)
        {
            PdfStandardRectangle pdfStandardRectangle = page.CropBox;
            if (pdfStandardRectangle == null)
            {
                pdfStandardRectangle = page.MediaBox;
            }

            // The rectangle is rebuilt from a BoundingBox over the same corners, and the rebuilt
            // rectangle's LLX and URY drive the translation below.
            BoundingBox boundingBox = new BoundingBox(pdfStandardRectangle.LLX, pdfStandardRectangle.LLY, pdfStandardRectangle.URX, pdfStandardRectangle.URY);
            pdfStandardRectangle = new PdfStandardRectangle(boundingBox.X1, boundingBox.Y1, boundingBox.X2, boundingBox.Y2);
            pageMatrix = new PdfMatrix();
            double sx = 1.0;
            double sy = 1.0;
            // Moves the top-left corner to the origin and then flips y. For a box of 0,0,612,792,
            // the point (0,792) maps to (0,0) and (0,0) maps to (0,792), so y grows downward.
            pageMatrix.Translate(0.0 - pdfStandardRectangle.LLX, 0.0 - pdfStandardRectangle.URY);
            pageMatrix.Multiply(PdfMatrix.ScaledMatrix(sx, 0.0 - sy), multiplyAfter: true);
            int rotation = page.Rotation;
            // The rotation is applied last, after the translation and the flip.
            pageMatrix.Multiply(PdfMatrix.RotatedMatrix(rotation), multiplyAfter: true);
            PdfRenderNode pdfRenderNode = null;
            if (!stopRequested)
            {
                pdfRenderNode = RenderPage(tileRenderer, width, height, settings, options);
            }

            return pdfRenderNode;
        }

        /// <summary>
        /// Sets the stop flag first, so RenderPage returns at its next check, then stops each
        /// parser still listed as running.
        /// </summary>
        internal void QuoteActivity()
        {
            stopRequested = true;
            for (int i = 0; i < activeParsers.Count; i++)
            {
                activeParsers[i].Stop();
            }
        }

        /// <summary>
        /// Rendering runs in two phases: the page content is parsed and drawn first, then
        /// annotation appearances are drawn on top. Whatever renderContext has collected is
        /// returned, including when a stop cuts the run short.
        /// </summary>
        private PdfRenderNode RenderPage(PdfTileRenderer tileRenderer, double width, double height, PdfRendererSettings settings, Dictionary<string, string> options)
        {
            fontSubstitution = settings.FontSubstitution;
            if (page.CropBox == null)
            {
                _ = page.MediaBox;
            }

            PdfImageDecoderContext pdfImageDecoderContext = null;
            pdfImageDecoderContext = new PdfImageDecoderContext();
            // Only the presence of the FastJpegHandling key matters; its value is never read.
            pdfImageDecoderContext.DecodeForRendering = options.ContainsKey("FastJpegHandling");
            // A tile renderer selects AspectDesigner together with buffered image decoding;
            // otherwise a plain ClientContext is used.
            if (tileRenderer != null)
            {
                pdfImageDecoderContext.UseBuffer = true;
                renderContext = new AspectDesigner(tileRenderer, settings);
            }
            else
            {
                renderContext = new ClientContext();
            }

            PdfStream pdfStream = null;
            // Contents may be a single stream or an array of streams. An array is merged into one
            // PdfBlockStream so the parser sees a single continuous content stream.
            PdfCosArray pdfCosArray = page.CosDictionary[PdfNames.Contents] as PdfCosArray;
            if (pdfCosArray != null)
            {
                pdfStream = new PdfBlockStream();
                for (int i = 0; i < pdfCosArray.Length; i++)
                {
                    if (stopRequested)
                    {
                        // Returning here skips both parsing and annotations.
                        return renderContext.DetachOutline;
                    }

                    PdfCosStream pdfCosStream = pdfCosArray[i] as PdfCosStream;
                    if (pdfCosStream != null)
                    {
                        // The raw stream position is saved before DecodedStream is written out and
                        // put back afterwards, so the page's stream object is left where it was.
                        long position = pdfCosStream.InternalStream.Position;
                        pdfCosStream.DecodedStream.WriteTo(pdfStream);
                        // A space byte is written after each stream so a token at the end of one
                        // stream cannot run into the first token of the next.
                        pdfStream.WriteByte(32);
                        pdfCosStream.InternalStream.Position = position;
                    }
                }
            }
            else
            {
                PdfCosStream pdfCosStream2 = page.CosDictionary[PdfNames.Contents] as PdfCosStream;
                if (pdfCosStream2 != null)
                {
                    // A single stream is parsed from its decoded data directly, without copying.
                    pdfStream = pdfCosStream2.DecodedStream;
                }
            }

            if (stopRequested)
            {
                return renderContext.DetachOutline;
            }

            try
            {
                if (pdfStream != null)
                {
                    // Parsing always starts at the first byte, whichever branch produced the
                    // stream.
                    pdfStream.Position = 0L;
                    VectorService vectorService = new VectorService();
                    vectorService.fontCount = fontSubstitution;
                    vectorService.AttachContext = pdfImageDecoderContext;
                    vectorService.Context = page;
                    vectorService.ConnectMenuItem = settings.ErrorHandling;
                    // The parser is listed only while it runs so that QuoteActivity can reach it;
                    // the attach and detach calls bracket the parse.
                    activeParsers.Add(vectorService);
                    AttachHandlers(vectorService);
                    vectorService.ParseContent(pdfStream, true, true);
                    DetachHandlers(vectorService);
                    bool removed = activeParsers.Remove(vectorService);
                }

                // The text, image and graphics switches are forced on so that annotation
                // appearances draw in full even when the page's own content had some of them off.
                // The caller's values are saved here and written back once the loop finishes.
                bool renderText = settings.RenderText;
                bool renderImages = settings.RenderImages;
                bool renderGraphics = settings.RenderGraphics;
                settings.RenderText = true;
                settings.RenderImages = true;
                settings.RenderGraphics = true;
                for (int j = 0; j < page.Annotations.Count; j++)
                {
                    if (stopRequested)
                    {
                        return renderContext.DetachOutline;
                    }

                    // Widget annotations depend only on RenderFormFields, and every other
                    // annotation type only on RenderAnnotations.
                    if (page.Annotations[j].Type == PdfAnnotationType.Widget)
                    {
                        if (!settings.RenderFormFields)
                        {
                            continue;
                        }
                    }
                    else if (!settings.RenderAnnotations)
                    {
                        continue;
                    }

                    RenderAnnotation(page.Annotations[j]);
                }

                settings.RenderText = renderText;
                settings.RenderImages = renderImages;
                settings.RenderGraphics = renderGraphics;
            }
            catch (PdfInvalidPageContentException)
            {
                // Invalid page content ends rendering, but the exception is rethrown only under
                // ThrowException; otherwise the partial result is returned.
                if (settings.ErrorHandling == PdfRendererErrorHandling.ThrowException)
                {
                    throw;
                }
            }

            return renderContext.DetachOutline;
        }

        /// <summary>
        /// Draws an annotation's normal appearance stream scaled into its Rect. Check widgets use
        /// the appearance for their current checked state. Nothing is drawn when there is no
        /// appearance stream, no Rect or no BBox, or when the Rect width or height is zero or 65535
        /// or more.
        /// </summary>
        private void RenderAnnotation(PdfAnnotation annotation)
        {
            PdfCosStream pdfCosStream = null;
            PdfCheckWidget pdfCheckWidget = annotation as PdfCheckWidget;
            if (pdfCheckWidget != null)
            {
                PdfAnnotationAppearance pdfAnnotationAppearance = (pdfCheckWidget.Checked ? pdfCheckWidget.CheckedStateNormalAppearance : pdfCheckWidget.UncheckedStateNormalAppearance);
                if (pdfAnnotationAppearance != null)
                {
                    pdfCosStream = pdfAnnotationAppearance.CosDictionary as PdfCosStream;
                }
            }
            else if (annotation.NormalAppearance != null)
            {
                pdfCosStream = annotation.NormalAppearance.CosDictionary as PdfCosStream;
            }

            if (pdfCosStream != null)
            {
                PdfCosArray rectArray = annotation.CosDictionary[PdfNames.Rect] as PdfCosArray;
                if (rectArray != null)
                {
                    double num = rectArray.GetElementAsNumber(0);
                    double num2 = rectArray.GetElementAsNumber(1);
                    double num3 = rectArray.GetElementAsNumber(2);
                    double num4 = rectArray.GetElementAsNumber(3);
                    // num5 and num6 are the Rect width and height; a Rect given right-to-left or
                    // top-to-bottom yields negative values, which pass the checks below.
                    double num5 = num3 - num;
                    double num6 = num4 - num2;
                    PdfCosArray pdfCosArray = pdfCosStream[PdfNames.BBox] as PdfCosArray;
                    if (pdfCosArray != null && num5 != 0.0 && num6 != 0.0 && num5 < 65535.0 && num6 < 65535.0)
                    {
                        double[] array = new double[4]
                        {
                            pdfCosArray.GetElementAsNumber(0),
                            pdfCosArray.GetElementAsNumber(1),
                            pdfCosArray.GetElementAsNumber(2),
                            pdfCosArray.GetElementAsNumber(3)
                        };

                        PdfCosArray pdfCosArray2 = pdfCosStream[PdfNames.Matrix] as PdfCosArray;
                        // The BBox values are passed to FileQueue.UnregisterStream together with
                        // the appearance Matrix, or an identity matrix when there is none, and the
                        // array is read afterwards as the box to fit into Rect.
                        FileQueue.UnregisterStream((pdfCosArray2 != null) ? FileQueue.ViewLine(pdfCosArray2) : new PdfMatrix(), array);
                        // A zero-width or zero-height box gives a scale of 0 instead of dividing
                        // by zero.
                        double sx = ((array[2] == array[0]) ? 0.0 : (num5 / (array[2] - array[0])));
                        double sy = ((array[3] == array[1]) ? 0.0 : (num6 / (array[3] - array[1])));
                        // Example: Rect 100,200,150,220 with box 0,0,25,10 gives sx 2, sy 2, tx
                        // 100, ty 200, so the box's lower-left corner lands on the Rect's
                        // lower-left corner.
                        double tx = num - array[0] * sx;
                        double ty = num2 - array[1] * sy;
                        PdfRenderingGraphicsState pdfRenderingGraphicsState = new PdfRenderingGraphicsState();
                        // A fresh state whose CTM holds only this fit, so RenderForm then applies
                        // the form Matrix before it.
                        pdfRenderingGraphicsState.CTM = new PdfMatrix(sx, 0.0, 0.0, sy, tx, ty);
                        RenderForm(pdfCosStream, pdfRenderingGraphicsState);
                    }
                }
            }
        }

        /// <summary>
        /// Wires all twelve parser events to this class's handlers. Each AttachHandlers call must
        /// be paired with DetachHandlers on the same parser, since nested parsers attach the same
        /// handlers.
        /// </summary>
        private void AttachHandlers(VectorService parser)
        {
            parser.reasonDisposed += OnStrokePath;
            parser.wrapperDisposed += OnFillPath;
            parser.namesInstance += OnClipPath;
            parser.childLock += OnRestoreState;
            parser.lastValues += OnShading;
            parser.syncObjectList += OnSoftMask;
            parser.uriLength += OnImage;
            parser.activeAddress += OnImageMask;
            parser.generatorID += OnInlineImage;
            parser.currentLine += RenderForm;
            parser.childCategory += OnPattern;
            parser.firstTimer += OnText;
        }

        private void DetachHandlers(VectorService parser)
        {
            parser.reasonDisposed -= OnStrokePath;
            parser.wrapperDisposed -= OnFillPath;
            parser.namesInstance -= OnClipPath;
            parser.childLock -= OnRestoreState;
            parser.lastValues -= OnShading;
            parser.syncObjectList -= OnSoftMask;
            parser.uriLength -= OnImage;
            parser.activeAddress -= OnImageMask;
            parser.generatorID -= OnInlineImage;
            parser.currentLine -= RenderForm;
            parser.childCategory -= OnPattern;
            parser.firstTimer -= OnText;
        }

        /// <summary>
        /// Strokes a path. Pattern strokes are drawn by clipping to the stroke and painting the
        /// pattern or shading inside it. Nothing is drawn when the stroke color space is null.
        /// </summary>
        private void OnStrokePath(GraphicPath path, PdfRenderingGraphicsState state)
        {
            // The device matrix is the CTM followed by pageMatrix; the CTM itself is copied, not
            // changed.
            PdfMatrix pdfMatrix = new PdfMatrix(state.CTM);
            pdfMatrix.Multiply(pageMatrix, multiplyAfter: true);
            if (state.StrokeColorSpace == null)
            {
                return;
            }

            if (state.StrokeColorSpace.Type == PdfColorSpaceType.Pattern && state.StrokePattern != null)
            {
                if (state.StrokePattern.Shading != null)
                {
                    // The shading case draws only when the returned bounds have positive width and
                    // height.
                    double[] array = renderContext.ListCommand(path, state, pdfMatrix, true);
                    if (array[2] - array[0] > 0.0 && array[3] - array[1] > 0.0)
                    {
                        // ClearImage and SortNetwork bracket the shading, the same pair that
                        // BeginGroup and EndGroup use. DetachBitmap between them is the call
                        // OnRestoreState makes, and ClipDepth is lowered by one after it.
                        renderContext.ClearImage(array, state);
                        renderContext.QuoteActivity(path, state, pdfMatrix);
                        // Shadings and pattern cells receive pageMatrix rather than the CTM
                        // product, because a pattern matrix maps pattern space to the page's
                        // default space under the PDF standard.
                        renderContext.OpenTreeNode(state.StrokePattern.Shading, state, pageMatrix, false);
                        renderContext.DetachBitmap();
                        state.ClipDepth--;
                        renderContext.SortNetwork(state);
                    }
                }
                else
                {
                    renderContext.QuoteActivity(path, state, pdfMatrix);
                    renderContext.RemoveActivator(path, state, pageMatrix, true);
                    renderContext.DetachBitmap();
                    state.ClipDepth--;
                }
            }
            else
            {
                // A stroke in any other color is drawn in a single call.
                renderContext.AddStore(path, state, pdfMatrix);
            }
        }

        /// <summary>
        /// Fill counterpart of OnStrokePath, passing fillMode and renderFlag through. Unlike the
        /// stroke case, the shading branch draws without checking for empty bounds.
        /// </summary>
        private void OnFillPath(GraphicPath path, PdfRenderingGraphicsState state, PdfFillMode fillMode, bool renderFlag)
        {
            PdfMatrix pdfMatrix = new PdfMatrix(state.CTM);
            pdfMatrix.Multiply(pageMatrix, multiplyAfter: true);
            if (state.FillColorSpace == null)
            {
                return;
            }

            if (state.FillColorSpace.Type == PdfColorSpaceType.Pattern && state.FillPattern != null)
            {
                if (state.FillPattern.Shading != null)
                {
                    double[] array = renderContext.ListCommand(path, state, pdfMatrix, renderFlag);
                    renderContext.ClearImage(array, state);
                    renderContext.ReplaceBookmark(path, state, pdfMatrix, fillMode, renderFlag);
                    renderContext.OpenTreeNode(state.FillPattern.Shading, state, pageMatrix, renderFlag);
                    renderContext.DetachBitmap();
                    state.ClipDepth--;
                    renderContext.SortNetwork(state);
                }
                else
                {
                    renderContext.ReplaceBookmark(path, state, pdfMatrix, fillMode, renderFlag);
                    renderContext.RemoveActivator(path, state, pageMatrix, renderFlag);
                    renderContext.DetachBitmap();
                    state.ClipDepth--;
                }
            }
            else
            {
                renderContext.UnregisterResource(path, state, pdfMatrix, fillMode, renderFlag);
            }
        }

        /// <summary>
        /// Adds a clip in device space; renderFlag is passed through unchanged.
        /// </summary>
        private void OnClipPath(GraphicPath path, PdfRenderingGraphicsState state, PdfFillMode fillMode, bool renderFlag)
        {
            PdfMatrix pdfMatrix = new PdfMatrix(state.CTM);
            pdfMatrix.Multiply(pageMatrix, multiplyAfter: true);
            renderContext.ReplaceBookmark(path, state, pdfMatrix, fillMode, renderFlag);
        }

        /// <summary>
        /// The drawing half of a graphics-state restore, also used to undo the clip that RenderForm
        /// pushes.
        /// </summary>
        private void OnRestoreState()
        {
            renderContext.DetachBitmap();
        }

        /// <summary>
        /// Shading paint fills the current clip using the CTM followed by pageMatrix.
        /// </summary>
        private void OnShading(GraphicShading shading, PdfRenderingGraphicsState state)
        {
            PdfMatrix pdfMatrix = new PdfMatrix(state.CTM);
            pdfMatrix.Multiply(pageMatrix, multiplyAfter: true);
            renderContext.OpenTreeNode(shading, state, pdfMatrix, true);
        }

        /// <summary>
        /// During the call, state.CTM temporarily holds the device matrix (CTM followed by
        /// pageMatrix), while the argument is a copy of the untouched CTM. The CTM object is
        /// changed in place, so its six values are saved first and written back afterwards for the
        /// parser, which keeps using it.
        /// </summary>
        private void OnImage(GraphicImage image, PdfRenderingGraphicsState state)
        {
            PdfMatrix pdfMatrix = new PdfMatrix(state.CTM);
            PdfMatrix cTM = state.CTM;
            double m = cTM.M11;
            double m2 = cTM.M12;
            double m3 = cTM.M21;
            double m4 = cTM.M22;
            double tX = cTM.TX;
            double tY = cTM.TY;
            cTM.Multiply(pageMatrix, multiplyAfter: true);
            renderContext.OpenEmulator(image, state, pdfMatrix);
            cTM.M11 = m;
            cTM.M12 = m2;
            cTM.M21 = m3;
            cTM.M22 = m4;
            cTM.TX = tX;
            cTM.TY = tY;
        }

        /// <summary>
        /// Same save, multiply and restore pattern as OnImage, for image masks.
        /// </summary>
        private void OnImageMask(GraphicImage image, PdfRenderingGraphicsState state)
        {
            PdfMatrix pdfMatrix = new PdfMatrix(state.CTM);
            PdfMatrix cTM = state.CTM;
            double m = cTM.M11;
            double m2 = cTM.M12;
            double m3 = cTM.M21;
            double m4 = cTM.M22;
            double tX = cTM.TX;
            double tY = cTM.TY;
            cTM.Multiply(pageMatrix, multiplyAfter: true);
            renderContext.DeleteSelection(image, state, pdfMatrix);
            cTM.M11 = m;
            cTM.M12 = m2;
            cTM.M21 = m3;
            cTM.M22 = m4;
            cTM.TX = tX;
            cTM.TY = tY;
        }

        /// <summary>
        /// Same save, multiply and restore pattern as OnImage, for inline images.
        /// </summary>
        private void OnInlineImage(GraphicImage image, PdfRenderingGraphicsState state)
        {
            PdfMatrix pdfMatrix = new PdfMatrix(state.CTM);
            PdfMatrix cTM = state.CTM;
            double m = cTM.M11;
            double m2 = cTM.M12;
            double m3 = cTM.M21;
            double m4 = cTM.M22;
            double tX = cTM.TX;
            double tY = cTM.TY;
            cTM.Multiply(pageMatrix, multiplyAfter: true);
            renderContext.FormatMenuItem(image, state, pdfMatrix);
            cTM.M11 = m;
            cTM.M12 = m2;
            cTM.M21 = m3;
            cTM.M22 = m4;
            cTM.TX = tX;
            cTM.TY = tY;
        }

        /// <summary>
        /// Draws a form XObject by clipping to its BBox and parsing its content with a nested
        /// parser on a copy of the state. The form Matrix is applied before the CTM. The caller's
        /// state is left unchanged apart from what the render context does with it.
        /// </summary>
        private void RenderForm(PdfCosStream formStream, PdfRenderingGraphicsState state)
        {
            PdfMatrix pdfMatrix = new PdfMatrix(state.CTM);
            PdfFormXObject pdfFormXObject = new PdfFormXObject(formStream);
            PdfMatrix matrix = pdfFormXObject.Matrix;
            if (matrix != null)
            {
                pdfMatrix.Multiply(matrix, multiplyAfter: false);
            }

            PdfRenderingGraphicsState pdfRenderingGraphicsState = new PdfRenderingGraphicsState(state);
            // The copy carries the combined matrix, so handlers fired by the nested parser map
            // through form Matrix, then CTM, then pageMatrix.
            pdfRenderingGraphicsState.DisableStream = true;
            pdfRenderingGraphicsState.CTM = pdfMatrix;
            PdfCosArray pdfCosArray = formStream[PdfNames.BBox] as PdfCosArray;
            if (pdfCosArray == null)
            {
                return;
            }

            // A missing BBox or one with fewer than four numbers means nothing is drawn.
            double[] array = DatabaseType.ChangeTemplate(pdfCosArray);
            if (array.Length < 4)
            {
                return;
            }

            // A box whose corners are exactly 32768,32768 and -32768,-32768 is skipped without
            // drawing.
            if (array[0] == 32768.0 && array[1] == 32768.0 && array[2] == -32768.0 && array[3] == -32768.0)
            {
                return;
            }

            // Built from the untransformed BBox, because OnClipPath below applies the copy's CTM
            // to it.
            GraphicPath pathToClip = CreateRectanglePath(array);
            // A non-Normal blend mode or a set ExitAssistant wraps the form in a group. The box is
            // transformed by the form's combined matrix here, and then by pageMatrix in
            // BeginGroup.
            if (state.BlendMode != PdfBlendMode.Normal || state.ExitAssistant != null)
            {
                FileQueue.UnregisterStream(pdfMatrix, array);
                BeginGroup(array, pdfRenderingGraphicsState);
            }

            PdfGroupXObject pdfTransparencyGroup = pdfFormXObject.TransparencyGroup;
            // The BBox clip is pushed before parsing and removed by OnRestoreState afterwards, so
            // content inside the form cannot reach past its box.
            OnClipPath(pathToClip, pdfRenderingGraphicsState, PdfFillMode.Winding, false);
            VectorService vectorService = new VectorService(pdfRenderingGraphicsState);
            vectorService.fontCount = fontSubstitution;
            vectorService.Context = new PdfFormXObject(formStream);
            // Listed like the page parser so that QuoteActivity can stop a long form.
            activeParsers.Add(vectorService);
            AttachHandlers(vectorService);
            vectorService.ParseContent(formStream.DecodedStream, true, false);
            vectorService.HandleEndParsing();
            DetachHandlers(vectorService);
            bool removed = activeParsers.Remove(vectorService);
            OnRestoreState();
            // The condition is checked again on the caller's state, matching the check that opened
            // the group.
            if (state.BlendMode != PdfBlendMode.Normal || state.ExitAssistant != null)
            {
                EndGroup(state);
            }
        }

        /// <summary>
        /// Renders the soft mask form held by ExitAssistant into the mask layer. The mask's BBox is
        /// taken through the mask Matrix, the CTM and pageMatrix to give device bounds for
        /// SearchServer, then the mask form is drawn, and ExitDisk closes the layer.
        /// </summary>
        private void OnSoftMask(PdfRenderingGraphicsState state)
        {
            if (state.ExitAssistant != null)
            {
                double[] array = DatabaseType.ChangeTemplate(state.ExitAssistant.Mask.CosDictionary[PdfNames.BBox] as PdfCosArray);
                PdfMatrix pdfMatrix = new PdfMatrix(state.CTM);
                if (state.ExitAssistant.Mask.Matrix != null)
                {
                    pdfMatrix.Multiply(state.ExitAssistant.Mask.Matrix, multiplyAfter: false);
                }

                FileQueue.UnregisterStream(pdfMatrix, array);
                FileQueue.UnregisterStream(pageMatrix, array);
                renderContext.SearchServer(array, state);
                // The copy has no soft mask, Normal blending and full alpha, so RenderForm neither
                // opens a group for it nor lets it recurse into another soft mask.
                PdfRenderingGraphicsState pdfRenderingGraphicsState = new PdfRenderingGraphicsState(state);
                pdfRenderingGraphicsState.ExitAssistant = null;
                pdfRenderingGraphicsState.BlendMode = PdfBlendMode.Normal;
                pdfRenderingGraphicsState.FillAlpha = 1.0;
                pdfRenderingGraphicsState.StrokeAlpha = 1.0;
                PdfGroupXObject transparencyGroup = state.ExitAssistant.Mask.TransparencyGroup;
                // The mask's TransparencyGroup is cleared only for the duration of the RenderForm
                // call and then put back.
                state.ExitAssistant.Mask.TransparencyGroup = null;
                RenderForm(state.ExitAssistant.Mask.CosDictionary as PdfCosStream, pdfRenderingGraphicsState);
                state.ExitAssistant.Mask.TransparencyGroup = transparencyGroup;
                renderContext.ExitDisk(state);
            }
        }

        /// <summary>
        /// Returns a closed rectangle path through the corners (x1,y1), (x2,y1), (x2,y2) and
        /// (x1,y2) of a four-number box, ending with an item that carries no points. The box is
        /// used in its own coordinates; no matrix is applied.
        /// </summary>
        private GraphicPath CreateRectanglePath(double[] box)
        {
            GraphicPathItem graphicPathItem = new GraphicPathItem();
            graphicPathItem.ItemCommand = 1;
            graphicPathItem.Points = new double[2]
            {
                box[0],
                box[1]
            };

            GraphicPath graphicPath = new GraphicPath(graphicPathItem);
            GraphicPathItem item = new GraphicPathItem
            {
                ItemCommand = 2,
                Points = new double[2]
                {
                    box[2],
                    box[1]
                }
            };

            graphicPath.OpenEmulator(item);
            GraphicPathItem item2 = new GraphicPathItem
            {
                ItemCommand = 2,
                Points = new double[2]
                {
                    box[2],
                    box[3]
                }
            };

            graphicPath.OpenEmulator(item2);
            GraphicPathItem item3 = new GraphicPathItem
            {
                ItemCommand = 2,
                Points = new double[2]
                {
                    box[0],
                    box[3]
                }
            };

            graphicPath.OpenEmulator(item3);
            GraphicPathItem item4 = new GraphicPathItem
            {
                ItemCommand = 6,
                Points = Array.Empty<double>()
            };

            graphicPath.OpenEmulator(item4);
            return graphicPath;
        }

        /// <summary>
        /// Opens a pattern cell in the render context, using the cell state's CTM followed by
        /// pageMatrix.
        /// </summary>
        private void BeginPattern(GraphicPattern pattern, PdfRenderingGraphicsState state)
        {
            PdfMatrix pdfMatrix = new PdfMatrix(state.CTM);
            pdfMatrix.Multiply(pageMatrix, multiplyAfter: true);
            renderContext.SplitStore(pattern, state, pdfMatrix);
        }

        private void EndPattern(GraphicPattern pattern)
        {
            renderContext.RebuildContext(pattern);
        }

        /// <summary>
        /// Handles only PatternType 1, the tiling pattern; a missing PatternType counts as 1. It
        /// parses the cell content into a GraphicPattern and stores the result as the state's
        /// stroke or fill pattern.
        /// </summary>
        private void OnPattern(PdfCosDictionary patternDictionary, PdfRenderingGraphicsState state, bool isStroke)
        {
            if ((int)patternDictionary.GetKeyValueAsNumber(PdfNames.PatternType, 1.0) == 1)
            {
                PdfTilingPattern pdfTilingPattern = null;
                // PaintType 1 builds a colored tiling pattern; any other value builds an uncolored
                // one.
                pdfTilingPattern = (((int)patternDictionary.GetKeyValueAsNumber(PdfNames.PaintType, 1.0) != 1) ? ((PdfTilingPattern)new PdfUncoloredTilingPattern(1.0, 1.0)) : ((PdfTilingPattern)new PdfColoredTilingPattern(1.0, 1.0)));

                pdfTilingPattern.PatternContainer = new PdfFormXObject(patternDictionary as PdfCosStream);
                GraphicPattern graphicPattern = new GraphicPattern();
                graphicPattern.XStep = patternDictionary.GetKeyValueAsNumber(PdfNames.XStep, 0.0);
                graphicPattern.YStep = patternDictionary.GetKeyValueAsNumber(PdfNames.YStep, 0.0);
                // A missing Matrix falls back to identity, and a missing XStep or YStep to 0.
                graphicPattern.Matrix = new PdfMatrix();
                double[] array = new double[6]
                {
                    1.0,
                    0.0,
                    0.0,
                    1.0,
                    0.0,
                    0.0
                };

                PdfCosArray pdfCosArray = patternDictionary[PdfNames.Matrix] as PdfCosArray;
                if (pdfCosArray != null)
                {
                    array = DatabaseType.ChangeTemplate(pdfCosArray);
                }

                PdfMatrix matrix = new PdfMatrix(array[0], array[1], array[2], array[3], array[4], array[5]);
                graphicPattern.Matrix.Multiply(matrix, multiplyAfter: false);
                PdfRenderingGraphicsState pdfRenderingGraphicsState = new PdfRenderingGraphicsState();
                // The cell is parsed in pattern space alone, with the page CTM not applied, and
                // the handlers then add pageMatrix after it.
                pdfRenderingGraphicsState.CTM = new PdfMatrix(graphicPattern.Matrix);
                PdfCosArray pdfCosArray2 = patternDictionary[PdfNames.BBox] as PdfCosArray;
                if (pdfCosArray2 != null)
                {
                    double[] array2 = DatabaseType.ChangeTemplate(pdfCosArray2);
                    // The cell is drawn only when BBox has at least four numbers, but the pattern
                    // is assigned to the state either way.
                    if (array2.Length >= 4)
                    {
                        graphicPattern.Bbox = array2;
                        BeginPattern(graphicPattern, pdfRenderingGraphicsState);
                        VectorService vectorService = new VectorService(pdfRenderingGraphicsState);
                        vectorService.Context = pdfTilingPattern.PatternContainer;
                        AttachHandlers(vectorService);
                        // Runs between BeginPattern and EndPattern, so every handler call it
                        // triggers lands in the pattern cell. This parser is never listed in
                        // activeParsers.
                        vectorService.ParseContent((patternDictionary as PdfCosStream).DecodedStream, true, true);
                        DetachHandlers(vectorService);
                        EndPattern(graphicPattern);
                    }
                }

                if (isStroke)
                {
                    state.StrokePattern = graphicPattern;
                }
                else
                {
                    state.FillPattern = graphicPattern;
                }
            }
        }

        /// <summary>
        /// Draws a text run. One kind of font is routed to RenderType3Text. For every other font,
        /// the glyph outlines are merged into one path and filled, stroked or clipped according to
        /// the text rendering mode.
        /// </summary>
        private void OnText(PdfRenderingGraphicsState state)
        {
            PdfMatrix pdfMatrix = new PdfMatrix(state.CTM);
            pdfMatrix.Multiply(pageMatrix, multiplyAfter: true);
            // This branch draws glyphs by running their content streams instead of using outlines.
            if (state.DisableReference.ExtractDirectory.DetachBitmap.DisableSelection == AddinService.addressCollection)
            {
                RenderType3Text(state);
                renderContext.DisposeWindow(state, pdfMatrix);
                return;
            }

            PdfMatrix pdfMatrix2 = null;
            GraphicPath graphicPath = new GraphicPath();
            // Each glyph's outlines are placed with RegisterDomain, with its translation replaced
            // by the glyph's own position.
            for (int i = 0; i < state.SortImage.Count; i++)
            {
                pdfMatrix2 = new PdfMatrix(state.RegisterDomain);
                pdfMatrix2.TX = state.SortImage[i].X;
                pdfMatrix2.TY = state.SortImage[i].Y;
                for (int j = 0; j < state.SortImage[i].VectorGlyph.ChangeTemplate.Count; j++)
                {
                    GraphicPath graphicPath2 = new GraphicPath(state.SortImage[i].VectorGlyph.ChangeTemplate[j]);
                    graphicPath2.DisposeWindow(pdfMatrix2);
                    graphicPath2.DeleteSelection(pdfMatrix2.TX, pdfMatrix2.TY);
                    graphicPath2.FormatMenuItem();
                    graphicPath.OpenTreeNode(graphicPath2);
                }
            }

            graphicPath.ListWindow();
            // Every combined mode fills before it strokes and clips last. A mode not listed here,
            // such as invisible text, draws nothing.
            switch (state.TextRenderingMode)
            {
                case PdfTextRenderingMode.Fill:
                {
                    OnFillPath(graphicPath, state, PdfFillMode.Winding, true);
                    break;
                }

                case PdfTextRenderingMode.Stroke:
                {
                    OnStrokePath(graphicPath, state);
                    break;
                }

                case PdfTextRenderingMode.FillAndStroke:
                {
                    OnFillPath(graphicPath, state, PdfFillMode.Winding, true);
                    OnStrokePath(graphicPath, state);
                    break;
                }

                case PdfTextRenderingMode.Clip:
                {
                    OnClipPath(graphicPath, state, PdfFillMode.Winding, true);
                    break;
                }

                case PdfTextRenderingMode.FillAndClip:
                {
                    OnFillPath(graphicPath, state, PdfFillMode.Winding, true);
                    OnClipPath(graphicPath, state, PdfFillMode.Winding, true);
                    break;
                }

                case PdfTextRenderingMode.StrokeAndClip:
                {
                    OnStrokePath(graphicPath, state);
                    OnClipPath(graphicPath, state, PdfFillMode.Winding, true);
                    break;
                }

                case PdfTextRenderingMode.FillStrokeClip:
                {
                    OnFillPath(graphicPath, state, PdfFillMode.Winding, true);
                    OnStrokePath(graphicPath, state);
                    OnClipPath(graphicPath, state, PdfFillMode.Winding, true);
                    break;
                }
            }
        }

        /// <summary>
        /// Each glyph procedure is parsed with pageMatrix swapped for that glyph's matrix, so the
        /// normal handlers draw the glyph in place. Glyphs with no procedure stream are skipped.
        /// </summary>
        private void RenderType3Text(PdfRenderingGraphicsState state)
        {
            PdfMatrix pdfMatrix = new PdfMatrix(state.CTM);
            pdfMatrix.Multiply(pageMatrix, multiplyAfter: true);
            PdfMatrix pdfMatrix2 = null;
            AssistantOptions assistantOptions = state.DisableReference.ExtractDirectory.DetachBitmap as AssistantOptions;
            PdfContentStreamContainer pdfContentStreamContainer = new PdfContentStreamContainer(state.FontDictionary as PdfCosDictionaryContainer);
            // A font without its own Resources is given the page's Resources; the font dictionary
            // is changed in place and the change stays after rendering.
            if (state.FontDictionary[PdfNames.Resources] == null)
            {
                state.FontDictionary[PdfNames.Resources] = page.CosDictionary[PdfNames.Resources];
            }

            for (int i = 0; i < state.SortImage.Count; i++)
            {
                PdfMatrix pdfMatrix3 = new PdfMatrix(new PdfMatrix(state.RegisterDomain)
                {
                    TX = state.SortImage[i].X,
                    TY = state.SortImage[i].Y
                });

                pdfMatrix3.Multiply(pdfMatrix, multiplyAfter: true);
                // Only the fractional part of the translation is kept, snapped down to steps of
                // 0.2. For example, TX 103.47 gives 0.47, then (0.471 × 5) truncated is 2, and 2 /
                // 5 is 0.4.
                pdfMatrix3.TX = (int)((pdfMatrix3.TX - Math.Floor(pdfMatrix3.TX) + 0.001) * 5.0) / 5.0;
                pdfMatrix3.TY = (int)((pdfMatrix3.TY - Math.Floor(pdfMatrix3.TY) + 0.001) * 5.0) / 5.0;
                // ReduceStub is applied after the snap, so it is the last step of the glyph
                // matrix.
                pdfMatrix3.Multiply(assistantOptions.ReduceStub);
                PdfStream pdfStream = assistantOptions.ClearServer(state.SortImage[i].GlyphIndex);
                if (pdfStream != null)
                {
                    pdfStream.Position = 0L;
                    // The render context gets the glyph stream and both matrices before parsing;
                    // the returned value is not used.
                    int glyphResult = renderContext.ExtractDirectory(pdfStream, state, pageMatrix, pdfMatrix3);
                    // pageMatrix is saved and replaced so handlers fired during this parse map
                    // through the glyph matrix; it is put back right after DetachHandlers.
                    pdfMatrix2 = pageMatrix;
                    pageMatrix = pdfMatrix3;
                    VectorService vectorService = new VectorService();
                    vectorService.Context = pdfContentStreamContainer;
                    AttachHandlers(vectorService);
                    // The position is reset again so parsing starts at the first byte, whatever
                    // ExtractDirectory read.
                    pdfStream.Position = 0L;
                    vectorService.ParseContent(pdfStream, true, true);
                    DetachHandlers(vectorService);
                    pageMatrix = pdfMatrix2;
                    renderContext.SaveStore(state.SortImage[i]);
                }
            }
        }

        /// <summary>
        /// Starts a group over a box that is already in page space. The box is copied first so the
        /// caller's array is not transformed twice, then mapped by pageMatrix and passed to
        /// ClearImage.
        /// </summary>
        private void BeginGroup(double[] box, PdfRenderingGraphicsState state)
        {
            double[] array = new double[box.Length];
            Array.Copy(box, array, box.Length);
            FileQueue.UnregisterStream(pageMatrix, array);
            renderContext.ClearImage(array, state);
        }

        /// <summary>
        /// Closes the group opened by BeginGroup; the two must stay paired.
        /// </summary>
        private void EndGroup(PdfRenderingGraphicsState state)
        {
            renderContext.SortNetwork(state);
        }
    }
}
