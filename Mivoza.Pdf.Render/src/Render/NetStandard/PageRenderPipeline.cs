/*
 * Renders one PDF page into a tree of render nodes. It parses the page content and then its
 * annotations and form fields, and handles each drawing event raised by a RenderingContentParser
 * here. Each handler combines the event's CTM with the page matrix that RenderPage builds and
 * forwards the result to the shared recorder field. Form XObjects, soft masks, tiling patterns and
 * Type 3 glyphs start nested parsers with the same handlers, so they reuse recorder, pageMatrix,
 * sharedFonts, fontSubstitution and imageDecoderContext. RenderPage must run first, because it
 * sets pageMatrix before calling RenderContent; Cancel raises a flag and stops the parsers listed
 * in runningParsers.
 */
using System;
using System.Collections.Generic;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Rendering;
using Mivoza.Pdf.Rendering.Core;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Imaging;
using Mivoza.Pdf.Core.Exceptions;
using Mivoza.Pdf.Graphics.Text;
using Mivoza.Pdf.Forms;
using Mivoza.Pdf.Annotations;

namespace Mivoza.Pdf.Render.NetStandard
{
	/// <summary>
	/// Draws one page. It builds a page-to-device matrix, then parses the page content, annotations
	/// and form fields, and sends each drawing event to a RenderNodeRecorder with the current matrix
	/// combined with that page matrix. JoinSymbol may be called from elsewhere to cancel a render
	/// in progress.
	/// </summary>
	internal class PageRenderPipeline
	{
		/// <summary>
		/// Set in RenderPage when the options hold "Quadrifoglio" or "Experimental", then
		/// overwritten in RenderContent from "Quadrifoglio" alone. While true, DrawFormXObject and
		/// SetSoftMask do not transform bounding boxes into page space themselves.
		/// </summary>
		private bool nextGenEngine;
		private PdfPage page;
		private int pageIndex;
		/// <summary>
		/// The caller's list, kept by reference, so every parser created here appends its errors to
		/// the same list the caller reads.
		/// </summary>
		private List<PdfRenderingError> renderingErrors;
		private PdfRenderingErrorHandling errorHandling;
		/// <summary>
		/// Post-multiplied onto each CTM before it reaches the recorder; it is replaced by the tile
		/// renderer's matrix when one is used in next-gen mode.
		/// </summary>
		private PdfMatrix pageMatrix;
		/// <summary>
		/// Created anew for each render in RenderContent; every handler forwards to whichever
		/// recorder is current.
		/// </summary>
		private RenderNodeRecorder recorder;
		/// <summary>
		/// Holds the parsers currently parsing the page or a nested form, so Cancel can stop them;
		/// each is added before its ParseContent call and removed after it.
		/// </summary>
		private List<RenderingContentParser> runningParsers;
		private PdfImageDecoderContext imageDecoderContext;
		private PdfFontSubstitution fontSubstitution;
		/// <summary>
		/// Taken from the renderer settings and handed to every parser built during the render, so
		/// the page, its forms and its patterns all use one dictionary.
		/// </summary>
		private Dictionary<long, object> sharedFonts;
		/// <summary>
		/// Only Cancel sets this, and nothing here clears it, so an instance that has been
		/// cancelled stays cancelled.
		/// </summary>
		private bool cancelled;

		internal PageRenderPipeline ( PdfPage lastVariable, int valuesPosition, List<PdfRenderingError> variableCache )
		{
			// Stores the page, its index and the shared error list; no parsing happens until
			// RenderPage is called.
			this.page = lastVariable;
			runningParsers = new List<RenderingContentParser>();

			cancelled = false;
			this.nextGenEngine = false;

			this.pageIndex = valuesPosition;
			renderingErrors = variableCache;
		}

		/// <summary>
		/// Renders a PDF Page to a PdfRenderingSurface
		/// </summary>
		/// <param name="variableLength">Renderer settings</param>
		internal PdfRenderNode RenderPage ( PdfTileRenderer lastVariable, double valuesPosition, double variableCache, PdfRendererSettings variableLength, Dictionary<string, string> userDataID )
		{
			// The CropBox is used when present and the MediaBox otherwise; the chosen box defines
			// the page origin for pageMatrix.
			PdfStandardRectangle bbox = this.page.CropBox;

			if (bbox == null)
			{
				bbox = this.page.MediaBox;
			}

			// bbox is rebuilt from the BoundingBox's X1, Y1, X2 and Y2, and that copy drives the
			// matrix and the tile renderer call below.
			BoundingBox boundingBox = new BoundingBox(bbox.LLX, bbox.LLY, bbox.URX, bbox.URY);
			bbox = new PdfStandardRectangle(boundingBox.X1, boundingBox.Y1, boundingBox.X2, boundingBox.Y2);

			pageMatrix = new PdfMatrix();

			// With unit width and height the scale only flips the sign of Y, so one page unit
			// still maps to one device unit before rotation.
			double width = 1;
			double height = 1;

			// place 0,0 PDF coordinates in left bottom corner and flip Y axis
			pageMatrix.Translate(-bbox.LLX, -bbox.URY);
			// The translation by (-LLX, -URY) moves the crop box's top-left corner to the origin,
			// and the flip then makes y grow downward from there.
			pageMatrix.Multiply(PdfMatrix.ScaledMatrix(width, -height), true);

			// The page's Rotation is applied last, after the flip, so content is rotated about the
			// device origin.
			pageMatrix.Multiply(PdfMatrix.RotatedMatrix(this.page.Rotation), true);

			// The flag set here can be reset by RenderContent, which checks "Quadrifoglio" alone;
			// with only "Experimental" present, the surface bounds and tile matrix below still
			// change but the handlers run with nextGenEngine false.
			if (userDataID.ContainsKey("Quadrifoglio") || userDataID.ContainsKey("Experimental"))
			{
				this.nextGenEngine = true;

				if (variableLength.RenderingSurface != null)
				{
					// The base surface keeps its width and height but is moved so that its bounds
					// start at (0, 0).
					variableLength.RenderingSurface.BaseSurface.Bounds = new BoundingBox(0, 0,
																																							variableLength.RenderingSurface.BaseSurface.Bounds.Width,
																																							variableLength.RenderingSurface.BaseSurface.Bounds.Height);
				}

				if (lastVariable != null)
				{
					// A tile renderer supplies its own page-to-device matrix, which fully replaces
					// the one just built.
					pageMatrix = lastVariable.GraphicRenderer.GetRenderingMatrix(bbox.LLX, bbox.LLY, bbox.URX, bbox.URY, this.page.Rotation);
				}
			}

			PdfRenderNode valuesPositionResult = null;

			// When Cancel ran before this point, null is returned instead of a node.
			if (!cancelled)
			{
				valuesPositionResult = RenderContent(lastVariable, valuesPosition, variableCache, variableLength, userDataID);
			}

			return valuesPositionResult;
		}

		internal void Cancel ()
		{
			// The flag is checked only between content streams, before content parsing and between
			// annotations; work already inside a parser is halted only through Stop.
			cancelled = true;

			// Stops each parser in runningParsers when Cancel runs; tiling-pattern parsers created
			// in DrawPattern are never listed there, so Cancel does not reach them.
			for (int index = 0; index < runningParsers.Count; index++)
			{
				runningParsers[index].Stop();
			}
		}

		/// <summary>
		/// A tile renderer selects the TileForwardingNodeRecorder output path and also turns on buffered image
		/// decoding for the image context built later.
		/// </summary>
		private PdfRenderNode RenderContent ( PdfTileRenderer lastVariable, double valuesPosition, double variableCache, PdfRendererSettings variableLength, Dictionary<string, string> userDataID )
		{
			if (lastVariable != null)
			{
				// This writes into the caller's dictionary, so the "UseBuffer" entry stays there
				// after the render; the overload below reads it to set the image decoder's
				// UseBuffer.
				userDataID["UseBuffer"] = "true";
				recorder = new TileForwardingNodeRecorder(lastVariable, variableLength);
			}
			else 
			{
				recorder = new RenderNodeRecorder();
			}

			return RenderContent(recorder, valuesPosition, variableCache, variableLength, userDataID);
		}

		/// <summary>
		/// Returns the output provider's DrawImageMask result. That result is also returned on
		/// cancellation, so a caller may receive a partly drawn page.
		/// </summary>
		private PdfRenderNode RenderContent ( RenderNodeRecorder lastVariable, double valuesPosition, double variableCache, PdfRendererSettings variableLength, Dictionary<string, string> userDataID )
		{
			// These settings are copied to fields, because the handlers and the nested parsers
			// read them from the fields later in the render.
			fontSubstitution = variableLength.FontSubstitution;
			sharedFonts = variableLength.Settings;

			// Overwrites the value RenderPage chose, so from here on only the "Quadrifoglio" key
			// turns next-gen handling on.
			this.nextGenEngine = userDataID.ContainsKey("Quadrifoglio");
			this.errorHandling = variableLength.ErrorHandling;

			PdfStandardRectangle bbox = this.page.CropBox;

			if (bbox == null)
			{
				bbox = this.page.MediaBox;
			}

			imageDecoderContext = new PdfImageDecoderContext();

			// Each decoder option depends only on whether its key is present; the value is
			// ignored, so "UseBuffer" mapped to "false" still turns buffering on.
			imageDecoderContext.UseBuffer = userDataID.ContainsKey("UseBuffer");
			imageDecoderContext.DecodeForRendering = userDataID.ContainsKey("FastJpegHandling");
			imageDecoderContext.DecodeForNextGenEngine = userDataID.ContainsKey("Quadrifoglio");
			imageDecoderContext.DecodeForNextGenNativeEngine = userDataID.ContainsKey("NativeQuadrifoglio");
			imageDecoderContext.DecodeToBgra = userDataID.ContainsKey("DecodeToBgra");
			imageDecoderContext.AlignStrideTo4Bytes = userDataID.ContainsKey("AlignStrideTo4Bytes");
			imageDecoderContext.Force32BitImages = userDataID.ContainsKey("Force32BitImages");

			PdfStream contentStream = null;
			// Contents may be a single stream or an array of streams; when it is neither,
			// contentStream stays null, content parsing is skipped and only annotations are drawn.
			PdfCosArray contentArray = this.page.CosDictionary[PdfNames.Contents] as PdfCosArray;

			if (contentArray != null)
			{
				// The decoded streams of the array are joined into one block stream; elements that
				// are not streams are skipped.
				contentStream = new PdfBlockStream();

				for (int i = 0; i < contentArray.Length; i++)
				{
					if (cancelled)
					{
						return lastVariable.Head;
					}

					PdfCosStream stream = contentArray[i] as PdfCosStream;

					if (stream != null)
					{
						stream.DecodedStream.WriteTo(contentStream);
						// A space after each part keeps the last token of one stream from running
						// into the first token of the next.
						contentStream.WriteByte(( byte ) ' ');
					}
				}
			}
			else
			{
				PdfCosStream stream = this.page.CosDictionary[PdfNames.Contents] as PdfCosStream;

				if (stream != null)
				{
					contentStream = stream.DecodedStream;
				}
			}

			if (cancelled)
			{
				return lastVariable.Head;
			}

			try
			{
				if (contentStream != null)
				{
					// Rewinds the stream, because writing the parts leaves the block stream
					// positioned at its end.
					contentStream.Position = 0;

					// Registered in runningParsers so Cancel can stop it, and its handlers are
					// attached only for the duration of ParseContent.
					RenderingContentParser pagesourceManager = new RenderingContentParser(sharedFonts, this.pageIndex, this.renderingErrors);

					pagesourceManager.currentOptions = fontSubstitution;
					pagesourceManager.ImageDecoderContext = imageDecoderContext;

					pagesourceManager.Context = this.page;

					pagesourceManager.ErrorHandling = this.errorHandling;

					runningParsers.Add(pagesourceManager);

					AttachHandlers(pagesourceManager);

					pagesourceManager.ParseContent(contentStream, true, true);

					DetachHandlers(pagesourceManager);

					bool del = runningParsers.Remove(pagesourceManager);
				}

				// The caller's content switches are saved and forced on, so annotation appearances
				// are drawn in full even when the caller turned text, images or graphics off for
				// page content.
				bool renderText = variableLength.RenderText;
				bool renderImages = variableLength.RenderImages;
				bool renderGraphics = variableLength.RenderGraphics;

				variableLength.RenderText = true;
				variableLength.RenderImages = true;
				variableLength.RenderGraphics = true;

				try
				{
				for (int i = 0; i < this.page.Annotations.Count; i++)
				{
					if (cancelled)
					{
						return lastVariable.Head;
					}

					// Form-field widgets are drawn when RenderFormFields is on and their
					// visibility is not OnlyPrint; other annotations need RenderAnnotations and
					// must be neither Hidden nor Invisible.
					if (this.page.Annotations[i].Type == PdfAnnotationType.FormField)
					{
						if (((this.page.Annotations[i] as PdfFieldWidget).Visibility != PdfFieldWidgetVisibility.OnlyPrint) && variableLength.RenderFormFields)
						{
							DrawAnnotation(this.page.Annotations[i]);
						}
					}
					else if (variableLength.RenderAnnotations && !this.page.Annotations[i].Hidden && !this.page.Annotations[i].Invisible)
					{
						DrawAnnotation(this.page.Annotations[i]);
					}
				}

				}
				finally
				{
				// These restores run in a finally block, so the caller's values are put back even
				// when drawing an annotation throws or the render is cancelled.
				variableLength.RenderText = renderText;
				variableLength.RenderImages = renderImages;
				variableLength.RenderGraphics = renderGraphics;
				}
			}
			catch (PdfInvalidPageContentException)
			{
				// The catches run in order. Invalid page content is rethrown under ThrowException
				// or ThrowExceptionForAnyErrors, and invalid data only under
				// ThrowExceptionForAnyErrors; otherwise both are dropped without adding an error
				// to the list.
				if ((variableLength.ErrorHandling == PdfRenderingErrorHandling.ThrowException) || (variableLength.ErrorHandling == PdfRenderingErrorHandling.ThrowExceptionForAnyErrors))
				{
					throw;
				}
			}
			catch (PdfInvalidDataException)
			{
				if (variableLength.ErrorHandling == PdfRenderingErrorHandling.ThrowExceptionForAnyErrors)
				{
					throw;
				}
			}
			catch (Exception exception)
			{
				// Any other exception is rethrown only under ThrowExceptionForAnyErrors; otherwise
				// it is recorded as a GenericError for this page, and rendering still returns the
				// nodes recorded so far.
				if (variableLength.ErrorHandling == PdfRenderingErrorHandling.ThrowExceptionForAnyErrors)
				{
					throw;
				}

				PdfRenderingError error = new PdfRenderingError(this.pageIndex, PdfRenderingErrorType.GenericError, exception.Message);

				this.renderingErrors.Add(error);
			}

			// The recorder's Head is returned on every path, including a caught error, so the tree
			// may hold only part of the page.
			return lastVariable.Head;
		}

		private void DrawAnnotation ( PdfAnnotation lastVariable )
		{
			// Chooses an appearance stream, creates one when needed, and fits it into the
			// annotation's Rect through a CTM before drawing it as a form XObject.
			PdfCosStream appStream = null;

			PdfCheckWidget checkWidget = lastVariable as PdfCheckWidget;

			if (checkWidget != null)
			{
				// For a check box, the Checked flag chooses between the checked and unchecked
				// normal appearances; a missing appearance leaves appStream null and nothing is
				// drawn.
				PdfAnnotationAppearance appearance = checkWidget.Checked ? checkWidget.CheckedStateNormalAppearance : checkWidget.UncheckedStateNormalAppearance;

				if (appearance != null)
				{
					appStream = appearance.CosDictionary as PdfCosStream;
				}
			}
			else if (lastVariable.NormalAppearance != null)
			{
				appStream = lastVariable.NormalAppearance.CosDictionary as PdfCosStream;
			}

			// Appearances are generated only for annotations that are not check boxes and have a
			// visual rectangle with positive width and height; CreateAppearance changes the
			// annotation object itself.
			if ((appStream == null) && (checkWidget == null) && (lastVariable.VisualRectangle != null))
			{
				// create annotation apprearance if it is missed or invalid
				PdfVisualRectangle visualRectangle = lastVariable.VisualRectangle;

				if ((visualRectangle.Width > 0) && (visualRectangle.Height > 0))
				{
					lastVariable.CreateAppearance(true);

					if (lastVariable.NormalAppearance != null)
					{
						appStream = lastVariable.NormalAppearance.CosDictionary as PdfCosStream;
					}
				}
			}

			if (appStream != null)
			{
				PdfCosArray rect = lastVariable.CosDictionary[PdfNames.Rect] as PdfCosArray;

				if (rect != null)
				{
					// Rect is read as llx, lly, urx, ury and swapped below where needed, so width
					// and height come out non-negative.
					double llx = rect.GetElementAsNumber(0);
					double lly = rect.GetElementAsNumber(1);
					double urx = rect.GetElementAsNumber(2);
					double ury = rect.GetElementAsNumber(3);

					if (urx < llx)
					{
						double temp = urx;

						urx = llx;
						llx = temp;
					}

					if (ury < lly)
					{
						double temp = ury;

						ury = lly;
						lly = temp;
					}

					double width = urx - llx;
					double height = ury - lly;

					PdfCosArray appBBox = appStream[PdfNames.BBox] as PdfCosArray;

					// Annotations without an appearance BBox, or whose width or height is zero or
					// at least 65535, are not drawn.
					if ((appBBox != null) && (width != 0) && (height != 0) && (width < 65535) && (height < 65535))
					{
						double[] bbox = new double[4];

						bbox[0] = appBBox.GetElementAsNumber(0);
						bbox[1] = appBBox.GetElementAsNumber(1);
						bbox[2] = appBBox.GetElementAsNumber(2);
						bbox[3] = appBBox.GetElementAsNumber(3);

						// The appearance BBox is normalized in the same way as Rect before it is
						// transformed.
						if (bbox[2] < bbox[0])
						{
							double temp = bbox[2];

							bbox[2] = bbox[0];
							bbox[0] = temp;
						}

						if (bbox[3] < bbox[1])
						{
							double temp = bbox[3];

							bbox[3] = bbox[1];
							bbox[1] = temp;
						}

						PdfCosArray usedMatrix = appStream[PdfNames.Matrix] as PdfCosArray;
						// A missing Matrix in the appearance stream counts as the identity matrix.
						PdfMatrix matrix = (usedMatrix != null) ? MatrixHelper.FromArray(usedMatrix) : new PdfMatrix();

						// modify transformed bbox to be same as annotation rectangle
						MatrixHelper.TransformRectangle(matrix, bbox);

						// WARNING! These scale factors don't have to be equal!
						double scaleX = bbox[2] == bbox[0] ? 0 : width / (bbox[2] - bbox[0]);
						// A degenerate BBox with zero width or height gives a scale of 0 on that
						// axis, which flattens the appearance along that axis.
						double scaleY = bbox[3] == bbox[1] ? 0 : height / (bbox[3] - bbox[1]);

						// Example: Rect [100 200 300 250] gives width 200 and height 50; BBox [0 0
						// 100 25] with an identity Matrix gives scaleX = 2 and scaleY = 2, x = 100
						// and y = 200, so the box's corner (0,0) lands on (100,200).
						double x = llx - bbox[0] * scaleX;
						double y = lly - bbox[1] * scaleY;

						// A fresh graphics state is used, so nothing from the page content's final
						// state carries into the annotation; DrawFormXObject then combines the
						// form's own matrix with this CTM.
						PdfRenderingGraphicsState gs = new PdfRenderingGraphicsState();
						gs.CTM = new PdfMatrix(scaleX, 0, 0, scaleY, x, y);

						DrawFormXObject(appStream, gs, false);
					}
				}
			}
		}

		/// <summary>
		/// The same sixteen handlers must be detached in DetachHandlers. Both methods must be kept
		/// in step, or parsers keep calling into this instance.
		/// </summary>
		private void AttachHandlers ( RenderingContentParser lastVariable )
		{
			lastVariable.saveStateHandler += new SaveStateHandler(SaveState);
			lastVariable.restoreStateHandler += new RestoreStateHandler(RestoreState);
			lastVariable.blendModeHandler += new BlendModeHandler(SetBlendMode);
			lastVariable.strokePathHandler += new StrokePathHandler(StrokePath);
			lastVariable.fillPathHandler += new FillPathHandler(FillPath);
			lastVariable.fillStrokePathHandler += new FillStrokePathHandler(FillStrokePath);
			lastVariable.clipPathHandler += new ClipPathHandler(ClipPath);
			lastVariable.popClipHandler += new PopClipHandler(PopClip);
			lastVariable.shadingHandler += new ShadingHandler(FillShading);
			lastVariable.softMaskHandler += new SoftMaskHandler(SetSoftMask);
			lastVariable.imageHandler += new ImageHandler(DrawImage);
			lastVariable.imageWithMaskHandler += new ImageHandler(DrawImageWithMask);
			lastVariable.imageMaskHandler += new ImageHandler(DrawImageMask);
			lastVariable.formXObjectHandler += new FormXObjectHandler(DrawFormXObject);
			lastVariable.patternHandler += new PatternHandler(DrawPattern);
			lastVariable.showTextHandler += new ShowTextHandler(ShowText);
		}

		/// <summary>
		/// Each -= uses a new delegate, and C# delegates compare equal by target and method, so it
		/// removes the one matching handler that AttachHandlers added to this instance.
		/// </summary>
		private void DetachHandlers ( RenderingContentParser lastVariable )
		{
			lastVariable.saveStateHandler -= new SaveStateHandler(SaveState);
			lastVariable.restoreStateHandler -= new RestoreStateHandler(RestoreState);
			lastVariable.blendModeHandler -= new BlendModeHandler(SetBlendMode);
			lastVariable.strokePathHandler -= new StrokePathHandler(StrokePath);
			lastVariable.fillPathHandler -= new FillPathHandler(FillPath);
			lastVariable.fillStrokePathHandler -= new FillStrokePathHandler(FillStrokePath);
			lastVariable.clipPathHandler -= new ClipPathHandler(ClipPath);
			lastVariable.popClipHandler -= new PopClipHandler(PopClip);
			lastVariable.shadingHandler -= new ShadingHandler(FillShading);
			lastVariable.softMaskHandler -= new SoftMaskHandler(SetSoftMask);
			lastVariable.imageHandler -= new ImageHandler(DrawImage);
			lastVariable.imageWithMaskHandler -= new ImageHandler(DrawImageWithMask);
			lastVariable.imageMaskHandler -= new ImageHandler(DrawImageMask);
			lastVariable.formXObjectHandler -= new FormXObjectHandler(DrawFormXObject);
			lastVariable.patternHandler -= new PatternHandler(DrawPattern);
			lastVariable.showTextHandler -= new ShowTextHandler(ShowText);
		}

		private void SaveState ( PdfRenderingGraphicsState lastVariable )
		{
			// The CTM is copied, so appending pageMatrix leaves the parser's own state in user
			// space.
			PdfMatrix matrix = new PdfMatrix(lastVariable.CTM);

			matrix.Multiply(pageMatrix, true);

			recorder.SaveGraphicsState(lastVariable, matrix);
		}

		private void RestoreState ( PdfRenderingGraphicsState lastVariable )
		{
			// Same conversion as SaveState, so the recorder receives a device-space matrix for
			// each save and restore.
			PdfMatrix matrix = new PdfMatrix(lastVariable.CTM);

			matrix.Multiply(pageMatrix, true);

			recorder.RestoreGraphicsState(lastVariable, matrix);
		}

		private void SetBlendMode ( PdfRenderingGraphicsState lastVariable )
		{
			// Blend mode changes carry no geometry, so the state is passed on without a matrix.
			recorder.SetBlendMode(lastVariable);
		}

		private void StrokePath ( GraphicPath lastVariable, PdfRenderingGraphicsState valuesPosition, bool variableCache )
		{
			// The path's device matrix is the CTM followed by pageMatrix.
			PdfMatrix matrix = new PdfMatrix(valuesPosition.CTM);

			matrix.Multiply(pageMatrix, true);

			// Nothing is stroked when the state has no stroke color space.
			if (valuesPosition.StrokeColorSpace != null)
			{
				// A pattern stroke becomes a save, a clip to the stroke outline, the pattern fill
				// and then a restore. A shading pattern is filled through FillShading and a tiling
				// pattern through RenderPattern, and both receive pageMatrix rather than the
				// combined matrix.
				if ((valuesPosition.StrokeColorSpace.Type == PdfColorSpaceType.Pattern) && (valuesPosition.StrokePattern != null))
				{
					if (valuesPosition.StrokePattern.Shading != null)
					{
						recorder.SaveGraphicsState(valuesPosition, matrix);
						recorder.ClipStrokePath(lastVariable, valuesPosition, matrix);
						recorder.FillShading(valuesPosition.StrokePattern.Shading, valuesPosition, pageMatrix, false, true);

						recorder.EndClip();

						// The clip is ended and ClipDepth lowered before the restore, so the
						// pattern clip does not remain on the parser's state.
						valuesPosition.ClipDepth -= 1;

						recorder.RestoreGraphicsState(valuesPosition, matrix);

						return;
					}

					recorder.SaveGraphicsState(valuesPosition, matrix);
					recorder.ClipStrokePath(lastVariable, valuesPosition, matrix);
					recorder.RenderPattern(lastVariable, valuesPosition, pageMatrix, true);

					recorder.EndClip();

					valuesPosition.ClipDepth -= 1;

					recorder.RestoreGraphicsState(valuesPosition, matrix);

					return;
				}

				recorder.StrokePath(lastVariable, valuesPosition, matrix, variableCache);
			}
		}

		private void FillPath ( GraphicPath lastVariable, PdfRenderingGraphicsState valuesPosition, PdfFillMode variableCache, bool variableLength )
		{
			// The fill handler follows the same rules as StrokePath: no fill color space means
			// nothing is drawn, and a pattern fill is done by clipping to the path and painting
			// the pattern inside it.
			PdfMatrix matrix = new PdfMatrix(valuesPosition.CTM);

			matrix.Multiply(pageMatrix, true);

			if (valuesPosition.FillColorSpace != null)
			{
				if ((valuesPosition.FillColorSpace.Type == PdfColorSpaceType.Pattern) && (valuesPosition.FillPattern != null))
				{
					if (valuesPosition.FillPattern.Shading != null)
					{
						recorder.SaveGraphicsState(valuesPosition, matrix);
						recorder.ClipPath(lastVariable, valuesPosition, matrix, variableCache, variableLength);
						// The fill mode and flag given to the clip are passed to the recorder
						// unchanged; the shading call receives pageMatrix, with the flag and
						// false.
						recorder.FillShading(valuesPosition.FillPattern.Shading, valuesPosition, pageMatrix, variableLength, false);

						recorder.EndClip();

						valuesPosition.ClipDepth -= 1;

						recorder.RestoreGraphicsState(valuesPosition, matrix);

						return;
					}

					recorder.SaveGraphicsState(valuesPosition, matrix);
					recorder.ClipPath(lastVariable, valuesPosition, matrix, variableCache, variableLength);
					recorder.RenderPattern(lastVariable, valuesPosition, pageMatrix, variableLength);

					recorder.EndClip();

					valuesPosition.ClipDepth -= 1;

					recorder.RestoreGraphicsState(valuesPosition, matrix);

					return;
				}

				recorder.FillPath(lastVariable, valuesPosition, matrix, variableCache, variableLength);
			}
		}

		private void FillStrokePath ( GraphicPath lastVariable, PdfRenderingGraphicsState valuesPosition, PdfFillMode variableCache, bool variableLength )
		{
			// The fill is issued before the stroke, so the stroke is drawn over the filled area.
			FillPath(lastVariable, valuesPosition, variableCache, variableLength);
			StrokePath(lastVariable, valuesPosition, variableLength);
		}

		private void ClipPath ( GraphicPath lastVariable, PdfRenderingGraphicsState valuesPosition, PdfFillMode variableCache, bool variableLength )
		{
			PdfMatrix matrix = new PdfMatrix(valuesPosition.CTM);

			matrix.Multiply(pageMatrix, true);

			// JoinSymbol is called on the caller's path object itself, not on a copy, before the
			// recorder receives it.
			lastVariable.JoinSymbol();

			recorder.ClipPath(lastVariable, valuesPosition, matrix, variableCache, variableLength);
		}

		private void PopClip ()
		{
			// Ends the most recent clip in the recorder; DrawFormXObject calls it after parsing a
			// form to close the clip to the form's BBox.
			recorder.EndClip();
		}

		private void FillShading ( GraphicShading lastVariable, PdfRenderingGraphicsState valuesPosition )
		{
			PdfMatrix matrix = new PdfMatrix(valuesPosition.CTM);

			matrix.Multiply(pageMatrix, true);

			// A shading painted directly gets the combined device matrix, unlike shading patterns,
			// which get pageMatrix alone.
			recorder.FillShading(lastVariable, valuesPosition, matrix, true, false);
		}

		private void DrawImage ( GraphicImage lastVariable, PdfRenderingGraphicsState valuesPosition )
		{
			// Unlike the path handlers, the matrix argument is the CTM copied before pageMatrix is
			// applied; the page transform reaches the recorder only through the state's CTM during
			// the call.
			PdfMatrix matrix = new PdfMatrix(valuesPosition.CTM);

			double a = valuesPosition.CTM.M11;
			double b = valuesPosition.CTM.M12;
			double c = valuesPosition.CTM.M21;
			double d = valuesPosition.CTM.M22;
			double e = valuesPosition.CTM.TX;
			double f = valuesPosition.CTM.TY;

			// Multiply changes the state's CTM in place, so its six components are saved before
			// the call and written back afterward, because the parser keeps using this state
			// object.
			valuesPosition.CTM.Multiply(pageMatrix, true);
			recorder.FillImage(lastVariable, valuesPosition, matrix);

			valuesPosition.CTM.M11 = a;
			valuesPosition.CTM.M12 = b;
			valuesPosition.CTM.M21 = c;
			valuesPosition.CTM.M22 = d;
			valuesPosition.CTM.TX = e;
			valuesPosition.CTM.TY = f;
		}

		private void DrawImageWithMask ( GraphicImage lastVariable, PdfRenderingGraphicsState valuesPosition )
		{
			// Same save, transform and restore of the CTM as in DrawImage, here for images that
			// carry a mask.
			PdfMatrix matrix = new PdfMatrix(valuesPosition.CTM);

			double a = valuesPosition.CTM.M11;
			double b = valuesPosition.CTM.M12;
			double c = valuesPosition.CTM.M21;
			double d = valuesPosition.CTM.M22;
			double e = valuesPosition.CTM.TX;
			double f = valuesPosition.CTM.TY;

			valuesPosition.CTM.Multiply(pageMatrix, true);
			recorder.FillImageWithMask(lastVariable, valuesPosition, matrix);

			valuesPosition.CTM.M11 = a;
			valuesPosition.CTM.M12 = b;
			valuesPosition.CTM.M21 = c;
			valuesPosition.CTM.M22 = d;
			valuesPosition.CTM.TX = e;
			valuesPosition.CTM.TY = f;
		}

		private void DrawImageMask ( GraphicImage lastVariable, PdfRenderingGraphicsState valuesPosition )
		{
			// Same save, transform and restore of the CTM as in DrawImage, here for image masks.
			PdfMatrix matrix = new PdfMatrix(valuesPosition.CTM);

			double a = valuesPosition.CTM.M11;
			double b = valuesPosition.CTM.M12;
			double c = valuesPosition.CTM.M21;
			double d = valuesPosition.CTM.M22;
			double e = valuesPosition.CTM.TX;
			double f = valuesPosition.CTM.TY;

			valuesPosition.CTM.Multiply(pageMatrix, true);
			recorder.FillImageMask(lastVariable, valuesPosition, matrix);

			valuesPosition.CTM.M11 = a;
			valuesPosition.CTM.M12 = b;
			valuesPosition.CTM.M21 = c;
			valuesPosition.CTM.M22 = d;
			valuesPosition.CTM.TX = e;
			valuesPosition.CTM.TY = f;
		}

		private void DrawFormXObject ( PdfCosStream lastVariable, PdfRenderingGraphicsState valuesPosition, bool variableCache )
		{
			// The form's Matrix is combined with a copy of the caller's CTM; the caller's state is
			// not changed, because all later work uses the new state gs.
			PdfMatrix matrix = new PdfMatrix(valuesPosition.CTM);

			PdfFormXObject xObject = new PdfFormXObject(lastVariable);
			PdfMatrix xMatrix = xObject.Matrix;

			if (xMatrix != null)
			{
				matrix.Multiply(xMatrix, false);
			}

			PdfRenderingGraphicsState gs = new PdfRenderingGraphicsState(valuesPosition);

			gs.SortPath = true;
			gs.CTM = matrix;
			gs.Identifier = "FormXObjectGS";

			// A form without a BBox array is not drawn at all.
			PdfCosArray bboxArray = lastVariable[PdfNames.BBox] as PdfCosArray;

			if (bboxArray != null)
			{
				double[] bbox = CosArrayReader.ToDoubleArray(bboxArray);

				// A BBox of exactly [32768 32768 -32768 -32768] also makes the form draw nothing.
				if ((bbox[0] == 32768) && (bbox[1] == 32768) && (bbox[2] == -32768) && (bbox[3] == -32768))
				{
					return;
				}

				if (bbox.Length >= 4)
				{
					// The clip is built from the BBox in form space, before any transform, because
					// ClipPath applies gs.CTM and pageMatrix to it.
					GraphicPath clip = RectanglePath(bbox);

					// A non-Normal blend mode or a soft mask opens a separate layer around the
					// form, and that layer is closed by EndGroup after the content.
					if (!(valuesPosition.BlendMode == PdfBlendMode.Normal) || (valuesPosition.SoftMask != null))
					{
						// Outside next-gen mode the BBox is transformed in place by the form's
						// full matrix into page space, and BeginGroup then maps a copy of it to
						// device space with pageMatrix.
						if (!this.nextGenEngine)
						{
							MatrixHelper.TransformRectangle(matrix, bbox);
						}

						BeginGroup(bbox, gs);
					}

					PdfTransparencyGroup transparencyGroup = xObject.TransparencyGroup as PdfTransparencyGroup;

					if (transparencyGroup != null)
					{
						// With a Normal blend mode the BBox has not yet been transformed above, so
						// it is moved into page space here before the transparency group begins.
						if (valuesPosition.BlendMode == PdfBlendMode.Normal && !this.nextGenEngine)
						{
							MatrixHelper.TransformRectangle(matrix, bbox);
						}
						BeginTransparencyGroup(bbox, gs, transparencyGroup);
					}

					SaveState(gs);

					matrix = gs.CTM;

					// The form's bounding box becomes a clip under its own saved state, which
					// PopClip restores after parsing.
					ClipPath(clip, gs, PdfFillMode.Clip, false);

					// The nested parser starts from gs and shares the fonts, page index, error
					// list and image decoder context, so errors from the form are added to the
					// page's list.
					RenderingContentParser form = new RenderingContentParser(gs, sharedFonts, this.pageIndex, renderingErrors);

					form.ErrorHandling = errorHandling;
					form.currentOptions = fontSubstitution;

					form.Context = new PdfFormXObject(lastVariable);
					form.ImageDecoderContext = imageDecoderContext;

					runningParsers.Add(form);

					AttachHandlers(form);

					try
					{
						form.ParseContent(lastVariable.DecodedStream, true, false);
					}
					catch (PdfInvalidPageContentException)
					{
						// Invalid form content is swallowed unless a throwing mode is set; other
						// exceptions leave this method.
						if ((errorHandling == PdfRenderingErrorHandling.ThrowException) || (errorHandling == PdfRenderingErrorHandling.ThrowExceptionForAnyErrors))
						{
							throw;
						}
					}

					// Called while the handlers are still attached, so any drawing events it
					// raises still reach the recorder.
					form.HandleEndParsing();

					DetachHandlers(form);

					bool del = runningParsers.Remove(form);

					// Teardown runs in reverse order of setup: clip, saved state, transparency
					// group and outer group.
					PopClip();

					RestoreState(gs);

					if (transparencyGroup != null)
					{
						EndTransparencyGroup(valuesPosition, transparencyGroup);
					}

					// The same test as at the start, on the caller's state, so EndGroup is called
					// exactly when BeginGroup was.
					if (!(valuesPosition.BlendMode == PdfBlendMode.Normal) || (valuesPosition.SoftMask != null))
					{
						EndGroup(valuesPosition);
					}
				}
			}
		}

		private void SetSoftMask ( PdfRenderingGraphicsState lastVariable )
		{
			if (lastVariable.SoftMask != null)
			{
				// The mask's BBox is the bound of the soft mask. Outside next-gen mode it is
				// transformed by the CTM times the mask Matrix and then by pageMatrix, while
				// next-gen mode passes the untransformed box with the mask matrix set as the CTM.
				double[] bbox = CosArrayReader.ToDoubleArray(lastVariable.SoftMask.Mask.CosDictionary[PdfNames.BBox] as PdfCosArray);
				PdfMatrix matrix = new PdfMatrix(lastVariable.CTM);

				// This keeps a reference to the original CTM object, and matrix is a separate
				// object, so after BeginSoftMask the state can be pointed back at it unchanged.
				PdfMatrix savedCTM = lastVariable.CTM;

				if (lastVariable.SoftMask.Mask.Matrix != null)
				{
					matrix.Multiply(lastVariable.SoftMask.Mask.Matrix, false);
				}

				if (!this.nextGenEngine)
				{
					MatrixHelper.TransformRectangle(matrix, bbox);
					MatrixHelper.TransformRectangle(pageMatrix, bbox);
				}
				else
				{
					lastVariable.CTM = matrix;
				}

				recorder.BeginSoftMask(bbox, lastVariable);
				lastVariable.CTM = savedCTM;

				// The mask content is drawn with a copy of the state that has no soft mask, a
				// Normal blend and full alpha; without a soft mask, DrawFormXObject opens no group
				// around the mask content.
				PdfRenderingGraphicsState gs = new PdfRenderingGraphicsState(lastVariable);

				gs.SoftMask = null;
				gs.BlendMode = PdfBlendMode.Normal;
				gs.FillAlpha = 1;
				gs.StrokeAlpha = 1;

				PdfGroupXObject group = lastVariable.SoftMask.Mask.TransparencyGroup;
				// The mask's TransparencyGroup is detached while the mask form is drawn and is put
				// back right after.
				lastVariable.SoftMask.Mask.TransparencyGroup = null;

				DrawFormXObject(lastVariable.SoftMask.Mask.CosDictionary as PdfCosStream, gs, false);
				lastVariable.SoftMask.Mask.TransparencyGroup = group;

				recorder.EndSoftMask(lastVariable);
			}

			// This is reached whether or not a mask is present, so clearing the soft mask is also
			// passed to the recorder.
			recorder.SetSoftMask(lastVariable);
		}

		private GraphicPath RectanglePath ( double[] lastVariable )
		{
			// Builds a closed rectangle from a [x0 y0 x1 y1] array: the first item at (x0,y0),
			// then items at (x1,y0), (x1,y1) and (x0,y1) added through SplitQueue, and a last item
			// with command 6 and no points.
			GraphicPathItem item = new GraphicPathItem();
			item.ItemCommand = 1;
			item.Points = new double[] { lastVariable[0], lastVariable[1] };

			GraphicPath path = new GraphicPath(item);

			item = new GraphicPathItem();
			item.ItemCommand = 2;
			item.Points = new[] { lastVariable[2], lastVariable[1] };
			path.SplitQueue(item);

			item = new GraphicPathItem();
			item.ItemCommand = 2;
			item.Points = new[] { lastVariable[2], lastVariable[3] };
			path.SplitQueue(item);

			item = new GraphicPathItem();
			item.ItemCommand = 2;
			item.Points = new[] { lastVariable[0], lastVariable[3] };
			path.SplitQueue(item);

			item = new GraphicPathItem();
			item.ItemCommand = 6;
			item.Points = new double[0];
			path.SplitQueue(item);

			return path;
		}

		private void BeginPatternTile ( GraphicPattern lastVariable, PdfRenderingGraphicsState valuesPosition )
		{
			// The tile's device matrix is its state's CTM followed by pageMatrix, as for other
			// drawing events.
			PdfMatrix matrix = new PdfMatrix(valuesPosition.CTM);

			matrix.Multiply(pageMatrix, true);
			recorder.BeginPatternTile(lastVariable, valuesPosition, matrix);
		}

		private void EndPatternTile ( GraphicPattern lastVariable )
		{
			recorder.EndPatternTile(lastVariable);
		}

		private void DrawPattern ( PdfCosDictionary lastVariable, PdfRenderingGraphicsState valuesPosition, bool variableCache )
		{
			// Only PatternType 1 is handled, and a missing PatternType counts as 1; patterns of
			// any other type leave the state unchanged here.
			if (( int ) lastVariable.GetKeyValueAsNumber(PdfNames.PatternType, 1) == 1) // tiling
			{
				PdfTilingPattern tiling = null;

				// A PaintType of 1, also the default, makes a colored tiling pattern; any other
				// value makes an uncolored one.
				int paintType = ( int ) lastVariable.GetKeyValueAsNumber(PdfNames.PaintType, 1);

				if (paintType == 1)
				{
					tiling = new PdfColoredTilingPattern(1, 1);
				}
				else
				{
					tiling = new PdfUncoloredTilingPattern(1, 1);
				}

				tiling.PatternContainer = new PdfFormXObject(lastVariable as PdfCosStream);

				GraphicPattern pattern = new GraphicPattern();

				// Missing XStep or YStep entries become 0, and a missing Matrix becomes the
				// identity.
				pattern.XStep = lastVariable.GetKeyValueAsNumber(PdfNames.XStep, 0);
				pattern.YStep = lastVariable.GetKeyValueAsNumber(PdfNames.YStep, 0);

				double[] values = new double[] { 1, 0, 0, 1, 0, 0 };
				PdfCosArray matrix = lastVariable[PdfNames.Matrix] as PdfCosArray;

				if (matrix != null)
				{
					values = CosArrayReader.ToDoubleArray(matrix);
				}

				pattern.Matrix = new PdfMatrix(values[0], values[1], values[2], values[3], values[4], values[5]);

				// The tile content is parsed in a fresh state whose CTM is the pattern matrix, so
				// the current page CTM does not affect the tile.
				PdfRenderingGraphicsState gs = new PdfRenderingGraphicsState();
				gs.CTM = new PdfMatrix(pattern.Matrix);

				PdfCosArray bbox = lastVariable[PdfNames.BBox] as PdfCosArray;

				if (bbox != null)
				{
					double[] rectangle = CosArrayReader.ToDoubleArray(bbox);

					if (rectangle.Length >= 4)
					{
						pattern.Bbox = rectangle;
						BeginPatternTile(pattern, gs);

						// This parser is not added to runningParsers and has no ErrorHandling or
						// font substitution set, so it runs with that parser's own defaults.
						RenderingContentParser tpl = new RenderingContentParser(gs, sharedFonts, this.pageIndex, renderingErrors);

						tpl.Context = tiling.PatternContainer;
						tpl.ImageDecoderContext = imageDecoderContext;

						AttachHandlers(tpl);

						tpl.ParseContent((lastVariable as PdfCosStream).DecodedStream, true, true);

						DetachHandlers(tpl);

						EndPatternTile(pattern);
					}
				}

				PdfPatternColorSpace patternColorSpace = null;
				double[] color = null;

				// The flag picks stroke or fill: the pattern is stored on that side of the state,
				// and a later FillPath or StrokePath call takes its pattern branch.
				if (variableCache)
				{
					color = valuesPosition.StrokeColor;
					valuesPosition.StrokePattern = pattern;
					patternColorSpace = valuesPosition.StrokeColorSpace as PdfPatternColorSpace;
				}
				else
				{
					color = valuesPosition.FillColor;
					valuesPosition.FillPattern = pattern;
					patternColorSpace = valuesPosition.FillColorSpace as PdfPatternColorSpace;
				}

				// An uncolored pattern takes its color from the current color components, read in
				// the base color space named as element 1 of the pattern color space array; only
				// the three device spaces are converted.
				if (paintType == 2)
				{
					PdfColorSpace cs = null;

					if (patternColorSpace.CosObject is PdfCosArray csarr)
					{
						if (csarr.Length > 1)
						{
							if (csarr[1] is PdfCosName name)
							{
								switch (name.Value)
								{
									case "/DeviceRGB":
									cs = new PdfRgbColorSpace();
									break;

									case "/DeviceCMYK":
									cs = new PdfCmykColorSpace();
									break;

									case "/DeviceGray":
									cs = new PdfGrayColorSpace();
									break;
								}

								if (cs != null)
								{
									byte[] rgb = new byte[3];
									cs.ConvertToRgb(color, 0, rgb, 0);
									// Packs opaque ARGB: for RGB (255,128,0) the sum is 0xFF000000
									// + 0xFF0000 + 0x8000 + 0 = 0xFFFF8000, and unchecked lets the
									// alpha byte set the sign bit of the int.
									pattern.ArgbFill = unchecked(( int ) 0xff000000) + (rgb[0] << 16) + (rgb[1] << 8) + rgb[2];
								}
							}
						}
					}
				}
			}
		}

		private void ShowText ( PdfRenderingGraphicsState lastVariable )
		{
			PdfMatrix matrix = new PdfMatrix(lastVariable.CTM);

			matrix.Multiply(pageMatrix, true);

			// Type 3 fonts are drawn by running their glyph procedures as forms; all other fonts
			// are turned into one combined outline path.
			if (lastVariable.ReferenceHelper.LoadedProgram.Program.Kind == FontProgramKind.Type3)
			{
				ShowType3Text(lastVariable);
			}
			else
			{
				PdfMatrix pdfGlyphMatrix = null;

				GraphicPath pdfGlyphPath = new GraphicPath();

				for (int index = 0; index < lastVariable.GlyphContexts.Count; index++)
				{
					// Each glyph uses the font matrix with its translation replaced by the glyph's
					// X and Y position.
					pdfGlyphMatrix = new PdfMatrix(lastVariable.FontMatrix);

					pdfGlyphMatrix.TX = lastVariable.GlyphContexts[index].X;
					pdfGlyphMatrix.TY = lastVariable.GlyphContexts[index].Y;

					if (lastVariable.GlyphContexts[index].VectorGlyph != null)
					{
						for (int i = 0; i < lastVariable.GlyphContexts[index].VectorGlyph.UpdateRegistry.Count; i++)
						{
							// Each outline in VectorGlyph.UpdateRegistry is copied into a new
							// path, given pdfGlyphMatrix through SelectAssembly and its TX and TY
							// through ChangePlugin, passed through JoinSymbol, and added to
							// pdfGlyphPath by QuoteResource; glyphs without VectorGlyph add
							// nothing.
							GraphicPath path = new GraphicPath(lastVariable.GlyphContexts[index].VectorGlyph.UpdateRegistry[i]);

							path.SelectAssembly(pdfGlyphMatrix);
							path.ChangePlugin(pdfGlyphMatrix.TX, pdfGlyphMatrix.TY);
							path.JoinSymbol();
							pdfGlyphPath.QuoteResource(path);
						}
					}
				}

				pdfGlyphPath.PublishServer();

				// Clip-mode text only collects glyph outlines in CurrentClippingPath; the
				// collected clip is applied and cleared the next time text is shown in any other
				// mode.
				if (lastVariable.TextRenderingMode != PdfTextRenderingMode.Clip)
				{
					if (lastVariable.CurrentClippingPath != null)
					{
						ClipPath(lastVariable.CurrentClippingPath, lastVariable, PdfFillMode.Clip, false);
						lastVariable.CurrentClippingPath = null;
					}
				}

				// In every mode that draws, the fill comes before the stroke and the clip comes
				// last, all with PdfFillMode.Clip and the flag set to true.
				switch (lastVariable.TextRenderingMode) // How text is to be rendered
				{
					case PdfTextRenderingMode.Fill:
					FillPath(pdfGlyphPath, lastVariable, PdfFillMode.Clip, true);
					break;

					case PdfTextRenderingMode.Stroke:
					StrokePath(pdfGlyphPath, lastVariable, true);
					break;

					case PdfTextRenderingMode.FillStroke:
					FillPath(pdfGlyphPath, lastVariable, PdfFillMode.Clip, true);
					StrokePath(pdfGlyphPath, lastVariable, true);
					break;

					case PdfTextRenderingMode.FillClip:
					FillPath(pdfGlyphPath, lastVariable, PdfFillMode.Clip, true);
					ClipPath(pdfGlyphPath, lastVariable, PdfFillMode.Clip, true);
					break;

					case PdfTextRenderingMode.StrokeClip:
					StrokePath(pdfGlyphPath, lastVariable, true);
					ClipPath(pdfGlyphPath, lastVariable, PdfFillMode.Clip, true);
					break;

					case PdfTextRenderingMode.FillStrokeClip:
					FillPath(pdfGlyphPath, lastVariable, PdfFillMode.Clip, true);
					StrokePath(pdfGlyphPath, lastVariable, true);
					ClipPath(pdfGlyphPath, lastVariable, PdfFillMode.Clip, true);
					break;

					case PdfTextRenderingMode.Clip:
					if (lastVariable.CurrentClippingPath != null)
					{
						lastVariable.CurrentClippingPath.QuoteResource(pdfGlyphPath);
					}
					else
					{
						lastVariable.CurrentClippingPath = pdfGlyphPath;
					}
					break;
				}
			}
		}

		private void ShowType3Text ( PdfRenderingGraphicsState lastVariable )
		{
			PdfMatrix matrix = new PdfMatrix(lastVariable.CTM);

			PdfMatrix tempMatrix = null;
			Type3FontProgram clientScope = lastVariable.ReferenceHelper.LoadedProgram.Program as Type3FontProgram;
			// A font without Resources is given the page's Resources, and this change stays in the
			// font dictionary after the call.
			if (lastVariable.FontDictionary[PdfNames.Resources] == null)
			{
				lastVariable.FontDictionary[PdfNames.Resources] = page.CosDictionary[PdfNames.Resources];
			}
			// Later changes go to a copy, so the parser's state keeps its colors and CTM; stroke
			// color is set to the fill color, so strokes in glyph procedures use the fill color.
			lastVariable = new PdfRenderingGraphicsState(lastVariable);
			lastVariable.StrokeColor = lastVariable.FillColor;
			lastVariable.StrokeColorSpace = lastVariable.FillColorSpace;

			double[] glyphRectangle = new double[3];

			for (int index = 0; index < lastVariable.GlyphContexts.Count; index++)
			{
				tempMatrix = new PdfMatrix(lastVariable.FontMatrix);

				tempMatrix.TX = lastVariable.GlyphContexts[index].X;
				tempMatrix.TY = lastVariable.GlyphContexts[index].Y;

				// Each glyph's CTM is the original CTM combined with the font matrix translated to
				// that glyph's position.
				lastVariable.CTM = new PdfMatrix(matrix);
				lastVariable.CTM.Multiply(tempMatrix);

				PdfMatrix fontMatrix = clientScope.FontMatrix;

				PdfStream glyphStream = clientScope.GetCharProc(lastVariable.GlyphContexts[index].GlyphIndex);

				if (glyphStream != null)
				{
					lastVariable.ReferenceHelper.GetWidth(lastVariable.GlyphContexts[index].GlyphIndex, glyphRectangle);

					// GetWidth fills the third slot; a width of 0 is replaced by 10, so the
					// glyph's BBox below still has a size.
					if (glyphRectangle[2] == 0)
					{
						glyphRectangle[2] = 10;
					}

					glyphStream.Position = 0;

					byte[] data = new byte[glyphStream.Length];
					int count = glyphStream.Read(data, 0, data.Length);

					PdfCosStream contentStream = new PdfCosStream();
					contentStream.Stream = data;

					PdfCosArray rectArray = new PdfCosArray();

					// The glyph BBox is a square of half-side width times 10: a width of 0.6 gives
					// [-6 -6 6 6], and the width-0 case gives [-100 -100 100 100].
					rectArray.Add(new PdfCosNumber(-glyphRectangle[2] * 10));
					rectArray.Add(new PdfCosNumber(-glyphRectangle[2] * 10));
					rectArray.Add(new PdfCosNumber(glyphRectangle[2] * 10));
					rectArray.Add(new PdfCosNumber(glyphRectangle[2] * 10));
					contentStream[PdfNames.BBox] = rectArray;

					PdfCosArray matrixArray = new PdfCosArray();
					// The Type 3 font's FontMatrix becomes the form's Matrix, which
					// DrawFormXObject combines with the glyph CTM.
					matrixArray.Add(new PdfCosNumber(fontMatrix.M11));
					matrixArray.Add(new PdfCosNumber(fontMatrix.M12));
					matrixArray.Add(new PdfCosNumber(fontMatrix.M21));
					matrixArray.Add(new PdfCosNumber(fontMatrix.M22));
					matrixArray.Add(new PdfCosNumber(fontMatrix.TX));
					matrixArray.Add(new PdfCosNumber(fontMatrix.TY));
					contentStream[PdfNames.Matrix] = matrixArray;

					contentStream[PdfNames.Resources] = lastVariable.FontDictionary[PdfNames.Resources];

					// render xobjectform as glyph, use recursion after all (hopefully no stack overflow)
					DrawFormXObject(contentStream, lastVariable, true);
				}
			}
		}

		private void BeginTransparencyGroup ( double[] lastVariable, PdfRenderingGraphicsState valuesPosition, PdfTransparencyGroup variableCache )
		{
			// The recorder gets the BBox as given, a copy transformed by pageMatrix and the CTM
			// followed by pageMatrix; copying keeps the caller's array unchanged.
			PdfMatrix matrix = new PdfMatrix(valuesPosition.CTM);

			matrix.Multiply(pageMatrix, true);

			// The copy is taken because DrawFormXObject still holds the original BBox array.
			double[] pdfBbox = new double[lastVariable.Length];
			Array.Copy(lastVariable, pdfBbox, lastVariable.Length);

			MatrixHelper.TransformRectangle(pageMatrix, pdfBbox);

			recorder.BeginTransparencyGroup(lastVariable, pdfBbox, valuesPosition, matrix, variableCache);
		}

		private void EndTransparencyGroup ( PdfRenderingGraphicsState lastVariable, PdfTransparencyGroup valuesPosition )
		{
			// Closes the group opened by BeginTransparencyGroup, using the caller's state rather
			// than the form's state.
			recorder.EndTransparencyGroup(lastVariable, valuesPosition);
		}

		private void BeginGroup ( double[] lastVariable, PdfRenderingGraphicsState valuesPosition )
		{
			// Only a copy is transformed by pageMatrix, so the caller's BBox array stays in page
			// space.
			double[] pdfBboxCopy = new double[lastVariable.Length];
			Array.Copy(lastVariable, pdfBboxCopy, lastVariable.Length);

			MatrixHelper.TransformRectangle(pageMatrix, pdfBboxCopy);

			recorder.BeginGroup(pdfBboxCopy, valuesPosition);
		}

		private void EndGroup ( PdfRenderingGraphicsState lastVariable )
		{
			// Closes the layer that BeginGroup opened for a non-Normal blend mode or a soft mask.
			recorder.EndGroup(lastVariable);
		}
	}
}
