/*
 * Walks a PDF content stream one operator at a time and turns its painting, clipping, image,
 * shading and text operators into calls on delegate fields that do the drawing. It keeps a stack
 * of rendering graphics states and a current path. Path operators append items to currentPath. A
 * painting operator hands the path to a stroke or fill handler, then applies any clip left by W or
 * W*, then starts a new path. Text operators update the text matrices in the top state, and
 * ShowText builds one glyph list per show operator, taking fonts from a per-parser cache or from a
 * dictionary passed in by the creator and keyed by object number. Each state records a clip depth,
 * which lets Q and HandleEndParsing pop exactly the clip levels that were added.
 */
using System;
using System.Collections.Generic;
using Mivoza.Pdf.Content;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Core.Exceptions;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Graphics.Operators;
using Mivoza.Pdf.Graphics.Text;
using Mivoza.Pdf.Imaging;
using Mivoza.Pdf.Rendering;
using Mivoza.Pdf.Rendering.Core;
using Mivoza.Pdf.Rendering.Core.Fonts;
using Mivoza.Pdf.Rendering.RenderingSurfaces;

namespace Mivoza.Pdf.Render.NetStandard
{
	internal partial class RenderingContentParser : PdfContentParser
	{
		/// <summary>
		/// Clip depth at which this parser started. HandleEndParsing pops clip levels only down to
		/// this value, so clips set up by enclosing content stay in place.
		/// </summary>
		internal int InitialClipDepth
		{
			get
			{
				return this.initialClipDepth;
			}
			set
			{
				this.initialClipDepth = value;
			}
		}

		/// <summary>
		/// Number of BT operators seen so far, plus any count inherited through the second
		/// constructor. Each BT stamps the new value into the state's ClippingToken.
		/// </summary>
		internal int TextObjectCounter
		{
			get
			{
				return this.textObjectCounter;
			}
			set
			{
				this.textObjectCounter = value;
			}
		}

		/// <summary>
		/// Passed to PdfImageDecoder.Decode and HandleInlineImage. Its DecodeForNextGenEngine flag
		/// also decides whether a masked XObject image goes to imageHandler. Do reads that flag for
		/// masked images, so the context must be set before such content is parsed.
		/// </summary>
		internal PdfImageDecoderContext ImageDecoderContext
		{
			get
			{
				return this.imageDecoderContext;
			}
			set
			{
				this.imageDecoderContext = value;
			}
		}

		/// <summary>
		/// Decides whether a content error throws, is recorded and then thrown, or is recorded and
		/// skipped; the switch blocks below differ by error kind. Both constructors default it to
		/// IgnorePageContentErrors.
		/// </summary>
		internal PdfRenderingErrorHandling ErrorHandling
		{
			get
			{
				return this.errorHandling;
			}
			set
			{
				this.errorHandling = value;
			}
		}

		/// <summary>
		/// Replaces the base class's bottom state with a fresh PdfRenderingGraphicsState, so every
		/// state on the stack is of that type; the casts in HandleOperator rely on this. Fonts
		/// loaded here are also written to sharedFonts, and errors are appended to the caller's
		/// list, so several parsers can share both.
		/// </summary>
		internal RenderingContentParser(Dictionary<long, object> sharedFonts, int pageIndex, List<PdfRenderingError> errors) : base(null)
		{
			this.parserId = Guid.NewGuid().ToString();
			this.graphicsState.Pop();
			this.graphicsState.Push(new PdfRenderingGraphicsState());
			this.ResetCurrentPath();
			this.fontCache = new Dictionary<string, object>();
			this.sharedFontCache = sharedFonts;
			this.glyphMetrics = new double[64];
			this.initialClipDepth = 0;
			this.textObjectCounter = 0;
			this.errorHandling = PdfRenderingErrorHandling.IgnorePageContentErrors;
			this.pageIndex = pageIndex;
			this.renderingErrors = errors;
		}

		/// <summary>
		/// Starts from a copy of initialState, for content drawn inside an existing state. Taking
		/// ClipDepth as the initial depth makes HandleEndParsing leave the inherited clips alone.
		/// Taking ClippingToken as the counter keeps later BT tokens above the inherited one.
		/// </summary>
		internal RenderingContentParser(PdfRenderingGraphicsState initialState, Dictionary<long, object> sharedFonts, int pageIndex, List<PdfRenderingError> errors) : base(null, initialState)
		{
			this.parserId = Guid.NewGuid().ToString();
			this.graphicsState.Pop();
			this.graphicsState.Push(new PdfRenderingGraphicsState(initialState));
			this.ResetCurrentPath();
			this.fontCache = new Dictionary<string, object>();
			this.sharedFontCache = sharedFonts;
			this.glyphMetrics = new double[64];
			this.initialClipDepth = initialState.ClipDepth;
			this.textObjectCounter = initialState.ClippingToken;
			this.errorHandling = PdfRenderingErrorHandling.IgnorePageContentErrors;
			this.pageIndex = pageIndex;
			this.renderingErrors = errors;
		}

		/// <summary>
		/// Sets the path to a single move to the origin (command 1, the same command m creates). W
		/// and W* recognise this untouched path by PointCount 2 with a leading command 1, and then
		/// ignore the clip.
		/// </summary>
		private void ResetCurrentPath()
		{
			this.currentPath = new GraphicPath(new GraphicPathItem
			{
				ItemCommand = 1,
				Points = new[]
				{
					0.0,
					0.0
				}
			});
		}

		/// <summary>
		/// Dispatches one parsed operator. Every branch reads numeric operands from index 1 upward,
		/// and objectOperands holds names, arrays and strings. Each operator edits the state on top
		/// of graphicsState, so q copies that state before changes are made and Q discards them.
		/// </summary>
		public override void HandleOperator(PdfContentStreamOperatorType op, double[] doubleOperands, List<PdfCosObject> objectOperands)
		{
			// For a malformed operator, the two Throw modes throw without recording the error.
			// IgnorePageContentErrors and IgnoreAllErrors record the error and then throw. The two
			// AndContinue modes record it and skip the operator. Any other mode returns silently.
			if (!base.IsValidOperator(op, doubleOperands, objectOperands))
			{
				string text = string.Format("Invalid page content. Incorrect operator definition. Op: {0}; Double operands: {1}; Object operands: {2}", op, doubleOperands[0], objectOperands.Count);
				switch (this.errorHandling)
				{
				case PdfRenderingErrorHandling.ThrowException:
				case PdfRenderingErrorHandling.ThrowExceptionForAnyErrors:
					throw new PdfInvalidPageContentException(text);
				case PdfRenderingErrorHandling.IgnorePageContentErrors:
				case PdfRenderingErrorHandling.IgnoreAllErrors:
				case PdfRenderingErrorHandling.IgnorePageContentErrorsAndContinue:
				case PdfRenderingErrorHandling.IgnoreAllErrorsAndContinue:
				{
					PdfRenderingError renderingError = new PdfRenderingError(this.pageIndex, PdfRenderingErrorType.InvalidPageContentOperator, text);
					this.renderingErrors.Add(renderingError);
					if (this.errorHandling == PdfRenderingErrorHandling.IgnorePageContentErrors || this.errorHandling == PdfRenderingErrorHandling.IgnoreAllErrors)
					{
						throw new PdfInvalidPageContentException(renderingError.Message);
					}
					break;
				}
				default:
					return;
				}
			}
			else if (op == PdfContentStreamOperatorType.q || op == PdfContentStreamOperatorType.qq)
			{
				// q pushes a copy of the top state, so later changes affect only the copy until Q.
				// saveStateHandler then receives the new top.
				PdfGraphicsState state = this.graphicsState.Peek();
				this.graphicsState.Push(new PdfRenderingGraphicsState(state as PdfRenderingGraphicsState));
				this.saveStateHandler(this.graphicsState.Peek() as PdfRenderingGraphicsState);
			}
			else if (op == PdfContentStreamOperatorType.Q)
			{
				// A clip set by W or W* that no painting operator has applied yet is dropped on
				// restore.
				this.pendingClipPath = null;
				// The bottom state is never popped. A Q with only one state on the stack is an
				// error, with the same throw, record-and-throw or record-and-continue outcomes as
				// a malformed operator.
				if (this.graphicsState.Count > 1)
				{
					PdfGraphicsState state = this.graphicsState.Peek();
					int clipDepth = state.ClipDepth;
					this.graphicsState.Pop();
					state = this.graphicsState.Peek();
					// Pops one clip level for each level the discarded state added beyond the
					// restored one. For example, depth 5 restored to depth 3 makes two popClipHandler
					// calls.
					while (clipDepth > state.ClipDepth)
					{
						this.popClipHandler();
						clipDepth--;
					}
					// restoreStateHandler receives the state that is now on top, after the extra
					// clip levels are gone.
					this.restoreStateHandler(state as PdfRenderingGraphicsState);
				}
				else
				{
					switch (this.errorHandling)
					{
					case PdfRenderingErrorHandling.ThrowException:
					case PdfRenderingErrorHandling.ThrowExceptionForAnyErrors:
						throw new PdfInvalidPageContentException("Invalid page content. Too many restore graphics state operations");
					case PdfRenderingErrorHandling.IgnorePageContentErrors:
					case PdfRenderingErrorHandling.IgnoreAllErrors:
					case PdfRenderingErrorHandling.IgnorePageContentErrorsAndContinue:
					case PdfRenderingErrorHandling.IgnoreAllErrorsAndContinue:
					{
						PdfRenderingError renderingError = new PdfRenderingError(this.pageIndex, PdfRenderingErrorType.TooManyGraphicsStateRestores, "Invalid page content. Too many restore graphics state operations");
						this.renderingErrors.Add(renderingError);
						if (this.errorHandling == PdfRenderingErrorHandling.IgnorePageContentErrors || this.errorHandling == PdfRenderingErrorHandling.IgnoreAllErrors)
						{
							throw new PdfInvalidPageContentException(renderingError.Message);
						}
						break;
					}
					default:
						return;
					}
				}
			}
			else if (op == PdfContentStreamOperatorType.gs)
			{
				// gs merges a named ExtGState resource into the current state in place.
				PdfCosName resourceName = objectOperands[0] as PdfCosName;
				this.ApplyGraphicsStateResource(resourceName, this.graphicsState.Peek());
			}
			else if (op == PdfContentStreamOperatorType.cm)
			{
				// cm multiplies the six operands into the current CTM. The change lasts until the
				// enclosing Q restores the previous state.
				PdfMatrix matrix = new PdfMatrix(doubleOperands[1], doubleOperands[2], doubleOperands[3], doubleOperands[4], doubleOperands[5], doubleOperands[6]);
				this.graphicsState.Peek().CTM.Multiply(matrix, false);
			}
			else if (op == PdfContentStreamOperatorType.m)
			{
				// When the CopyStream item has command 1, m overwrites that item's point instead
				// of queuing another move item.
				if (this.currentPath.CopyStream.ItemCommand == 1)
				{
					this.currentPath.CopyStream.Points = new[]
					{
						doubleOperands[1],
						doubleOperands[2]
					};
				}
				else
				{
					GraphicPathItem pathItem = new GraphicPathItem
					{
						ItemCommand = 1,
						Points = new[]
						{
							doubleOperands[1],
							doubleOperands[2]
						}
					};
					this.currentPath.SplitQueue(pathItem);
				}
			}
			else if (op == PdfContentStreamOperatorType.l)
			{
				// l queues a straight segment (command 2) to the operand point.
				GraphicPathItem pathItem = new GraphicPathItem
				{
					ItemCommand = 2,
					Points = new[]
					{
						doubleOperands[1],
						doubleOperands[2]
					}
				};
				this.currentPath.SplitQueue(pathItem);
			}
			else if (op == PdfContentStreamOperatorType.re)
			{
				// re becomes a move to (x,y), three lines, a close (command 6) and a move back to
				// (x,y). For x=10, y=20, width 30, height 40 the corners are (10,20), (40,20),
				// (40,60) and (10,60).
				double x = doubleOperands[1];
				double y = doubleOperands[2];
				double width = doubleOperands[3];
				double height = doubleOperands[4];
				GraphicPathItem pathItem;
				if (this.currentPath.CopyStream.ItemCommand == 1)
				{
					this.currentPath.CopyStream.Points = new[]
					{
						x,
						y
					};
				}
				else
				{
					pathItem = new GraphicPathItem();
					pathItem.ItemCommand = 1;
					pathItem.Points = new[]
					{
						x,
						y
					};
					this.currentPath.SplitQueue(pathItem);
				}
				pathItem = new GraphicPathItem();
				pathItem.ItemCommand = 2;
				pathItem.Points = new[]
				{
					x + width,
					y
				};
				this.currentPath.SplitQueue(pathItem);
				pathItem = new GraphicPathItem();
				pathItem.ItemCommand = 2;
				pathItem.Points = new[]
				{
					x + width,
					y + height
				};
				this.currentPath.SplitQueue(pathItem);
				pathItem = new GraphicPathItem();
				pathItem.ItemCommand = 2;
				pathItem.Points = new[]
				{
					x,
					y + height
				};
				this.currentPath.SplitQueue(pathItem);
				pathItem = new GraphicPathItem();
				pathItem.ItemCommand = 6;
				pathItem.Points = new double[0];
				this.currentPath.SplitQueue(pathItem);
				// The final move back to the first corner leaves the current point at (x,y), so a
				// following l starts there.
				pathItem = new GraphicPathItem();
				pathItem.ItemCommand = 1;
				pathItem.Points = new[]
				{
					x,
					y
				};
				this.currentPath.SplitQueue(pathItem);
			}
			else if (op == PdfContentStreamOperatorType.c)
			{
				// c queues a cubic curve (command 3) with six values: two control points and the
				// end point.
				GraphicPathItem pathItem = new GraphicPathItem
				{
					ItemCommand = 3,
					Points = new[]
					{
						doubleOperands[1],
						doubleOperands[2],
						doubleOperands[3],
						doubleOperands[4],
						doubleOperands[5],
						doubleOperands[6]
					}
				};
				this.currentPath.SplitQueue(pathItem);
			}
			else if (op == PdfContentStreamOperatorType.v)
			{
				// v (command 4) and y (command 5) carry only four values: one control point and
				// the end point.
				GraphicPathItem pathItem = new GraphicPathItem
				{
					ItemCommand = 4,
					Points = new[]
					{
						doubleOperands[1],
						doubleOperands[2],
						doubleOperands[3],
						doubleOperands[4]
					}
				};
				this.currentPath.SplitQueue(pathItem);
			}
			else if (op == PdfContentStreamOperatorType.y)
			{
				GraphicPathItem pathItem = new GraphicPathItem
				{
					ItemCommand = 5,
					Points = new[]
					{
						doubleOperands[1],
						doubleOperands[2],
						doubleOperands[3],
						doubleOperands[4]
					}
				};
				this.currentPath.SplitQueue(pathItem);
			}
			else if (op == PdfContentStreamOperatorType.h)
			{
				// h closes the current subpath with command 6, which has no points.
				GraphicPathItem pathItem = new GraphicPathItem
				{
					ItemCommand = 6,
					Points = new double[0]
				};
				this.currentPath.SplitQueue(pathItem);
			}
			else if (op == PdfContentStreamOperatorType.n)
			{
				// n paints nothing. It only applies a pending clip and starts a new path.
				if (this.pendingClipPath != null)
				{
					this.clipPathHandler(this.pendingClipPath, (PdfRenderingGraphicsState)this.graphicsState.Peek(), this.pendingClipFillMode, false);
					this.pendingClipPath = null;
				}
				this.ResetCurrentPath();
			}
			else if (op == PdfContentStreamOperatorType.w)
			{
				// w stores the line width exactly as given.
				this.graphicsState.Peek().LineWidth = doubleOperands[1];
			}
			else if (op == PdfContentStreamOperatorType.j)
			{
				// j and J cast the operand straight to the enum, so the number is taken as the
				// enum's integer value.
				this.graphicsState.Peek().LineJoin = (PdfLineJoin)doubleOperands[1];
			}
			else if (op == PdfContentStreamOperatorType.J)
			{
				this.graphicsState.Peek().LineCap = (PdfLineCap)doubleOperands[1];
			}
			else if (op == PdfContentStreamOperatorType.d)
			{
				// d takes the phase from the numeric operands and the dash array from the first
				// object operand.
				PdfGraphicsState state = this.graphicsState.Peek();
				state.DashPhase = doubleOperands[1];
				state.DashPattern = CosArrayReader.ToDoubleArray(objectOperands[0] as PdfCosArray);
			}
			else if (op == PdfContentStreamOperatorType.S)
			{
				// Every painting operator follows the same order: paint with the current path,
				// then apply any clip from W or W*, then reset the path. Because the clip comes
				// after painting, it does not trim the shape that set it.
				this.strokePathHandler(this.currentPath, (PdfRenderingGraphicsState)this.graphicsState.Peek(), false);
				if (this.pendingClipPath != null)
				{
					this.clipPathHandler(this.pendingClipPath, (PdfRenderingGraphicsState)this.graphicsState.Peek(), this.pendingClipFillMode, false);
					this.pendingClipPath = null;
				}
				this.ResetCurrentPath();
			}
			else if (op == PdfContentStreamOperatorType.s)
			{
				// s, b and b* first close the subpath with command 6, so the outline gets its
				// closing segment.
				GraphicPathItem pathItem = new GraphicPathItem
				{
					ItemCommand = 6,
					Points = new double[0]
				};
				this.currentPath.SplitQueue(pathItem);
				this.strokePathHandler(this.currentPath, (PdfRenderingGraphicsState)this.graphicsState.Peek(), false);
				if (this.pendingClipPath != null)
				{
					this.clipPathHandler(this.pendingClipPath, (PdfRenderingGraphicsState)this.graphicsState.Peek(), this.pendingClipFillMode, false);
					this.pendingClipPath = null;
				}
				this.ResetCurrentPath();
			}
			else if (op == PdfContentStreamOperatorType.f || op == PdfContentStreamOperatorType.F)
			{
				// f and F are the same nonzero fill. f* uses the even-odd rule.
				this.fillPathHandler(this.currentPath, (PdfRenderingGraphicsState)this.graphicsState.Peek(), PdfFillMode.Nonzero, false);
				if (this.pendingClipPath != null)
				{
					this.clipPathHandler(this.pendingClipPath, (PdfRenderingGraphicsState)this.graphicsState.Peek(), this.pendingClipFillMode, false);
					this.pendingClipPath = null;
				}
				this.ResetCurrentPath();
			}
			else if (op == PdfContentStreamOperatorType.f_)
			{
				this.fillPathHandler(this.currentPath, (PdfRenderingGraphicsState)this.graphicsState.Peek(), PdfFillMode.EvenOdd, false);
				if (this.pendingClipPath != null)
				{
					this.clipPathHandler(this.pendingClipPath, (PdfRenderingGraphicsState)this.graphicsState.Peek(), this.pendingClipFillMode, false);
					this.pendingClipPath = null;
				}
				this.ResetCurrentPath();
			}
			else if (op == PdfContentStreamOperatorType.b)
			{
				// b closes the path, then fills with the nonzero rule and strokes in a single
				// handler call.
				GraphicPathItem pathItem = new GraphicPathItem
				{
					ItemCommand = 6,
					Points = new double[0]
				};
				this.currentPath.SplitQueue(pathItem);
				this.fillStrokePathHandler(this.currentPath, (PdfRenderingGraphicsState)this.graphicsState.Peek(), PdfFillMode.Nonzero, false);
				if (this.pendingClipPath != null)
				{
					this.clipPathHandler(this.pendingClipPath, (PdfRenderingGraphicsState)this.graphicsState.Peek(), this.pendingClipFillMode, false);
					this.pendingClipPath = null;
				}
				this.ResetCurrentPath();
			}
			else if (op == PdfContentStreamOperatorType.b_)
			{
				GraphicPathItem pathItem = new GraphicPathItem
				{
					ItemCommand = 6,
					Points = new double[0]
				};
				this.currentPath.SplitQueue(pathItem);
				this.fillStrokePathHandler(this.currentPath, (PdfRenderingGraphicsState)this.graphicsState.Peek(), PdfFillMode.EvenOdd, false);
				if (this.pendingClipPath != null)
				{
					this.clipPathHandler(this.pendingClipPath, (PdfRenderingGraphicsState)this.graphicsState.Peek(), this.pendingClipFillMode, false);
					this.pendingClipPath = null;
				}
				this.ResetCurrentPath();
			}
			else if (op == PdfContentStreamOperatorType.B)
			{
				// B and B* fill and stroke without closing the path first.
				this.fillStrokePathHandler(this.currentPath, (PdfRenderingGraphicsState)this.graphicsState.Peek(), PdfFillMode.Nonzero, false);
				if (this.pendingClipPath != null)
				{
					this.clipPathHandler(this.pendingClipPath, (PdfRenderingGraphicsState)this.graphicsState.Peek(), this.pendingClipFillMode, false);
					this.pendingClipPath = null;
				}
				this.ResetCurrentPath();
			}
			else if (op == PdfContentStreamOperatorType.B_)
			{
				this.fillStrokePathHandler(this.currentPath, (PdfRenderingGraphicsState)this.graphicsState.Peek(), PdfFillMode.EvenOdd, false);
				if (this.pendingClipPath != null)
				{
					this.clipPathHandler(this.pendingClipPath, (PdfRenderingGraphicsState)this.graphicsState.Peek(), this.pendingClipFillMode, false);
					this.pendingClipPath = null;
				}
				this.ResetCurrentPath();
			}
			else if (op == PdfContentStreamOperatorType.W)
			{
				// W on the untouched origin path sets no clip. Otherwise the path object itself is
				// kept, not copied, and is clipped only when the next painting operator or n runs.
				if (this.currentPath.PointCount == 2 && this.currentPath.Start.ItemCommand == 1)
				{
					return;
				}
				this.pendingClipPath = this.currentPath;
				this.pendingClipFillMode = PdfFillMode.Nonzero;
			}
			else if (op == PdfContentStreamOperatorType.W_)
			{
				if (this.currentPath.PointCount == 2 && this.currentPath.Start.ItemCommand == 1)
				{
					return;
				}
				this.pendingClipPath = this.currentPath;
				this.pendingClipFillMode = PdfFillMode.EvenOdd;
			}
			else if (op == PdfContentStreamOperatorType.sh)
			{
				// sh looks up the shading by name and paints it through shadingHandler with the
				// current state.
				PdfCosName shadingName = objectOperands[0] as PdfCosName;
				GraphicShading graphicShading = this.CreateShading(this.graphicsState.Peek(), shadingName);
				this.shadingHandler(graphicShading, (PdfRenderingGraphicsState)this.graphicsState.Peek());
			}
			else if (op == PdfContentStreamOperatorType.CS)
			{
				this.SetStrokeColorSpace(objectOperands[0] as PdfCosName);
			}
			else if (op == PdfContentStreamOperatorType.cs)
			{
				this.SetFillColorSpace(objectOperands[0] as PdfCosName);
			}
			else if (op == PdfContentStreamOperatorType.SC)
			{
				PdfGraphicsState state = this.graphicsState.Peek();
				// SC and sc copy exactly as many operands as the colour space has components,
				// starting at operand 1. An RGB space copies three values.
				double[] color = new double[state.StrokeColorSpace.ColorComponentCount];
				Array.Copy(doubleOperands, 1, color, 0, color.Length);
				state.StrokeColor = color;
			}
			else if (op == PdfContentStreamOperatorType.SCN)
			{
				PdfGraphicsState state = this.graphicsState.Peek();
				if (state.StrokeColorSpace != null)
				{
					// In a Pattern space the first object operand names the pattern resource, and
					// that name is stored as the colour space ID.
					if (state.StrokeColorSpace.Type == PdfColorSpaceType.Pattern)
					{
						state.StrokeColorSpaceID = objectOperands[0].ToString();
						PdfCosDictionary patternResource = (this.context as PdfContentStreamContainer).GetPatternResource(objectOperands[0] as PdfCosName);
						if (patternResource != null)
						{
							// PatternType 1 is a tiling pattern and 2 is a shading pattern. A
							// missing PatternType reads as 0 and matches neither, so nothing
							// further is set.
							int patternType = (int)patternResource.GetKeyValueAsNumber(PdfNames.PatternType, 0.0);
							if (patternType == 1)
							{
								// An uncoloured tiling pattern (PaintType 2) also carries colour
								// operands, and four values are copied from operand 1. A missing
								// PaintType reads as 1, the coloured case, and no colour is
								// copied.
								if ((int)patternResource.GetKeyValueAsNumber(PdfNames.PaintType, 1.0) == 2)
								{
									double[] color = new double[4];
									Array.Copy(doubleOperands, 1, color, 0, color.Length);
									state.StrokeColor = color;
								}
								// The last argument tells patternHandler which side is being set:
								// true here for stroke, false in scn for fill.
								this.patternHandler(patternResource, state as PdfRenderingGraphicsState, true);
							}
							else if (patternType == 2)
							{
								(state as PdfRenderingGraphicsState).StrokePattern = new GraphicPattern();
								(state as PdfRenderingGraphicsState).StrokePattern.Shading = this.CreateShading(state, patternResource);
							}
						}
					}
					else
					{
						// Any other space copies as many operands as the current stroke colour
						// space has components.
						double[] color = new double[state.StrokeColorSpace.ColorComponentCount];
						Array.Copy(doubleOperands, 1, color, 0, color.Length);
						state.StrokeColor = color;
					}
				}
			}
			else if (op == PdfContentStreamOperatorType.sc)
			{
				PdfGraphicsState state = this.graphicsState.Peek();
				double[] color = new double[state.FillColorSpace.ColorComponentCount];
				Array.Copy(doubleOperands, 1, color, 0, color.Length);
				state.FillColor = color;
			}
			else if (op == PdfContentStreamOperatorType.scn)
			{
				PdfGraphicsState state = this.graphicsState.Peek();
				// scn mirrors SCN for the fill side. When no fill colour space is set, the
				// operator is ignored.
				if (state.FillColorSpace != null)
				{
					if (state.FillColorSpace.Type == PdfColorSpaceType.Pattern)
					{
						state.FillColorSpaceID = objectOperands[0].ToString();
						PdfCosDictionary patternResource = (this.context as PdfContentStreamContainer).GetPatternResource(objectOperands[0] as PdfCosName);
						if (patternResource != null)
						{
							int patternType = (int)patternResource.GetKeyValueAsNumber(PdfNames.PatternType, 0.0);
							if (patternType == 1)
							{
								if ((int)patternResource.GetKeyValueAsNumber(PdfNames.PaintType, 1.0) == 2)
								{
									double[] color = new double[4];
									Array.Copy(doubleOperands, 1, color, 0, color.Length);
									state.FillColor = color;
								}
								this.patternHandler(patternResource, state as PdfRenderingGraphicsState, false);
							}
							else if (patternType == 2)
							{
								(state as PdfRenderingGraphicsState).FillPattern = new GraphicPattern();
								(state as PdfRenderingGraphicsState).FillPattern.Shading = this.CreateShading(state, patternResource);
							}
						}
					}
					else
					{
						double[] color = new double[state.FillColorSpace.ColorComponentCount];
						Array.Copy(doubleOperands, 1, color, 0, color.Length);
						state.FillColor = color;
					}
				}
			}
			else if (op == PdfContentStreamOperatorType.G)
			{
				// G, RG and K first switch to a device space, which resets the colour to black.
				// They then copy 1, 3 or 4 operands over it.
				this.SetStrokeColorSpace(PdfNames.DeviceGray);
				PdfGraphicsState state = this.graphicsState.Peek();
				double[] color = new double[state.StrokeColorSpace.ColorComponentCount];
				Array.Copy(doubleOperands, 1, color, 0, color.Length);
				state.StrokeColor = color;
			}
			else if (op == PdfContentStreamOperatorType.g)
			{
				// g, rg and k do the same for the fill colour.
				this.SetFillColorSpace(PdfNames.DeviceGray);
				PdfGraphicsState state = this.graphicsState.Peek();
				double[] color = new double[state.FillColorSpace.ColorComponentCount];
				Array.Copy(doubleOperands, 1, color, 0, color.Length);
				state.FillColor = color;
			}
			else if (op == PdfContentStreamOperatorType.RG)
			{
				this.SetStrokeColorSpace(PdfNames.DeviceRGB);
				PdfGraphicsState state = this.graphicsState.Peek();
				double[] color = new double[state.StrokeColorSpace.ColorComponentCount];
				Array.Copy(doubleOperands, 1, color, 0, color.Length);
				state.StrokeColor = color;
			}
			else if (op == PdfContentStreamOperatorType.rg)
			{
				this.SetFillColorSpace(PdfNames.DeviceRGB);
				PdfGraphicsState state = this.graphicsState.Peek();
				double[] color = new double[state.FillColorSpace.ColorComponentCount];
				Array.Copy(doubleOperands, 1, color, 0, color.Length);
				state.FillColor = color;
			}
			else if (op == PdfContentStreamOperatorType.K)
			{
				this.SetStrokeColorSpace(PdfNames.DeviceCMYK);
				PdfGraphicsState state = this.graphicsState.Peek();
				double[] color = new double[state.StrokeColorSpace.ColorComponentCount];
				Array.Copy(doubleOperands, 1, color, 0, color.Length);
				state.StrokeColor = color;
			}
			else if (op == PdfContentStreamOperatorType.k)
			{
				this.SetFillColorSpace(PdfNames.DeviceCMYK);
				PdfGraphicsState state = this.graphicsState.Peek();
				double[] color = new double[state.FillColorSpace.ColorComponentCount];
				Array.Copy(doubleOperands, 1, color, 0, color.Length);
				state.FillColor = color;
			}
			else if (op == PdfContentStreamOperatorType.Do)
			{
				PdfCosName xObjectName = objectOperands[0] as PdfCosName;
				// Do resolves the name in the container's XObject resources. For a missing or
				// non-stream object, ThrowExceptionForAnyErrors throws without recording,
				// IgnoreAllErrors records and throws, and the other four modes, ThrowException
				// included, only record the error.
				PdfCosObject xobjectResource = (this.context as PdfContentStreamContainer).GetXObjectResource(xObjectName);
				if (xobjectResource != null)
				{
					PdfCosStream pdfCosStream = xobjectResource as PdfCosStream;
					if (pdfCosStream == null)
					{
						switch (this.errorHandling)
						{
						case PdfRenderingErrorHandling.ThrowExceptionForAnyErrors:
							throw new PdfInvalidDataException("XObject " + xObjectName.Value + " is not a stream object");
						case PdfRenderingErrorHandling.ThrowException:
						case PdfRenderingErrorHandling.IgnorePageContentErrors:
						case PdfRenderingErrorHandling.IgnoreAllErrors:
						case PdfRenderingErrorHandling.IgnorePageContentErrorsAndContinue:
						case PdfRenderingErrorHandling.IgnoreAllErrorsAndContinue:
						{
							PdfRenderingError renderingError = new PdfRenderingError(this.pageIndex, PdfRenderingErrorType.InvalidObjectType, "XObject " + xObjectName.Value + " is not a stream object");
							this.renderingErrors.Add(renderingError);
							if (this.errorHandling == PdfRenderingErrorHandling.IgnoreAllErrors)
							{
								throw new PdfInvalidDataException(renderingError.Message);
							}
							break;
						}
						}
					}
					else
					{
						// An empty or absent stream is recorded. Unless the mode throws,
						// processing continues to the Subtype check below.
						if (pdfCosStream.InternalStream == null || pdfCosStream.InternalStream.Length == 0L)
						{
							switch (this.errorHandling)
							{
							case PdfRenderingErrorHandling.ThrowExceptionForAnyErrors:
								throw new PdfInvalidDataException("Missing data for XObject " + xObjectName.Value);
							case PdfRenderingErrorHandling.ThrowException:
							case PdfRenderingErrorHandling.IgnorePageContentErrors:
							case PdfRenderingErrorHandling.IgnoreAllErrors:
							case PdfRenderingErrorHandling.IgnorePageContentErrorsAndContinue:
							case PdfRenderingErrorHandling.IgnoreAllErrorsAndContinue:
							{
								PdfRenderingError renderingError = new PdfRenderingError(this.pageIndex, PdfRenderingErrorType.MissingImageData, "Missing data for XObject " + xObjectName.Value);
								this.renderingErrors.Add(renderingError);
								if (this.errorHandling == PdfRenderingErrorHandling.IgnoreAllErrors)
								{
									throw new PdfInvalidDataException(renderingError.Message);
								}
								break;
							}
							}
						}
						// Only the /Image and /Form subtypes are drawn. An XObject with any other
						// Subtype, or none, is skipped without an error.
						PdfCosName subtype = pdfCosStream[PdfNames.Subtype] as PdfCosName;
						if (subtype != null)
						{
							if (subtype.Value == "/Image")
							{
								// The decoded image goes to one of three handlers. Image masks go
								// to imageMaskHandler. Images without a mask, or any image when
								// DecodeForNextGenEngine is set, go to imageHandler. Other masked
								// images go to imageWithMaskHandler only if the mask decoded to a
								// stream. Each of these paths returns, so the error switch below
								// runs only when decoding gave no image or no image stream.
								PdfVisualImage visualImage = PdfImageDecoder.Decode(pdfCosStream, true, true, false, this.imageDecoderContext);
								if (visualImage != null && visualImage.ImageStream != null)
								{
									if (visualImage.IsImageMask)
									{
										this.imageMaskHandler(new GraphicImage(new ImageRenderingSurface(visualImage, true)), (PdfRenderingGraphicsState)this.graphicsState.Peek());
										return;
									}
									if (visualImage.Mask == null || (visualImage.Mask != null && this.imageDecoderContext.DecodeForNextGenEngine))
									{
										this.imageHandler(new GraphicImage(new ImageRenderingSurface(visualImage, false)), (PdfRenderingGraphicsState)this.graphicsState.Peek());
										return;
									}
									if (visualImage.Mask.ImageStream != null)
									{
										this.imageWithMaskHandler(new GraphicImage(new ImageRenderingSurface(visualImage, false)), (PdfRenderingGraphicsState)this.graphicsState.Peek());
									}
									return;
								}
								switch (this.errorHandling)
								{
								case PdfRenderingErrorHandling.ThrowExceptionForAnyErrors:
									throw new PdfInvalidDataException("Data for XObject " + xObjectName.Value + " could not be decoded");
								case PdfRenderingErrorHandling.ThrowException:
								case PdfRenderingErrorHandling.IgnorePageContentErrors:
								case PdfRenderingErrorHandling.IgnoreAllErrors:
								case PdfRenderingErrorHandling.IgnorePageContentErrorsAndContinue:
								case PdfRenderingErrorHandling.IgnoreAllErrorsAndContinue:
								{
									PdfRenderingError renderingError = new PdfRenderingError(this.pageIndex, PdfRenderingErrorType.MissingImageData, "Data for XObject " + xObjectName.Value + " could not be decoded");
									this.renderingErrors.Add(renderingError);
									if (this.errorHandling == PdfRenderingErrorHandling.IgnoreAllErrors)
									{
										throw new PdfInvalidDataException(renderingError.Message);
									}
									break;
								}
								}
							}
							else if (subtype.Value == "/Form")
							{
								// The form is linked to the current container through Parent only
								// while formXObjectHandler runs, then the link is removed.
								pdfCosStream[PdfNames.Parent] = (this.context as PdfContentStreamContainer).ContentStreamContainer;
								this.formXObjectHandler(pdfCosStream, this.graphicsState.Peek() as PdfRenderingGraphicsState, false);
								pdfCosStream[PdfNames.Parent] = null;
							}
						}
					}
				}
				else
				{
					switch (this.errorHandling)
					{
					case PdfRenderingErrorHandling.ThrowExceptionForAnyErrors:
						throw new PdfInvalidDataException("XObject " + xObjectName.Value + " could not be found");
					case PdfRenderingErrorHandling.ThrowException:
					case PdfRenderingErrorHandling.IgnorePageContentErrors:
					case PdfRenderingErrorHandling.IgnoreAllErrors:
					case PdfRenderingErrorHandling.IgnorePageContentErrorsAndContinue:
					case PdfRenderingErrorHandling.IgnoreAllErrorsAndContinue:
					{
						PdfRenderingError renderingError = new PdfRenderingError(this.pageIndex, PdfRenderingErrorType.MissingObject, "XObject " + xObjectName.Value + " could not be found");
						this.renderingErrors.Add(renderingError);
						if (this.errorHandling == PdfRenderingErrorHandling.IgnoreAllErrors)
						{
							throw new PdfInvalidDataException(renderingError.Message);
						}
						break;
					}
					}
				}
			}
			else if (op == PdfContentStreamOperatorType.BI)
			{
				// BI decodes the inline image from the content itself. A masked inline image
				// always goes to imageWithMaskHandler; unlike Do, there is no
				// DecodeForNextGenEngine check.
				PdfVisualImage inlineImage = base.HandleInlineImage(this.context as PdfContentStreamContainer, null, true, this.imageDecoderContext);
				if (inlineImage != null && inlineImage.ImageStream != null)
				{
					if (inlineImage.IsImageMask)
					{
						this.imageMaskHandler(new GraphicImage(new ImageRenderingSurface(inlineImage, true)), (PdfRenderingGraphicsState)this.graphicsState.Peek());
					}
					else if (inlineImage.Mask == null)
					{
						this.imageHandler(new GraphicImage(new ImageRenderingSurface(inlineImage, false)), (PdfRenderingGraphicsState)this.graphicsState.Peek());
					}
					else
					{
						this.imageWithMaskHandler(new GraphicImage(new ImageRenderingSurface(inlineImage, false)), (PdfRenderingGraphicsState)this.graphicsState.Peek());
					}
				}
				else
				{
					// An inline image that fails to decode is reported with the same per-mode
					// outcomes as a failed XObject.
					switch (this.errorHandling)
					{
					case PdfRenderingErrorHandling.ThrowExceptionForAnyErrors:
						throw new PdfInvalidDataException("Data for inline image could not be decoded");
					case PdfRenderingErrorHandling.ThrowException:
					case PdfRenderingErrorHandling.IgnorePageContentErrors:
					case PdfRenderingErrorHandling.IgnoreAllErrors:
					case PdfRenderingErrorHandling.IgnorePageContentErrorsAndContinue:
					case PdfRenderingErrorHandling.IgnoreAllErrorsAndContinue:
					{
						PdfRenderingError renderingError = new PdfRenderingError(this.pageIndex, PdfRenderingErrorType.MissingImageData, "Data for inline image could not be decoded");
						this.renderingErrors.Add(renderingError);
						if (this.errorHandling == PdfRenderingErrorHandling.IgnoreAllErrors)
						{
							throw new PdfInvalidDataException(renderingError.Message);
						}
						break;
					}
					}
				}
			}
			else if (op == PdfContentStreamOperatorType.BT)
			{
				// BT numbers the new text object and resets Tm, Tlm and ActiveMatrix to identity.
				// Tm and Tlm start as one shared matrix object until Td, TD, T* or Tm gives Tm its
				// own copy. ActiveMatrix is the matrix that moves as glyphs are shown.
				PdfRenderingGraphicsState textState = this.graphicsState.Peek() as PdfRenderingGraphicsState;
				this.textObjectCounter++;
				textState.ClippingToken = this.textObjectCounter;
				textState.Tm = new PdfMatrix();
				textState.Tlm = textState.Tm;
				textState.ActiveMatrix = new PdfMatrix();
			}
			else if (op == PdfContentStreamOperatorType.ET)
			{
				PdfRenderingGraphicsState textState = this.graphicsState.Peek() as PdfRenderingGraphicsState;
				// ET applies the clip collected for text using the nonzero rule, with true marking
				// it as a text clip.
				if (textState.CurrentClippingPath != null)
				{
					this.clipPathHandler(textState.CurrentClippingPath, textState, PdfFillMode.Nonzero, true);
				}
			}
			else if (op == PdfContentStreamOperatorType.Tm)
			{
				// Tm sets both text matrices to the operand matrix and gives ActiveMatrix its own
				// copy, so glyph advances do not move the line start.
				PdfMatrix textMatrix = new PdfMatrix(doubleOperands[1], doubleOperands[2], doubleOperands[3], doubleOperands[4], doubleOperands[5], doubleOperands[6]);
				PdfRenderingGraphicsState textState = this.graphicsState.Peek() as PdfRenderingGraphicsState;
				textState.Tm = textMatrix;
				textState.Tlm = textMatrix;
				textState.ActiveMatrix = new PdfMatrix(textMatrix);
			}
			else if (op == PdfContentStreamOperatorType.Tr)
			{
				(this.graphicsState.Peek() as PdfRenderingGraphicsState).TextRenderingMode = (PdfTextRenderingMode)doubleOperands[1];
			}
			else if (op == PdfContentStreamOperatorType.Tz)
			{
				(this.graphicsState.Peek() as PdfRenderingGraphicsState).HorizontalScaling = doubleOperands[1] / 100.0;
			}
			else if (op == PdfContentStreamOperatorType.Ts)
			{
				(this.graphicsState.Peek() as PdfRenderingGraphicsState).TextRise = doubleOperands[1];
			}
			else if (op == PdfContentStreamOperatorType.Tc)
			{
				(this.graphicsState.Peek() as PdfRenderingGraphicsState).CharacterSpacing = doubleOperands[1];
			}
			else if (op == PdfContentStreamOperatorType.Tw)
			{
				(this.graphicsState.Peek() as PdfRenderingGraphicsState).WordSpacing = doubleOperands[1];
			}
			else if (op == PdfContentStreamOperatorType.TL)
			{
				(this.graphicsState.Peek() as PdfRenderingGraphicsState).TextLeading = doubleOperands[1];
			}
			else if (op == PdfContentStreamOperatorType.Td)
			{
				PdfRenderingGraphicsState textState = this.graphicsState.Peek() as PdfRenderingGraphicsState;
				// Td moves the line start by (tx,ty) in place, then restarts Tm and ActiveMatrix
				// as copies of it.
				textState.Tlm.Translate(doubleOperands[1], doubleOperands[2]);
				textState.Tm = new PdfMatrix(textState.Tlm);
				textState.ActiveMatrix = new PdfMatrix(textState.Tlm);
			}
			else if (op == PdfContentStreamOperatorType.TD)
			{
				PdfRenderingGraphicsState textState = this.graphicsState.Peek() as PdfRenderingGraphicsState;
				// TD also sets the leading to minus ty. TD 0 -14 gives a leading of 14, so each
				// later T* steps down by 14.
				textState.TextLeading = -doubleOperands[2];
				textState.Tlm.Translate(doubleOperands[1], doubleOperands[2]);
				textState.Tm = new PdfMatrix(textState.Tlm);
				textState.ActiveMatrix = new PdfMatrix(textState.Tlm);
			}
			else if (op == PdfContentStreamOperatorType.T_)
			{
				PdfRenderingGraphicsState textState = this.graphicsState.Peek() as PdfRenderingGraphicsState;
				// T* moves the line start down by the current leading: with leading 14 it moves by
				// (0,-14).
				textState.Tlm.Translate(0.0, -textState.TextLeading);
				textState.Tm = new PdfMatrix(textState.Tlm);
				textState.ActiveMatrix = new PdfMatrix(textState.Tlm);
			}
			else if (op == PdfContentStreamOperatorType.Tf)
			{
				// Tf resolves the font through LoadFont and stores it as ReferenceHelper. A null
				// result makes ShowText draw nothing until another Tf succeeds.
				PdfCosName fontName = objectOperands[0] as PdfCosName;
				double fontSize = doubleOperands[1];
				PdfRenderingGraphicsState textState = this.graphicsState.Peek() as PdfRenderingGraphicsState;
				textState.ReferenceHelper = this.LoadFont(textState, fontName);
				textState.FontSize = fontSize;
			}
			else if (op == PdfContentStreamOperatorType.Tj || op == PdfContentStreamOperatorType.TJ)
			{
				// Tj passes a string and TJ passes an array; ShowText tells them apart by object
				// type.
				this.ShowText(objectOperands[0]);
			}
			else if (op == PdfContentStreamOperatorType.SingleQuote)
			{
				// The ' operator is T* followed by showing the string.
				PdfRenderingGraphicsState textState = this.graphicsState.Peek() as PdfRenderingGraphicsState;
				textState.Tlm.Translate(0.0, -textState.TextLeading);
				textState.Tm = new PdfMatrix(textState.Tlm);
				textState.ActiveMatrix = new PdfMatrix(textState.Tlm);
				this.ShowText(objectOperands[0]);
			}
			else if (op == PdfContentStreamOperatorType.DoubleQuote)
			{
				PdfRenderingGraphicsState textState = this.graphicsState.Peek() as PdfRenderingGraphicsState;
				// The " operator sets word and character spacing from its two numbers before
				// moving to the next line, so the new spacing already applies to the string it
				// shows.
				textState.WordSpacing = doubleOperands[1];
				textState.CharacterSpacing = doubleOperands[2];
				textState.Tlm.Translate(0.0, -textState.TextLeading);
				textState.Tm = new PdfMatrix(textState.Tlm);
				textState.ActiveMatrix = new PdfMatrix(textState.Tlm);
				this.ShowText(objectOperands[0]);
			}
			else
			{
				// An operator that is defined in the enum but has no branch above passes silently.
				// Only values outside the enum are reported, with the same mode outcomes as a
				// malformed operator.
				if (!Enum.IsDefined(typeof(PdfContentStreamOperatorType), op))
				{
					string text2 = "Invalid token in page content stream";
					switch (this.errorHandling)
					{
					case PdfRenderingErrorHandling.ThrowException:
					case PdfRenderingErrorHandling.ThrowExceptionForAnyErrors:
						throw new PdfInvalidPageContentException(text2);
					case PdfRenderingErrorHandling.IgnorePageContentErrors:
					case PdfRenderingErrorHandling.IgnoreAllErrors:
					case PdfRenderingErrorHandling.IgnorePageContentErrorsAndContinue:
					case PdfRenderingErrorHandling.IgnoreAllErrorsAndContinue:
					{
						PdfRenderingError renderingError = new PdfRenderingError(this.pageIndex, PdfRenderingErrorType.InvalidPageContentToken, text2);
						this.renderingErrors.Add(renderingError);
						if (this.errorHandling == PdfRenderingErrorHandling.IgnoreAllErrors || this.errorHandling == PdfRenderingErrorHandling.IgnorePageContentErrors)
						{
							throw new PdfInvalidPageContentException(text2);
						}
						break;
					}
					default:
						break;
					}
				}
			}
		}

		/// <summary>
		/// Once the stream has been parsed, pops the clip levels still open in the top state, down
		/// to initialClipDepth. With the top state at depth 4 and an initial depth of 1,
		/// popClipHandler runs three times.
		/// </summary>
		public override void HandleEndParsing()
		{
			int i = this.graphicsState.Peek().ClipDepth;
			while (i > this.initialClipDepth)
			{
				this.popClipHandler();
				i--;
			}
		}

		/// <summary>
		/// Merges the named ExtGState into the given state in place. A missing resource changes
		/// nothing and calls no handler.
		/// </summary>
		private void ApplyGraphicsStateResource(PdfCosName resourceName, PdfGraphicsState state)
		{
			PdfCosDictionary graphicsStateResource = (this.context as PdfContentStreamContainer).GetGraphicsStateResource(resourceName);
			if (graphicsStateResource != null)
			{
				// ca and CA default to the current alphas, so an entry the resource lacks keeps
				// its existing value.
				state.FillAlpha = graphicsStateResource.GetKeyValueAsNumber(PdfNames.ca, state.FillAlpha);
				state.StrokeAlpha = graphicsStateResource.GetKeyValueAsNumber(PdfNames.CA, state.StrokeAlpha);
				// A soft-mask dictionary replaces the current mask, the name /None clears it, and
				// any other value leaves it unchanged. softMaskHandler is called afterwards in all
				// three cases.
				PdfCosDictionary softMaskDictionary = graphicsStateResource[PdfNames.SMask] as PdfCosDictionary;
				if (softMaskDictionary != null)
				{
					(state as PdfRenderingGraphicsState).SoftMask = GraphicSoftMask.SplitControl(softMaskDictionary);
				}
				else
				{
					PdfCosName softMaskName = graphicsStateResource[PdfNames.SMask] as PdfCosName;
					if (softMaskName != null && softMaskName.Value == "/None")
					{
						(state as PdfRenderingGraphicsState).SoftMask = null;
					}
				}
				this.softMaskHandler(state as PdfRenderingGraphicsState);
				// An unknown blend-mode name makes Enum.Parse throw. The empty catch then keeps
				// the previous blend mode and skips blendModeHandler.
				try
				{
					// Blend-mode names carry a leading slash, which Substring(1) drops before a
					// case-insensitive parse, so /Multiply becomes Multiply. /Compatible is read
					// as /Normal.
					string text = graphicsStateResource.GetKeyValueAsString(PdfNames.BM, "/Normal");
					if (text == "/Compatible")
					{
						text = "/Normal";
					}
					state.BlendMode = (PdfBlendMode)Enum.Parse(typeof(PdfBlendMode), text.Substring(1), true);
					this.blendModeHandler(state as PdfRenderingGraphicsState);
				}
				catch
				{
				}
			}
		}

		/// <summary>
		/// CS: sets the stroke colour space by name: a device space directly, any other name
		/// through the resources of the content. The colour becomes the initial one of the space.
		/// </summary>
		private void SetStrokeColorSpace(PdfCosName colorSpaceID)
		{
			PdfGraphicsState state = this.graphicsState.Peek();
			// A null result or a Pattern space is handed to HandleSetStrokeColorSpace together
			// with the container. Only device spaces are set directly here.
			PdfColorSpace device = PdfColorSpace.CreateFromCosColorSpace(colorSpaceID);
			if (device == null || device.Type == PdfColorSpaceType.Pattern)
			{
				this.HandleSetStrokeColorSpace(state, (this.context as PdfContentStreamContainer).ContentStreamContainer, colorSpaceID);
				return;
			}
			// The ID keeps the name's leading slash, for example /DeviceRGB.
			state.StrokeColorSpaceID = colorSpaceID.Value;
			state.StrokeColorSpace = device;
			state.StrokeColor = InitialColor(device);
		}

		/// <summary>
		/// cs: sets the fill colour space by name, as SetStrokeColorSpace does for the stroke.
		/// </summary>
		private void SetFillColorSpace(PdfCosName colorSpaceID)
		{
			PdfGraphicsState state = this.graphicsState.Peek();
			PdfColorSpace device = PdfColorSpace.CreateFromCosColorSpace(colorSpaceID);
			if (device == null || device.Type == PdfColorSpaceType.Pattern)
			{
				this.HandleSetFillColorSpace(state, (this.context as PdfContentStreamContainer).ContentStreamContainer, colorSpaceID);
				return;
			}
			state.FillColorSpaceID = colorSpaceID.Value;
			state.FillColorSpace = device;
			state.FillColor = InitialColor(device);
		}

		/// <summary>
		/// Black in a device space: all components 0, except CMYK 0 0 0 1.
		/// </summary>
		private static double[] InitialColor(PdfColorSpace space)
		{
			double[] color = new double[space.ColorComponentCount];
			if (space.Type == PdfColorSpaceType.Cmyk)
			{
				color[3] = 1;
			}
			return color;
		}

		/// <summary>
		/// Looks up a shading resource by name. A missing resource passes null on, and the overload
		/// below then returns null.
		/// </summary>
		private GraphicShading CreateShading(PdfGraphicsState state, PdfCosName shadingName)
		{
			PdfCosDictionary shadingResource = (this.context as PdfContentStreamContainer).GetShadingResource(shadingName);
			return this.CreateShading(state, shadingResource);
		}

		/// <summary>
		/// Accepts either a shading dictionary or a shading pattern. A PatternType entry marks a
		/// pattern: its Matrix is read and its Shading entry becomes the dictionary to build.
		/// Returns null when there is no dictionary, no Shading entry, or SortConnection gives
		/// null.
		/// </summary>
		private GraphicShading CreateShading(PdfGraphicsState state, PdfCosDictionary shadingDictionary)
		{
			GraphicShading graphicShading = null;
			PdfMatrix pdfMatrix = null;
			if (shadingDictionary != null)
			{
				if (shadingDictionary[PdfNames.PatternType] != null)
				{
					PdfCosArray matrixArray = shadingDictionary[PdfNames.Matrix] as PdfCosArray;
					if (matrixArray != null)
					{
						double[] values = CosArrayReader.ToDoubleArray(matrixArray);
						// The pattern matrix needs six numbers, and it is used as both Matrix and
						// CTM below.
						pdfMatrix = new PdfMatrix(values[0], values[1], values[2], values[3], values[4], values[5]);
					}
					shadingDictionary = (shadingDictionary[PdfNames.Shading] as PdfCosDictionary);
				}
				if (shadingDictionary != null)
				{
					graphicShading = GraphicShading.SortConnection(shadingDictionary);
				}
			}
			if (graphicShading != null)
			{
				// With a pattern matrix, the shading is placed by that matrix alone. Otherwise
				// Matrix is identity and CTM is a copy of the current CTM, so a later cm does not
				// move a shading that is already built.
				if (pdfMatrix != null)
				{
					graphicShading.Matrix = pdfMatrix;
					graphicShading.CTM = pdfMatrix;
				}
				else
				{
					graphicShading.Matrix = new PdfMatrix();
					graphicShading.CTM = new PdfMatrix(state.CTM);
				}
			}
			return graphicShading;
		}

		/// <summary>
		/// Turns a font name into a loaded PageFont. It checks the per-parser cache keyed by name,
		/// then the shared cache keyed by the resource's object number, and otherwise loads the
		/// font according to its Subtype. A missing resource is reported and replaced by a
		/// Helvetica Type1 dictionary with WinAnsiEncoding, so text still shows.
		/// </summary>
		private PageFont LoadFont(PdfGraphicsState state, PdfCosName fontName)
		{
			PageFont referenceHelper = null;
			// The cache key for resource name /F1 is F:/F1.
			string text = "F:" + fontName.Value;
			long objectNumber = 0L;
			PdfCosDictionary fontResource = (this.context as PdfContentStreamContainer).GetFontResource(fontName);
			// For a missing font, ThrowExceptionForAnyErrors throws without recording and
			// IgnoreAllErrors records and throws. The other four modes record the error and go on
			// to the Helvetica substitute.
			if (fontResource == null)
			{
				string message = "Font " + fontName.Value + " cannot be found";
				switch (this.errorHandling)
				{
				case PdfRenderingErrorHandling.ThrowExceptionForAnyErrors:
					throw new PdfInvalidPageContentException(message);
				case PdfRenderingErrorHandling.ThrowException:
				case PdfRenderingErrorHandling.IgnorePageContentErrors:
				case PdfRenderingErrorHandling.IgnoreAllErrors:
				case PdfRenderingErrorHandling.IgnorePageContentErrorsAndContinue:
				case PdfRenderingErrorHandling.IgnoreAllErrorsAndContinue:
				{
					PdfRenderingError renderingError = new PdfRenderingError(this.pageIndex, PdfRenderingErrorType.MissingObject, message);
					this.renderingErrors.Add(renderingError);
					if (this.errorHandling == PdfRenderingErrorHandling.IgnoreAllErrors)
					{
						throw new PdfInvalidPageContentException(message);
					}
					break;
				}
				}
				// The substitute has no object number, so it is cached only under its name in
				// fontCache.
				fontResource = new PdfCosDictionaryContainer();
				fontResource[PdfNames.Type] = PdfNames.Font;
				fontResource[PdfNames.Subtype] = PdfNames.Type1;
				fontResource[PdfNames.Encoding] = PdfNames.WinAnsiEncoding;
				fontResource[PdfNames.BaseFont] = new PdfCosName("/Helvetica");
			}
			else
			{
				// Only a PdfCosDictionaryContainer supplies OriginalObjectNumber. Any other
				// resource keeps 0, which bypasses the shared cache both for reading and for
				// writing.
				PdfCosDictionaryContainer pdfCosDictionaryContainer = fontResource as PdfCosDictionaryContainer;
				if (pdfCosDictionaryContainer != null)
				{
					objectNumber = pdfCosDictionaryContainer.OriginalObjectNumber;
				}
			}
			// FontDictionary is set even on a cache hit, so the state always holds the dictionary
			// of the font selected last.
			state.FontDictionary = fontResource;
			if (this.fontCache.ContainsKey(text))
			{
				referenceHelper = (PageFont)this.fontCache[text];
			}
			else
			{
				// A hit in the shared cache is not copied into fontCache, so the next Tf with this
				// name checks the shared cache again.
				if (objectNumber != 0L && this.sharedFontCache.ContainsKey(objectNumber))
				{
					referenceHelper = (PageFont)this.sharedFontCache[objectNumber];
				}
				else
				{
					// With a Subtype, Type0 loads as a composite font, Type3 as a glyph-procedure
					// font, and every other value, known or not, as a simple font. Without a
					// Subtype, CharProcs selects Type3, then DescendantFonts selects Type0, and
					// otherwise the font loads as simple.
					PdfCosName subtype = fontResource[PdfNames.Subtype] as PdfCosName;
					PdfCosObject descendantFonts = fontResource[PdfNames.DescendantFonts];
					PdfCosObject charProcs = fontResource[PdfNames.CharProcs];
					if (subtype != null)
					{
						if (subtype.Value == "/Type0")
						{
							referenceHelper = PageFontLoader.LoadType0Font(fontResource, this.currentOptions);
						}
						else if (subtype.Value == "/Type1")
						{
							referenceHelper = PageFontLoader.LoadSimpleFont(fontResource, this.currentOptions);
						}
						else if (subtype.Value == "/MMType1")
						{
							referenceHelper = PageFontLoader.LoadSimpleFont(fontResource, this.currentOptions);
						}
						else if (subtype.Value == "/TrueType")
						{
							referenceHelper = PageFontLoader.LoadSimpleFont(fontResource, this.currentOptions);
						}
						else if (subtype.Value == "/Type3")
						{
							referenceHelper = PageFontLoader.LoadType3Font(fontResource);
						}
						else
						{
							referenceHelper = PageFontLoader.LoadSimpleFont(fontResource, this.currentOptions);
						}
					}
					else if (charProcs != null)
					{
						referenceHelper = PageFontLoader.LoadType3Font(fontResource);
					}
					else if (descendantFonts != null)
					{
						referenceHelper = PageFontLoader.LoadType0Font(fontResource, this.currentOptions);
					}
					else
					{
						referenceHelper = PageFontLoader.LoadSimpleFont(fontResource, this.currentOptions);
					}
					// Only non-null fonts are cached, so a failed load is retried on each later Tf
					// with the same name.
					if (referenceHelper != null)
					{
						this.fontCache[text] = referenceHelper;
						if (objectNumber != 0L)
						{
							this.sharedFontCache[objectNumber] = referenceHelper;
						}
					}
				}
			}
			return referenceHelper;
		}

		/// <summary>
		/// Shows one text operand. With no font, nothing is drawn and showTextHandler is not
		/// called. Otherwise showTextHandler is called once per operator, even when no glyphs were
		/// produced.
		/// </summary>
		private void ShowText(PdfCosObject textOperand)
		{
			PdfRenderingGraphicsState textState = this.graphicsState.Peek() as PdfRenderingGraphicsState;
			if (textState.ReferenceHelper == null)
			{
				return;
			}
			// A new glyph list is started for each show operator and handed to showTextHandler after
			// all strings are processed.
			textState.GlyphContexts = new List<GlyphDisplayContext>();
			if (textOperand.Type == PdfCosObjectType.Array)
			{
				PdfCosArray pdfCosArray = textOperand as PdfCosArray;
				for (int i = 0; i < pdfCosArray.Length; i++)
				{
					// Array elements that are neither strings nor numbers are skipped.
					if (pdfCosArray[i].Type == PdfCosObjectType.String)
					{
						this.ShowString(textState, (PdfCosString)pdfCosArray[i]);
					}
					else if (pdfCosArray[i].Type == PdfCosObjectType.Number)
					{
						// TJ numbers are thousandths of text space and move backwards. A value of
						// 250 at font size 12 gives an offset of -3, so the next glyph moves left
						// by 3 times HorizontalScaling in horizontal writing.
						this.MoveTextPosition(textState, -((PdfCosNumber)pdfCosArray[i]).Value * textState.FontSize * 0.001);
					}
				}
			}
			else if (textOperand.Type == PdfCosObjectType.String)
			{
				PdfCosString textString = textOperand as PdfCosString;
				this.ShowString(textState, textString);
			}
			this.showTextHandler(textState);
		}

		/// <summary>
		/// Splits the string's bytes into character codes with the font's EncodingCMap, which
		/// reports how many bytes each code used, and shows each mapped glyph. A code that maps to
		/// a negative glyph code draws nothing, but its bytes are still consumed. The loop relies
		/// on each byteCount being positive to make progress.
		/// </summary>
		private void ShowString(PdfRenderingGraphicsState textState, PdfCosString textString)
		{
			byte[] binaryValue = textString.BinaryValue;
			int position = 0;
			int charCode = 0;
			int byteCount = 0;
			int glyphCode = -1;
			while (position < binaryValue.Length)
			{
				charCode = textState.ReferenceHelper.EncodingCMap.ReadCharCode(binaryValue, position, out byteCount);
				glyphCode = textState.ReferenceHelper.EncodingCMap.MapCode(charCode);
				if (glyphCode >= 0)
				{
					this.ShowGlyph(textState, glyphCode);
				}
				// Word spacing applies only to a one-byte code 32, after the glyph's own advance.
				// A two-byte code 32 gets none.
				if (charCode == 32 && byteCount == 1)
				{
					this.MoveTextPosition(textState, textState.WordSpacing);
				}
				position += byteCount;
			}
		}

		private void MoveTextPosition(PdfRenderingGraphicsState textState, double offset)
		{
			// IsHorizontal selects horizontal writing. Otherwise offsets move along y.
			if (textState.ReferenceHelper.IsHorizontal)
			{
				// Horizontal offsets are multiplied by HorizontalScaling: at Tz 50 an offset of 4
				// moves 2.
				textState.ActiveMatrix.Translate(offset * textState.HorizontalScaling, 0.0);
				return;
			}
			textState.ActiveMatrix.Translate(0.0, offset);
		}

		/// <summary>
		/// Records one glyph at the current ActiveMatrix position, then advances ActiveMatrix by
		/// the glyph's width, or its height in vertical writing, plus character spacing.
		/// </summary>
		private void ShowGlyph(PdfRenderingGraphicsState textState, int glyphCode)
		{
			// Glyph space is scaled by font size, with horizontal scaling on x only, and shifted
			// up by the text rise. Size 10, Tz 50 and rise 2 give (5, 0, 0, 10, 0, 2).
			PdfMatrix fontMatrix = new PdfMatrix(textState.FontSize * textState.HorizontalScaling, 0.0, 0.0, textState.FontSize, 0.0, textState.TextRise);
			int glyphIndex = textState.ReferenceHelper.GetGlyphIndex(glyphCode);
			PdfMatrix savedTextMatrix = null;
			// In vertical writing the origin is shifted by the glyph's position vector (metrics 3
			// and 4, in thousandths) times the font size. The unshifted matrix is saved first so
			// the shift can be undone before advancing.
			if (!textState.ReferenceHelper.IsHorizontal)
			{
				savedTextMatrix = new PdfMatrix(textState.ActiveMatrix);
				textState.ReferenceHelper.GetVerticalMetrics(glyphCode, this.glyphMetrics);
				double originX = this.glyphMetrics[3] * 0.001;
				double originY = this.glyphMetrics[4] * 0.001;
				double offsetX = originX * textState.FontSize;
				double offsetY = originY * textState.FontSize;
				textState.ActiveMatrix.Translate(-offsetX, -offsetY);
			}
			PdfMatrix glyphMatrix = new PdfMatrix(textState.ActiveMatrix);
			glyphMatrix.Multiply(fontMatrix);
			// The first glyph of a show operator fixes FontMatrix for the whole run: its scale and
			// rotation with the translation zeroed. Later glyphs add only positions.
			if (textState.GlyphContexts.Count == 0)
			{
				textState.FontMatrix = new PdfMatrix(glyphMatrix);
				textState.FontMatrix.TX = 0.0;
				textState.FontMatrix.TY = 0.0;
			}
			GlyphDisplayContext glyphDisplayContext = new GlyphDisplayContext();
			glyphDisplayContext.GlyphIndex = glyphIndex;
			// The glyph position is the translation of ActiveMatrix multiplied by the font matrix,
			// which is the glyph's origin on the page.
			glyphDisplayContext.X = glyphMatrix.TX;
			glyphDisplayContext.Y = glyphMatrix.TY;
			textState.GlyphContexts.Add(glyphDisplayContext);
			// The outline is skipped when the font's outline type equals FontProgramKind.Type3.
			// It is also skipped for a space that maps to glyph 0 under WinAnsiEncoding, whose
			// position is still recorded.
			if (textState.ReferenceHelper.LoadedProgram.Program.Kind != FontProgramKind.Type3 && (glyphCode != 32 || glyphIndex != 0 || !(textState.ReferenceHelper.EncodingCMap.Name == "/WinAnsiEncoding")))
			{
				GlyphDefinition glyphDefinition = textState.ReferenceHelper.LoadedProgram.Program.GetGlyph(glyphIndex, textState.ReferenceHelper);
				glyphDisplayContext.VectorGlyph = glyphDefinition;
			}
			if (textState.ReferenceHelper.IsHorizontal)
			{
				// The width is metrics index 2, in thousandths. Width 500, size 10, Tc 1 and Tz
				// 100 advance by (5 + 1) × 1 = 6.
				textState.ReferenceHelper.GetWidth(glyphCode, this.glyphMetrics);
				double advanceX = (this.glyphMetrics[2] * 0.001 * textState.FontSize + textState.CharacterSpacing) * textState.HorizontalScaling;
				textState.ActiveMatrix.Translate(advanceX, 0.0);
				return;
			}
			// The vertical advance also uses metrics index 2, now filled by GetVerticalMetrics,
			// plus character spacing but without HorizontalScaling.
			textState.ReferenceHelper.GetVerticalMetrics(glyphCode, this.glyphMetrics);
			double advanceY = this.glyphMetrics[2] * 0.001 * textState.FontSize + textState.CharacterSpacing;
			// The saved matrix replaces ActiveMatrix before the advance, which drops the origin
			// shift.
			textState.ActiveMatrix = savedTextMatrix;
			textState.ActiveMatrix.Translate(0.0, advanceY);
		}

		/// <summary>
		/// Page number stored in each recorded PdfRenderingError.
		/// </summary>
		private int pageIndex;

		/// <summary>
		/// Caller's list that receives every recorded error.
		/// </summary>
		private List<PdfRenderingError> renderingErrors;

		/// <summary>
		/// A new GUID string for each parser instance.
		/// </summary>
		private string parserId;

		protected PdfImageDecoderContext imageDecoderContext;

		private PdfRenderingErrorHandling errorHandling;

		/// <summary>
		/// Font substitution options passed to the font loaders in LoadFont.
		/// </summary>
		internal PdfFontSubstitution currentOptions;

		/// <summary>
		/// Drawing delegates. The parser decides only when each one runs and with which state; it
		/// draws nothing itself.
		/// </summary>
		internal StrokePathHandler strokePathHandler;

		internal FillPathHandler fillPathHandler;

		internal FillStrokePathHandler fillStrokePathHandler;

		internal ClipPathHandler clipPathHandler;

		/// <summary>
		/// Called once for each clip level to remove, by Q and by HandleEndParsing.
		/// </summary>
		internal PopClipHandler popClipHandler;

		internal SaveStateHandler saveStateHandler;

		internal RestoreStateHandler restoreStateHandler;

		internal ShadingHandler shadingHandler;

		internal SoftMaskHandler softMaskHandler;

		internal BlendModeHandler blendModeHandler;

		internal ImageHandler imageHandler;

		internal ImageHandler imageWithMaskHandler;

		internal ImageHandler imageMaskHandler;

		internal FormXObjectHandler formXObjectHandler;

		internal PatternHandler patternHandler;

		private int initialClipDepth;

		private int textObjectCounter;

		/// <summary>
		/// Fonts keyed by F:-prefixed resource name, for this parser only.
		/// </summary>
		private readonly Dictionary<string, object> fontCache;

		/// <summary>
		/// Fonts keyed by object number. This is the dictionary passed to the constructor, so
		/// parsers given the same dictionary reuse its entries.
		/// </summary>
		private readonly Dictionary<long, object> sharedFontCache;

		internal ShowTextHandler showTextHandler;

		/// <summary>
		/// Scratch buffer filled by GetWidth and GetVerticalMetrics, of which indices 2 to 4 are
		/// read. It is reused for every glyph, so each value must be read before the next metrics
		/// call.
		/// </summary>
		private readonly double[] glyphMetrics;

		/// <summary>
		/// Path being built by m, l, re, c, v, y and h. After each painting operator or n it is
		/// replaced by a new object, not cleared.
		/// </summary>
		private GraphicPath currentPath;

		/// <summary>
		/// Path set by W or W* that waits for the next painting operator or n; Q clears it.
		/// </summary>
		private GraphicPath pendingClipPath;

		/// <summary>
		/// Fill rule stored with pendingClipPath: nonzero for W, even-odd for W*.
		/// </summary>
		private PdfFillMode pendingClipFillMode;
	}
}
