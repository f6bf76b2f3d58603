/*
 * Walks the operators of one PDF content stream and turns them into a flat list of visual objects:
 * paths, clipping paths, images, shadings, text runs and form XObjects. The base parser's
 * graphics-state stack is the shared state. HandleOperator updates the top entry for state
 * operators and snapshots it into each object it emits. Path operators collect items in user
 * space, and a painting operator maps them through the CTM and emits one path object. Form
 * XObjects are parsed by a child MenuTree that shares this parser's context and form stack, and
 * its results are either wrapped in one form object or merged in. Every emitted object is tagged
 * with the marked-content id in effect.
 */
using System;
using System.Collections.Generic;

namespace Mivoza.Pdf.NetStandard {
	/// <summary>
	/// Content-stream parser that builds visual objects from operators instead of drawing them,
	/// using the graphics-state stack and dispatch inherited from PdfContentParser.
	/// </summary>
	internal class MenuTree : Mivoza.Pdf.Content.PdfContentParser
	{
		/// <summary>
		/// Passed to every visual object this parser creates; for a nested form it is the wrapped
		/// form XObject.
		/// </summary>
		private PdfContentStreamContainer contentContainer;
		/// <summary>
		/// Output list, filled in content-stream order and exposed through ClearView.
		/// </summary>
		private System.Collections.Generic.List<Mivoza.Pdf.Content.PdfVisualObject> visualObjects;
		/// <summary>
		/// Helper parser that the text operators Tf, Tj, TJ and the quote forms are forwarded to;
		/// its RebuildBitmap list holds the results of a show operator.
		/// </summary>
		private StreamDictionary textParser;
		/// <summary>
		/// Items of the path under construction, with points in user space; every painting operator
		/// except clipping replaces it with a new empty list.
		/// </summary>
		private System.Collections.Generic.List<Mivoza.Pdf.Content.PdfPathItem> pathItems;
		/// <summary>
		/// -1 means no marked-content span is active; any other value is copied onto each emitted
		/// object.
		/// </summary>
		private int markedContentId;
		/// <summary>
		/// Nesting count of BDC/BMC operators opened since the current id was set; EMC decrements
		/// it and clears the id when it reaches zero.
		/// </summary>
		private int markedContentDepth;
		/// <summary>
		/// Form XObjects currently being parsed along the recursion chain; one list instance is
		/// shared by a parser and all its children.
		/// </summary>
		private System.Collections.Generic.List<object> formStack;

		/// <summary>
		/// Starts from a new default graphics state, for a top-level stream.
		/// </summary>
		internal MenuTree(PdfContentStreamContainer container, int mcid) : this(new Mivoza.Pdf.Graphics.PdfGraphicsState(), container, mcid)
		{
		}

		/// <summary>
		/// The same state object is handed to the base parser and to textParser, so both start from
		/// one shared initial state; mcid seeds the id, for example one inherited from an enclosing
		/// form.
		/// </summary>
		internal MenuTree(Mivoza.Pdf.Graphics.PdfGraphicsState state, PdfContentStreamContainer container, int mcid) : base(state)
		{
			visualObjects = new System.Collections.Generic.List<Mivoza.Pdf.Content.PdfVisualObject>();
			textParser = new StreamDictionary(state);
			pathItems = new System.Collections.Generic.List<Mivoza.Pdf.Content.PdfPathItem>();
			markedContentId = mcid;
			markedContentDepth = 0;
			contentContainer = container;
			formStack = new System.Collections.Generic.List<object>();
		}

		/// <summary>
		/// Returns the live result list, not a copy, so the caller sees later additions; the form
		/// branch reads a child parser's results this way.
		/// </summary>
		internal System.Collections.Generic.List<Mivoza.Pdf.Content.PdfVisualObject> ClearView {
			get {
				return visualObjects;
			}
		}

		/// <summary>
		/// Dispatches on op. Most branches return once handled; a branch that does not return falls
		/// through to the end of the method, where nothing further happens. Coordinate operands are
		/// read from doubleOperands starting at index 1, and names and dictionaries come from
		/// objectOperands.
		/// </summary>
		public override void HandleOperator(Mivoza.Pdf.Graphics.Operators.PdfContentStreamOperatorType op, double[] doubleOperands, System.Collections.Generic.List<Mivoza.Pdf.Core.Cos.PdfCosObject> objectOperands)
		{
			// The context is set again on textParser on every call, so a child parser that
			// received the context through its Context property passes it to its own text helper.
			var ctx = this.context as ControlContext;
			textParser.Context = ctx;
			// Peek returns the top of the stack, so the state operators below change that entry in
			// place, and a later Q throws the change away.
			var graphicsState = this.graphicsState.Peek();

			// BDC: the property dictionary is the second object operand. Its MCID is adopted only
			// when no id is active, so an outer id wins over nested ones. For example, BDC with
			// MCID 5 gives id 5 and depth 1, a nested BMC gives depth 2, then EMC gives 1 and
			// another EMC gives 0 and resets the id to -1.
			if (op == Mivoza.Pdf.Graphics.Operators.PdfContentStreamOperatorType.BeginMarkedContentPropertyList)
			{
				Mivoza.Pdf.Core.Cos.PdfCosDictionary properties = null;
				if (objectOperands.Count > 1)
				{
					properties = objectOperands[1] as Mivoza.Pdf.Core.Cos.PdfCosDictionary;
				}
				if (properties != null)
				{
					int mcid = properties.InsertDrive(Mivoza.Pdf.Core.PdfNames.MCID, -1);
					if (mcid != -1 && markedContentId == -1)
					{
						markedContentId = mcid;
					}
				}
				// Depth is counted only while an id is active; a BDC without MCID outside any span
				// changes nothing.
				if (markedContentId != -1)
				{
					markedContentDepth++;
					return;
				}
			}
			else if (op == Mivoza.Pdf.Graphics.Operators.PdfContentStreamOperatorType.BeginMarkedContent)
			{
				// BMC carries no id, so it only extends the depth of an existing id-bearing span
				// and is ignored otherwise.
				if (markedContentDepth > 0)
				{
					markedContentDepth++;
					return;
				}
			}
			else if (op == Mivoza.Pdf.Graphics.Operators.PdfContentStreamOperatorType.EndMarkedContent)
			{
				// Guards against going below zero. An EMC that arrives while depth is already 0
				// still resets the id to -1, including an id inherited through the constructor.
				if (markedContentDepth > 0)
				{
					markedContentDepth--;
				}

				if (markedContentDepth == 0)
				{
					markedContentId = -1;
					return;
				}
			}
			else if (op == Mivoza.Pdf.Graphics.Operators.PdfContentStreamOperatorType.SaveGraphicsState)
			{
				// q pushes a copy of the current state, so later changes land on the copy and Q
				// brings the earlier one back.
				var qops = new Mivoza.Pdf.Graphics.PdfGraphicsState(graphicsState);
				this.graphicsState.Push(qops);
				return;
			}
			else if (op == Mivoza.Pdf.Graphics.Operators.PdfContentStreamOperatorType.RestoreGraphicsState)
			{
				// Q pops the top state; the popped value is not used.
				var qops = this.graphicsState.Pop();
				return;
			}
			else if (op == Mivoza.Pdf.Graphics.Operators.PdfContentStreamOperatorType.SetGraphicsState)
			{
				// gs: the ExtGState name is stored in ShowMethod, which every later visual object
				// copies into RebuildPath. The dictionary is then looked up through the resources
				// held in ctx.RemoveTextFile.
				var gs = objectOperands[0] as Mivoza.Pdf.Core.Cos.PdfCosName;
				graphicsState.ShowMethod = gs.Value;
				var gstates = FindExtGStateInResources(ctx.RemoveTextFile, gs);
				if (gstates != null)
				{
					// ca and CA set fill and stroke alpha; a missing key keeps the current value.
					graphicsState.FillAlpha = gstates.GetKeyValueAsNumber(Mivoza.Pdf.Core.PdfNames.ca, graphicsState.FillAlpha);
					graphicsState.StrokeAlpha = gstates.GetKeyValueAsNumber(Mivoza.Pdf.Core.PdfNames.CA, graphicsState.StrokeAlpha);
					try
					{
						// BM is read as a name string such as "/Multiply". Substring(1) drops the
						// slash, and a case-insensitive enum parse gives PdfBlendMode.Multiply. If
						// the parse throws, for an unknown mode for example, the catch leaves the
						// previous blend mode in place.
						string mode = gstates.GetKeyValueAsString(Mivoza.Pdf.Core.PdfNames.BM, "/Normal");
						graphicsState.BlendMode = (Mivoza.Pdf.Graphics.PdfBlendMode)Enum.Parse(typeof(Mivoza.Pdf.Graphics.PdfBlendMode), mode.Substring(1), true);
					}
					catch
					{
					}
				}
			}
			else if (op == Mivoza.Pdf.Graphics.Operators.PdfContentStreamOperatorType.ConcatenateMatrix)
			{
				HandleConcatenateMatrix(graphicsState, doubleOperands);
				return;
			}
			else if (op == Mivoza.Pdf.Graphics.Operators.PdfContentStreamOperatorType.SetLineWidth)
			{
				HandleSetLineWidth(graphicsState, doubleOperands);
				return;
			}
			else if (op == Mivoza.Pdf.Graphics.Operators.PdfContentStreamOperatorType.SetLineCap)
			{
				HandleSetLineCap(graphicsState, doubleOperands);
				return;
			}
			else if (op == Mivoza.Pdf.Graphics.Operators.PdfContentStreamOperatorType.SetLineJoin)
			{
				HandleSetLineJoin(graphicsState, doubleOperands);
				return;
			}
			else if (op == Mivoza.Pdf.Graphics.Operators.PdfContentStreamOperatorType.SetLineDashPattern)
			{
				HandleSetLineDashPattern(graphicsState, doubleOperands, objectOperands);
				return;
			}
			else if (op == Mivoza.Pdf.Graphics.Operators.PdfContentStreamOperatorType.MoveTo || op == Mivoza.Pdf.Graphics.Operators.PdfContentStreamOperatorType.LineTo)
			{
				// m and l store one point as given; it is mapped through the CTM only when the
				// path is painted, by TransformPath.
				var item = new Mivoza.Pdf.Content.PdfPathItem(op == Mivoza.Pdf.Graphics.Operators.PdfContentStreamOperatorType.MoveTo ? Mivoza.Pdf.Content.PdfPathItemType.MoveTo : Mivoza.Pdf.Content.PdfPathItemType.LineTo);
				item.Points = new Mivoza.Pdf.Graphics.PdfPoint[] { new Mivoza.Pdf.Graphics.PdfPoint(doubleOperands[1], doubleOperands[2]) };
				pathItems.Add(item);
				return;
			}
			else if (op == Mivoza.Pdf.Graphics.Operators.PdfContentStreamOperatorType.CCurveTo)
			{
				var item = new Mivoza.Pdf.Content.PdfPathItem(Mivoza.Pdf.Content.PdfPathItemType.CCurveTo);
				// c keeps both control points and the end point, three points in operand order.
				item.Points = new Mivoza.Pdf.Graphics.PdfPoint[] { new Mivoza.Pdf.Graphics.PdfPoint(doubleOperands[1], doubleOperands[2]), new Mivoza.Pdf.Graphics.PdfPoint(doubleOperands[3], doubleOperands[4]), new Mivoza.Pdf.Graphics.PdfPoint(doubleOperands[5], doubleOperands[6]) };
				pathItems.Add(item);
				return;
			}
			else if (op == Mivoza.Pdf.Graphics.Operators.PdfContentStreamOperatorType.VCurveTo || op == Mivoza.Pdf.Graphics.Operators.PdfContentStreamOperatorType.YCurveTo)
			{
				var item = new Mivoza.Pdf.Content.PdfPathItem(op == Mivoza.Pdf.Graphics.Operators.PdfContentStreamOperatorType.VCurveTo ? Mivoza.Pdf.Content.PdfPathItemType.VCurveTo : Mivoza.Pdf.Content.PdfPathItemType.YCurveTo);
				// v and y carry only two points; which control point is implied is left to the
				// path item type.
				item.Points = new Mivoza.Pdf.Graphics.PdfPoint[] { new Mivoza.Pdf.Graphics.PdfPoint(doubleOperands[1], doubleOperands[2]), new Mivoza.Pdf.Graphics.PdfPoint(doubleOperands[3], doubleOperands[4]) };
				pathItems.Add(item);
				return;
			}
			else if (op == Mivoza.Pdf.Graphics.Operators.PdfContentStreamOperatorType.Rectangle)
			{
				var item = new Mivoza.Pdf.Content.PdfPathItem(Mivoza.Pdf.Content.PdfPathItemType.Rectangle);
				// re is stored as two opposite corners, (x, y) and (x + w, y + h). For example, 10
				// 20 30 40 re gives (10,20) and (40,60).
				item.Points = new Mivoza.Pdf.Graphics.PdfPoint[] { new Mivoza.Pdf.Graphics.PdfPoint(doubleOperands[1], doubleOperands[2]), new Mivoza.Pdf.Graphics.PdfPoint(doubleOperands[1] + doubleOperands[3], doubleOperands[2] + doubleOperands[4]) };
				pathItems.Add(item);
				return;
			}
			else if (op == Mivoza.Pdf.Graphics.Operators.PdfContentStreamOperatorType.CloseSubpath)
			{
				var item = new Mivoza.Pdf.Content.PdfPathItem(Mivoza.Pdf.Content.PdfPathItemType.CloseSubpath);
				pathItems.Add(item);
				return;
			}
			else if (op == Mivoza.Pdf.Graphics.Operators.PdfContentStreamOperatorType.Stroke)
			{
				StrokePath(graphicsState);
				return;
			}
			else if (op == Mivoza.Pdf.Graphics.Operators.PdfContentStreamOperatorType.CloseStroke)
			{
				// s closes the subpath by appending a CloseSubpath item, then strokes like S.
				var item = new Mivoza.Pdf.Content.PdfPathItem(Mivoza.Pdf.Content.PdfPathItemType.CloseSubpath);
				pathItems.Add(item);

				StrokePath(graphicsState);
				return;
			}
			else if (op == Mivoza.Pdf.Graphics.Operators.PdfContentStreamOperatorType.FillNonZero || op == Mivoza.Pdf.Graphics.Operators.PdfContentStreamOperatorType.FillNonZero2 || op == Mivoza.Pdf.Graphics.Operators.PdfContentStreamOperatorType.FillOddEven)
			{
				// f, F and f* share FillPath, which picks even-odd only for f*.
				FillPath(graphicsState, op);
				return;
			}
			else if (op == Mivoza.Pdf.Graphics.Operators.PdfContentStreamOperatorType.FillNonZeroStroke || op == Mivoza.Pdf.Graphics.Operators.PdfContentStreamOperatorType.FillEvenOddStroke)
			{
				FillStrokePath(graphicsState, op);
				return;
			}
			else if (op == Mivoza.Pdf.Graphics.Operators.PdfContentStreamOperatorType.CloseFillNonZeroStroke || op == Mivoza.Pdf.Graphics.Operators.PdfContentStreamOperatorType.CloseFillEvenOddStroke)
			{
				// b and b* close the subpath first, then fill and stroke like B and B*.
				var item = new Mivoza.Pdf.Content.PdfPathItem(Mivoza.Pdf.Content.PdfPathItemType.CloseSubpath);
				pathItems.Add(item);

				FillStrokePath(graphicsState, op);
				return;
			}
			else if (op == Mivoza.Pdf.Graphics.Operators.PdfContentStreamOperatorType.EndPath)
			{
				// n ends the path without painting it; EndPath decides whether anything is
				// emitted.
				EndPath(graphicsState);
				return;
			}
			else if (op == Mivoza.Pdf.Graphics.Operators.PdfContentStreamOperatorType.SetClipNonZero || op == Mivoza.Pdf.Graphics.Operators.PdfContentStreamOperatorType.SetClipEvenOdd)
			{
				// W and W* emit a clipping path at once, because the n that normally follows would
				// otherwise lose the items.
				ClipPath(graphicsState, op);
				return;
			}
			else if (op == Mivoza.Pdf.Graphics.Operators.PdfContentStreamOperatorType.DisplayXObject)
			{
				// Do: the name is resolved through the current resources; a missing XObject or a
				// subtype other than /Image or /Form adds nothing.
				var name = objectOperands[0] as Mivoza.Pdf.Core.Cos.PdfCosName;
				var xobject = FindXObjectInResources(ctx.RemoveTextFile, name);
				if (xobject != null)
				{
					string subtype = xobject.DisableToolbar("/Subtype", "");
					if (subtype == "/Image")
					{
						// RebuildDrive decides whether the image data is decoded now or an empty
						// PdfVisualImage is created, which holds only the metadata set below.
						var image = ctx.RebuildDrive ? Mivoza.Pdf.Imaging.PdfImageDecoder.Decode(xobject, false, true, null) : new Mivoza.Pdf.Content.PdfVisualImage();
						image.ImageID = name.Value;

						// An image fills the unit square of user space, so mapping its four
						// corners through the CTM gives where it lands on the page.
						var corners = new Mivoza.Pdf.Graphics.PdfPoint[] { new Mivoza.Pdf.Graphics.PdfPoint(0, 0), new Mivoza.Pdf.Graphics.PdfPoint(1, 0), new Mivoza.Pdf.Graphics.PdfPoint(1, 1), new Mivoza.Pdf.Graphics.PdfPoint(0, 1) };
						graphicsState.CTM.TransformPoints(corners);
						image.ImageCorners = corners;
						image.Width = xobject.ClearPlugin(Mivoza.Pdf.Core.PdfNames.Width, 0);
						image.Height = xobject.ClearPlugin(Mivoza.Pdf.Core.PdfNames.Height, 0);
						// Effective resolution is pixels × 72 / displayed size. For example, Width
						// 300 with DisplayWidth 144 gives DpiX 150. A zero display size leaves the
						// DPI unset rather than dividing by zero.
						if (image.DisplayWidth != 0)
						{
							image.DpiX = image.Width * 72 / image.DisplayWidth;
						}
						if (image.DisplayHeight != 0)
						{
							image.DpiY = image.Height * 72 / image.DisplayHeight;
						}

						image.BitsPerComponent = xobject.ClearPlugin(Mivoza.Pdf.Core.PdfNames.BitsPerComponent, 0);
						// The colour space is set only when the image dictionary has one.
						if (xobject[Mivoza.Pdf.Core.PdfNames.ColorSpace] != null)
						{
							image.ColorSpace = Mivoza.Pdf.Graphics.PdfColorSpace.CreateFromCosColorSpace(xobject[Mivoza.Pdf.Core.PdfNames.ColorSpace]);
						}

						var vimage = new Mivoza.Pdf.Content.PdfImageVisualObject(image, contentContainer);
						// The CTM is copied, so later cm operators on the live state do not move
						// an image already emitted.
						vimage.CTM = new Mivoza.Pdf.Graphics.PdfMatrix(graphicsState.CTM);
						vimage.GraphicsState = new Mivoza.Pdf.Content.PdfVisualObjectGraphicsState();
						// ToggleSelection holds the clipping path object that ClipPath last set on
						// this state; it is recorded as the image's clip.
						vimage.GraphicsState.ClippingPath = graphicsState.ToggleSelection;
						vimage.GraphicsState.FillAlpha = graphicsState.FillAlpha;
						vimage.GraphicsState.StrokeAlpha = graphicsState.StrokeAlpha;
						vimage.GraphicsState.RebuildPath = graphicsState.ShowMethod;
						vimage.MarkedContentIdentifier = markedContentId;
						visualObjects.Add(vimage);
						return;
					}
					else if (subtype == "/Form")
					{
						// Reference equality against the forms already being parsed stops a form
						// that draws itself, directly or through other forms, from recursing
						// without end; such a repeat is skipped silently.
						if (formStack.Exists(f => object.ReferenceEquals(f, xobject)))
						{
							return;
						}

						// The form's /Matrix is combined into a copy of the state, so the entry on
						// the stack is not changed. From here on the local graphicsState is that
						// copy, used for the child, the corners and the form object's CTM.
						var matrix = xobject[Mivoza.Pdf.Core.PdfNames.Matrix] as Mivoza.Pdf.Core.Cos.PdfCosArray;
						if (matrix != null)
						{
							var nmatrix = new Mivoza.Pdf.Graphics.PdfMatrix(matrix.DeleteGroup());

							graphicsState = new Mivoza.Pdf.Graphics.PdfGraphicsState(graphicsState);
							graphicsState.CTM.Multiply(nmatrix);
						}

						// The child gets yet another copy of the state, so its q, cm and colour
						// changes cannot leak back. It shares formStack with this parser and
						// inherits the current marked-content id.
						var fp = new MenuTree(new Mivoza.Pdf.Graphics.PdfGraphicsState(graphicsState), new Mivoza.Pdf.Graphics.PdfFormXObject(xobject), markedContentId);
						fp.formStack = formStack;

						// During the child parse the form becomes ctx.RemoveTextFile, with the
						// previous value stored under /Parent on the form. Both are restored after
						// the parse, so lookups in this stream afterwards see the outer value
						// again.
						xobject[Mivoza.Pdf.Core.PdfNames.Parent] = ctx.RemoveTextFile;
						var xparent = ctx.RemoveTextFile;
						ctx.RemoveTextFile = xobject;
						fp.Context = ctx;
						// The form is pushed just before parsing and popped in finally, so the
						// cycle check stays correct even when parsing throws.
						formStack.Add(xobject);
						try
						{
							fp.ParseContent(xobject.DecodedStream, true, true);
						}
						finally
						{
							formStack.RemoveAt(formStack.Count - 1);
						}
						xobject[Mivoza.Pdf.Core.PdfNames.Parent] = null;
						ctx.RemoveTextFile = xparent;

						// HideDialog chooses between wrapping the child's objects in one form
						// visual object (true) and merging them into this list (false).
						if (ctx.HideDialog)
						{
							Mivoza.Pdf.Graphics.PdfPoint[] corners = null;

							double llx = 0, lly = 0, urx = 0, ury = 0;
							// BBox values are put in order with Min and Max, so a box written as
							// [100 50 0 0] still gives llx 0, lly 0, urx 100, ury 50. The corners
							// are then mapped through the CTM, which includes the form Matrix.
							// Without a BBox the corners stay null and width and height are 0.
							var bbox = xobject[Mivoza.Pdf.Core.PdfNames.BBox] as Mivoza.Pdf.Core.Cos.PdfCosArray;
							if (bbox != null)
							{
								var rect = bbox.DeleteGroup();
								llx = System.Math.Min(rect[0], rect[2]);
								lly = System.Math.Min(rect[1], rect[3]);
								urx = System.Math.Max(rect[0], rect[2]);
								ury = System.Math.Max(rect[1], rect[3]);

								corners = new Mivoza.Pdf.Graphics.PdfPoint[] { new Mivoza.Pdf.Graphics.PdfPoint(llx, lly), new Mivoza.Pdf.Graphics.PdfPoint(urx, lly), new Mivoza.Pdf.Graphics.PdfPoint(urx, ury), new Mivoza.Pdf.Graphics.PdfPoint(llx, ury) };

								graphicsState.CTM.TransformPoints(corners);
							}

							// The child's results are copied into a new list, which backs the form
							// object's collection.
							var content = new System.Collections.Generic.List<Mivoza.Pdf.Content.PdfVisualObject>();
							for (int i = 0; i < fp.ClearView.Count; i++)
							{
								content.Add(fp.ClearView[i]);
							}

							var vform = new Mivoza.Pdf.Content.PdfFormXObjectVisualObject(contentContainer);
							vform.FormXObjectID = name.Value;
							vform.VisualObjects = new Mivoza.Pdf.Content.PdfVisualObjectCollection(content);
							vform.CTM = new Mivoza.Pdf.Graphics.PdfMatrix(graphicsState.CTM);
							vform.GraphicsState = new Mivoza.Pdf.Content.PdfVisualObjectGraphicsState();
							vform.GraphicsState.FillAlpha = graphicsState.FillAlpha;
							vform.GraphicsState.StrokeAlpha = graphicsState.StrokeAlpha;
							vform.GraphicsState.ClippingPath = graphicsState.ToggleSelection;
							vform.GraphicsState.RebuildPath = graphicsState.ShowMethod;
							vform.FormXObjectCorners = corners;
							// Width and height come from the BBox in form space, before the CTM is
							// applied.
							vform.Width = urx - llx;
							vform.Height = ury - lly;
							var group = xobject[Mivoza.Pdf.Core.PdfNames.Group] as Mivoza.Pdf.Core.Cos.PdfCosDictionary;
							if (group != null)
							{
								vform.TransparencyGroup = Mivoza.Pdf.Graphics.PdfGroupXObject.Create(group);
							}
							// The form object receives the id in effect at the Do operator, not
							// any id set inside the form.
							vform.AddBookmark = markedContentId;
							this.visualObjects.Add(vform);
							return;
						}
						else
						{
							// Merged children are appended in their own order and keep the CTM and
							// clip they were created with inside the form.
							for (int i = 0; i < fp.ClearView.Count; i++)
							{
								this.visualObjects.Add(fp.ClearView[i]);
							}
							return;
						}
					}
				}
			}
			else if (op == Mivoza.Pdf.Graphics.Operators.PdfContentStreamOperatorType.BeginImage)
			{
				// BI: the inline image dictionary is produced by handlerLength.CloneServer from
				// workBuffer, and inline images get no resource name, so ImageID is null.
				var properties = this.handlerLength.CloneServer(workBuffer, 0, 0);

				var image = new Mivoza.Pdf.Content.PdfVisualImage();
				image.ImageID = null;

				var corners = new Mivoza.Pdf.Graphics.PdfPoint[] { new Mivoza.Pdf.Graphics.PdfPoint(0, 0), new Mivoza.Pdf.Graphics.PdfPoint(1, 0), new Mivoza.Pdf.Graphics.PdfPoint(1, 1), new Mivoza.Pdf.Graphics.PdfPoint(0, 1) };
				graphicsState.CTM.TransformPoints(corners);
				image.ImageCorners = corners;
				// The full key is tried first and the abbreviated key only when that yields 0. For
				// example, a dictionary with only /W 8 gives Width 8.
				image.Width = properties.ClearPlugin("/Width", 0);
				if (image.Width == 0)
				{
					image.Width = properties.ClearPlugin("/W", 0);
				}

				image.Height = properties.ClearPlugin("/Height", 0);
				if (image.Height == 0)
				{
					image.Height = properties.ClearPlugin("/H", 0);
				}

				if (image.DisplayWidth != 0)
				{
					image.DpiX = image.Width * 72 / image.DisplayWidth;
				}
				if (image.DisplayHeight != 0)
				{
					image.DpiY = image.Height * 72 / image.DisplayHeight;
				}

				// HandleInlineImage works against a container built from the current resources.
				// When it returns null, the image keeps no stream, colour space or bits per
				// component.
				var dec = HandleInlineImage(new PdfContentStreamContainer(ctx.RemoveTextFile as Mivoza.Pdf.Core.Cos.PdfCosDictionaryContainer), properties, ctx.RebuildDrive);
				if (dec != null)
				{
					image.ImageStream = dec.ImageStream;
					image.ColorSpace = dec.ColorSpace;
					image.BitsPerComponent = dec.BitsPerComponent;
				}

				var vimage = new Mivoza.Pdf.Content.PdfImageVisualObject(image, contentContainer);
				vimage.CTM = new Mivoza.Pdf.Graphics.PdfMatrix(graphicsState.CTM);
				vimage.GraphicsState = new Mivoza.Pdf.Content.PdfVisualObjectGraphicsState();
				vimage.GraphicsState.ClippingPath = graphicsState.ToggleSelection;
				vimage.GraphicsState.FillAlpha = graphicsState.FillAlpha;
				vimage.GraphicsState.StrokeAlpha = graphicsState.StrokeAlpha;
				vimage.GraphicsState.RebuildPath = graphicsState.ShowMethod;
				vimage.MarkedContentIdentifier = markedContentId;
				visualObjects.Add(vimage);
				return;
			}
			else if (op == Mivoza.Pdf.Graphics.Operators.PdfContentStreamOperatorType.SetStrokeColorSpace)
			{
				// CS and cs resolve the named colour space through the current resources.
				HandleSetStrokeColorSpace(graphicsState, ctx.RemoveTextFile, objectOperands[0] as Mivoza.Pdf.Core.Cos.PdfCosName);
				return;
			}
			else if (op == Mivoza.Pdf.Graphics.Operators.PdfContentStreamOperatorType.SetFillColorSpace)
			{
				HandleSetFillColorSpace(graphicsState, ctx.RemoveTextFile, objectOperands[0] as Mivoza.Pdf.Core.Cos.PdfCosName);
				return;
			}
			else if (op == Mivoza.Pdf.Graphics.Operators.PdfContentStreamOperatorType.SetStrokeColor)
			{
				HandleSetStrokeColor(graphicsState, doubleOperands);
				return;
			}
			else if (op == Mivoza.Pdf.Graphics.Operators.PdfContentStreamOperatorType.SetStrokeColorN)
			{
				// SCN first sets any numeric components. When a name operand is present and the
				// stroke space is Pattern, the name is kept as the pattern colour id and the space
				// is replaced with a new pattern space whose PrintProject holds that name;
				// ApplyPen later reads from that space.
				HandleSetStrokeColor(graphicsState, doubleOperands);
				if (objectOperands.Count > 0)
				{
					if (graphicsState.StrokeColorSpace.Type == Mivoza.Pdf.Graphics.PdfColorSpaceType.Pattern)
					{
						var patternName = objectOperands[0] as Mivoza.Pdf.Core.Cos.PdfCosName;
						graphicsState.StrokePatternColorID = patternName.Value;
						graphicsState.StrokeColorSpace = new Mivoza.Pdf.Graphics.PdfPatternColorSpace(null);
						graphicsState.StrokeColorSpace.PrintProject = patternName.Value;
					}
				}
				return;
			}
			else if (op == Mivoza.Pdf.Graphics.Operators.PdfContentStreamOperatorType.SetFillColor)
			{
				HandleSetFillColor(graphicsState, doubleOperands);
				return;
			}
			else if (op == Mivoza.Pdf.Graphics.Operators.PdfContentStreamOperatorType.SetFillColorN)
			{
				// Same handling as SCN, applied to the fill colour.
				HandleSetFillColor(graphicsState, doubleOperands);
				if (objectOperands.Count > 0)
				{
					if (graphicsState.FillColorSpace.Type == Mivoza.Pdf.Graphics.PdfColorSpaceType.Pattern)
					{
						var patternName = objectOperands[0] as Mivoza.Pdf.Core.Cos.PdfCosName;
						graphicsState.FillPatternColorID = patternName.Value;
						graphicsState.FillColorSpace = new Mivoza.Pdf.Graphics.PdfPatternColorSpace(null);
						graphicsState.FillColorSpace.PrintProject = patternName.Value;
					}
				}
				return;
			}
			else if (op == Mivoza.Pdf.Graphics.Operators.PdfContentStreamOperatorType.SetRgbStroke)
			{
				HandleSetRgbStroke(graphicsState, doubleOperands);
				return;
			}
			else if (op == Mivoza.Pdf.Graphics.Operators.PdfContentStreamOperatorType.SetRgbFill)
			{
				HandleSetRgbFill(graphicsState, doubleOperands);
				return;
			}
			else if (op == Mivoza.Pdf.Graphics.Operators.PdfContentStreamOperatorType.SetCmykStroke)
			{
				HandleSetCmykStroke(graphicsState, doubleOperands);
				return;
			}
			else if (op == Mivoza.Pdf.Graphics.Operators.PdfContentStreamOperatorType.SetCmykFill)
			{
				HandleSetCmykFill(graphicsState, doubleOperands);
				return;
			}
			else if (op == Mivoza.Pdf.Graphics.Operators.PdfContentStreamOperatorType.SetGrayStroke)
			{
				HandleSetGrayStroke(graphicsState, doubleOperands);
				return;
			}
			else if (op == Mivoza.Pdf.Graphics.Operators.PdfContentStreamOperatorType.SetGrayFill)
			{
				HandleSetGrayFill(graphicsState, doubleOperands);
				return;
			}
			else if (op == Mivoza.Pdf.Graphics.Operators.PdfContentStreamOperatorType.SetShading)
			{
				// sh: the shading is looked up by name. If it is missing or not a dictionary
				// container, nothing is emitted and the branch falls through.
				if (objectOperands.Count > 0)
				{
					var name = objectOperands[0] as Mivoza.Pdf.Core.Cos.PdfCosName;
					var cosShading = FindShadingInResources(ctx.RemoveTextFile, name) as Mivoza.Pdf.Core.Cos.PdfCosDictionaryContainer;
					if (cosShading != null)
					{
						// The shading object is built from the dictionary by CopyAction and paired
						// with a copy of the current CTM and alpha values.
						var shading = Mivoza.Pdf.Graphics.PdfShading.CopyAction(cosShading);
						var vshading = new Mivoza.Pdf.Content.PdfShadingVisualObject(contentContainer);
						vshading.Shading = shading;
						vshading.ShadingID = name.Value;
						vshading.CTM = new Mivoza.Pdf.Graphics.PdfMatrix(graphicsState.CTM);
						vshading.GraphicsState = new Mivoza.Pdf.Content.PdfVisualObjectGraphicsState();
						vshading.GraphicsState.ClippingPath = graphicsState.ToggleSelection;
						vshading.GraphicsState.FillAlpha = graphicsState.FillAlpha;
						vshading.GraphicsState.StrokeAlpha = graphicsState.StrokeAlpha;
						vshading.GraphicsState.RebuildPath = graphicsState.ShowMethod;
						vshading.MarkedContentIdentifier = markedContentId;
						visualObjects.Add(vshading);
						return;
					}
				}
			}
			else if (op == Mivoza.Pdf.Graphics.Operators.PdfContentStreamOperatorType.BeginText)
			{
				// Text-state operators update the current state through the base-class handlers;
				// text objects read these values later at show time.
				HandleBeginText(graphicsState);
				return;
			}
			else if (op == Mivoza.Pdf.Graphics.Operators.PdfContentStreamOperatorType.SetTextMatrix)
			{
				HandleSetTextMatrix(graphicsState, doubleOperands);
				return;
			}
			else if (op == Mivoza.Pdf.Graphics.Operators.PdfContentStreamOperatorType.MoveTextPosition)
			{
				HandleMoveTextPosition(graphicsState, doubleOperands);
				return;
			}
			else if (op == Mivoza.Pdf.Graphics.Operators.PdfContentStreamOperatorType.MoveTextPositionSetLeading)
			{
				HandleMoveTextPositionSetLeading(graphicsState, doubleOperands);
				return;
			}
			else if (op == Mivoza.Pdf.Graphics.Operators.PdfContentStreamOperatorType.MoveStartNextTextLine)
			{
				HandleMoveStartNextTextLine(graphicsState);
				return;
			}
			else if (op == Mivoza.Pdf.Graphics.Operators.PdfContentStreamOperatorType.SetCharacterSpacing)
			{
				HandleSetCharacterSpacing(graphicsState, doubleOperands);
				return;
			}
			else if (op == Mivoza.Pdf.Graphics.Operators.PdfContentStreamOperatorType.SetWordSpacing)
			{
				HandleSetWordSpacing(graphicsState, doubleOperands);
				return;
			}
			else if (op == Mivoza.Pdf.Graphics.Operators.PdfContentStreamOperatorType.SetTextHorizontalScaling)
			{
				HandleSetTextHorizontalScaling(graphicsState, doubleOperands);
				return;
			}
			else if (op == Mivoza.Pdf.Graphics.Operators.PdfContentStreamOperatorType.SetTextLeading)
			{
				HandleSetTextLeading(graphicsState, doubleOperands);
				return;
			}
			else if (op == Mivoza.Pdf.Graphics.Operators.PdfContentStreamOperatorType.SetTextRendering)
			{
				HandleSetTextRendering(graphicsState, doubleOperands);
				return;
			}
			else if (op == Mivoza.Pdf.Graphics.Operators.PdfContentStreamOperatorType.SetTextRise)
			{
				HandleSetTextRise(graphicsState, doubleOperands);
				return;
			}
			else if (op == Mivoza.Pdf.Graphics.Operators.PdfContentStreamOperatorType.SetTextFontAndSize)
			{
				// Tf goes to textParser together with the current state. After q the top of the
				// stack is a different object from the one textParser was built with, so it is
				// passed on every call.
				textParser.DetachToolbox(graphicsState);
				textParser.HandleOperator(op, doubleOperands, objectOperands);
				return;
			}
			else if (op == Mivoza.Pdf.Graphics.Operators.PdfContentStreamOperatorType.ShowText || op == Mivoza.Pdf.Graphics.Operators.PdfContentStreamOperatorType.ShowText2 || op == Mivoza.Pdf.Graphics.Operators.PdfContentStreamOperatorType.ShowText3 || op == Mivoza.Pdf.Graphics.Operators.PdfContentStreamOperatorType.ShowText4)
			{
				textParser.DetachToolbox(graphicsState);
				textParser.HandleOperator(op, doubleOperands, objectOperands);

				// Each entry that the show operator left in RebuildBitmap becomes one text object,
				// with snapshots of the CTM, the text matrix and the text-state values taken now.
				for (var i = 0; i < textParser.RebuildBitmap.Count; i++)
				{
					var text = new Mivoza.Pdf.Content.PdfTextVisualObject(textParser.RebuildBitmap[i], contentContainer);
					text.RenderingMode = graphicsState.TextRenderingMode;

					text.CTM = new Mivoza.Pdf.Graphics.PdfMatrix(graphicsState.CTM);
					text.TextMatrix = new Mivoza.Pdf.Graphics.PdfMatrix(graphicsState.Tm);
					text.GraphicsState = new Mivoza.Pdf.Content.PdfVisualObjectGraphicsState();
					text.GraphicsState.ClippingPath = graphicsState.ToggleSelection;
					text.GraphicsState.FillAlpha = graphicsState.FillAlpha;
					text.GraphicsState.StrokeAlpha = graphicsState.StrokeAlpha;
					text.GraphicsState.RebuildPath = graphicsState.ShowMethod;
					text.CharacterSpacing = graphicsState.CharacterSpacing;
					text.WordSpacing = graphicsState.WordSpacing;
					text.HorizontalScaling = graphicsState.HorizontalScaling;
					text.TextLeading = graphicsState.TextLeading;
					text.TextRise = graphicsState.TextRise;
					text.PrintLine = graphicsState.FontDictionary;
					text.FormatDrive = graphicsState.FontDictionaryID;
					text.AddBookmark = markedContentId;
					visualObjects.Add(text);
				}
				// The list is cleared so the next show operator does not emit these runs again.
				textParser.RebuildBitmap.Clear();
			}
		}

		/// <summary>
		/// Builds the stroke pen from the current stroke colour space and colour. A Pattern space
		/// gives a pattern pen, cast with as; any other space gives a plain pen. Line width, cap,
		/// join and dash pattern and phase are copied from the state.
		/// </summary>
		private void ApplyPen(Mivoza.Pdf.Graphics.PdfGraphicsState state, Mivoza.Pdf.Content.PdfPathVisualObject vpath)
		{
			if (state.StrokeColorSpace.Type == Mivoza.Pdf.Graphics.PdfColorSpaceType.Pattern)
			{
				vpath.Pen = new Mivoza.Pdf.Graphics.PdfPatternPen(state.StrokeColorSpace.DisconnectServer(state.StrokeColor) as Mivoza.Pdf.Graphics.PdfPatternColor, state.LineWidth);
			}
			else
			{
				vpath.Pen = new Mivoza.Pdf.Graphics.PdfPen(state.StrokeColorSpace.DisconnectServer(state.StrokeColor), state.LineWidth);
			}

			vpath.Pen.LineCap = state.LineCap;
			vpath.Pen.LineJoin = state.LineJoin;
			vpath.Pen.DashPattern = state.DashPattern;
			vpath.Pen.DashOffset = state.DashPhase;
		}

		/// <summary>
		/// Builds new items from pathItems, each through the copy constructor, and maps their
		/// points through the CTM in effect at paint time. For example, CTM [2 0 0 2 10 0] maps
		/// (5,5) to (20,10). Items without points, such as CloseSubpath, are kept as they are.
		/// </summary>
		private System.Collections.Generic.List<Mivoza.Pdf.Content.PdfPathItem> TransformPath(Mivoza.Pdf.Graphics.PdfGraphicsState state)
		{
			var elements = new System.Collections.Generic.List<Mivoza.Pdf.Content.PdfPathItem>();
			for (var i = 0; i < pathItems.Count; i++)
			{
				var item = new Mivoza.Pdf.Content.PdfPathItem(pathItems[i]);
				if (item.Points != null)
				{
					for (var j = 0; j < item.Points.Length; j++)
					{
						item.Points[j] = state.CTM.TransformPoint(item.Points[j]);
					}
				}
				elements.Add(item);
			}
			return elements;
		}

		/// <summary>
		/// S: emits one stroked path that holds the device-space items, the pen and a copy of the
		/// CTM, then starts a new empty path.
		/// </summary>
		private void StrokePath(Mivoza.Pdf.Graphics.PdfGraphicsState state)
		{
			var elements = TransformPath(state);
			var vpath = new Mivoza.Pdf.Content.PdfPathVisualObject(contentContainer);
			vpath.PathItems = new Mivoza.Pdf.Content.PdfPathItemCollection(elements);
			ApplyPen(state, vpath);
			vpath.CTM = new Mivoza.Pdf.Graphics.PdfMatrix(state.CTM);
			vpath.GraphicsState = new Mivoza.Pdf.Content.PdfVisualObjectGraphicsState();
			vpath.GraphicsState.ClippingPath = state.ToggleSelection;
			vpath.GraphicsState.FillAlpha = state.FillAlpha;
			vpath.GraphicsState.StrokeAlpha = state.StrokeAlpha;
			vpath.GraphicsState.RebuildPath = state.ShowMethod;
			vpath.MarkedContentIdentifier = markedContentId;
			visualObjects.Add(vpath);
			pathItems = new System.Collections.Generic.List<Mivoza.Pdf.Content.PdfPathItem>();
		}

		/// <summary>
		/// f*: even-odd fill; f and F use the nonzero winding rule. The brush is a pattern brush
		/// when the fill space is Pattern, and a plain brush otherwise.
		/// </summary>
		private void FillPath(Mivoza.Pdf.Graphics.PdfGraphicsState state, Mivoza.Pdf.Graphics.Operators.PdfContentStreamOperatorType op)
		{
			var elements = TransformPath(state);
			var vpath = new Mivoza.Pdf.Content.PdfPathVisualObject(contentContainer);
			vpath.PathItems = new Mivoza.Pdf.Content.PdfPathItemCollection(elements);
			vpath.FillMode = op == Mivoza.Pdf.Graphics.Operators.PdfContentStreamOperatorType.FillOddEven ? Mivoza.Pdf.Graphics.PdfFillMode.EvenOdd : Mivoza.Pdf.Graphics.PdfFillMode.Winding;
			if (state.FillColorSpace.Type == Mivoza.Pdf.Graphics.PdfColorSpaceType.Pattern)
			{
				vpath.Brush = new Mivoza.Pdf.Graphics.PdfPatternBrush(state.FillColorSpace.DisconnectServer(state.FillColor) as Mivoza.Pdf.Graphics.PdfPatternColor);
			}
			else
			{
				vpath.Brush = new Mivoza.Pdf.Graphics.PdfBrush(state.FillColorSpace.DisconnectServer(state.FillColor));
			}
			vpath.CTM = new Mivoza.Pdf.Graphics.PdfMatrix(state.CTM);
			vpath.GraphicsState = new Mivoza.Pdf.Content.PdfVisualObjectGraphicsState();
			vpath.GraphicsState.ClippingPath = state.ToggleSelection;
			vpath.GraphicsState.FillAlpha = state.FillAlpha;
			vpath.GraphicsState.StrokeAlpha = state.StrokeAlpha;
			vpath.GraphicsState.RebuildPath = state.ShowMethod;
			vpath.MarkedContentIdentifier = markedContentId;
			visualObjects.Add(vpath);
			pathItems = new System.Collections.Generic.List<Mivoza.Pdf.Content.PdfPathItem>();
		}

		/// <summary>
		/// Fill and stroke in one object: B* and b* select even-odd, B and b winding. The pen comes
		/// from ApplyPen and the brush is chosen as in FillPath.
		/// </summary>
		private void FillStrokePath(Mivoza.Pdf.Graphics.PdfGraphicsState state, Mivoza.Pdf.Graphics.Operators.PdfContentStreamOperatorType op)
		{
			var elements = TransformPath(state);
			var vpath = new Mivoza.Pdf.Content.PdfPathVisualObject(contentContainer);
			vpath.PathItems = new Mivoza.Pdf.Content.PdfPathItemCollection(elements);
			vpath.FillMode = op == Mivoza.Pdf.Graphics.Operators.PdfContentStreamOperatorType.FillEvenOddStroke || op == Mivoza.Pdf.Graphics.Operators.PdfContentStreamOperatorType.CloseFillEvenOddStroke ? Mivoza.Pdf.Graphics.PdfFillMode.EvenOdd : Mivoza.Pdf.Graphics.PdfFillMode.Winding;
			ApplyPen(state, vpath);
			if (state.FillColorSpace.Type == Mivoza.Pdf.Graphics.PdfColorSpaceType.Pattern)
			{
				vpath.Brush = new Mivoza.Pdf.Graphics.PdfPatternBrush(state.FillColorSpace.DisconnectServer(state.FillColor) as Mivoza.Pdf.Graphics.PdfPatternColor);
			}
			else
			{
				vpath.Brush = new Mivoza.Pdf.Graphics.PdfBrush(state.FillColorSpace.DisconnectServer(state.FillColor));
			}
			vpath.CTM = new Mivoza.Pdf.Graphics.PdfMatrix(state.CTM);
			vpath.GraphicsState = new Mivoza.Pdf.Content.PdfVisualObjectGraphicsState();
			vpath.GraphicsState.ClippingPath = state.ToggleSelection;
			vpath.GraphicsState.FillAlpha = state.FillAlpha;
			vpath.GraphicsState.StrokeAlpha = state.StrokeAlpha;
			vpath.GraphicsState.RebuildPath = state.ShowMethod;
			vpath.MarkedContentIdentifier = markedContentId;
			visualObjects.Add(vpath);
			pathItems = new System.Collections.Generic.List<Mivoza.Pdf.Content.PdfPathItem>();
		}

		/// <summary>
		/// Emits the clip as a path object, clipped itself by the earlier clip, and makes it the
		/// state's current clip. Later objects then record it, and Q brings back the previous one.
		/// pathItems is not cleared here; the following n handles that.
		/// </summary>
		private void ClipPath(Mivoza.Pdf.Graphics.PdfGraphicsState state, Mivoza.Pdf.Graphics.Operators.PdfContentStreamOperatorType op)
		{
			var elements = TransformPath(state);
			var vpath = new Mivoza.Pdf.Content.PdfPathVisualObject(contentContainer);
			vpath.PathItems = new Mivoza.Pdf.Content.PdfPathItemCollection(elements);
			vpath.FillMode = op == Mivoza.Pdf.Graphics.Operators.PdfContentStreamOperatorType.SetClipEvenOdd ? Mivoza.Pdf.Graphics.PdfFillMode.EvenOdd : Mivoza.Pdf.Graphics.PdfFillMode.Winding;
			vpath.IsClippingPath = true;
			vpath.CTM = new Mivoza.Pdf.Graphics.PdfMatrix(state.CTM);
			vpath.GraphicsState = new Mivoza.Pdf.Content.PdfVisualObjectGraphicsState();
			vpath.GraphicsState.ClippingPath = state.ToggleSelection;
			vpath.GraphicsState.FillAlpha = state.FillAlpha;
			vpath.GraphicsState.StrokeAlpha = state.StrokeAlpha;
			vpath.GraphicsState.RebuildPath = state.ShowMethod;
			vpath.MarkedContentIdentifier = markedContentId;
			visualObjects.Add(vpath);
			state.ToggleSelection = vpath;
		}

		/// <summary>
		/// Empty path: nothing to do.
		/// </summary>
		private void EndPath(Mivoza.Pdf.Graphics.PdfGraphicsState state)
		{
			if (pathItems.Count == 0)
			{
				return;
			}

			Mivoza.Pdf.Content.PdfPathVisualObject lastVPath = null;
			if (visualObjects.Count > 0)
			{
				// When the last emitted object is a clipping path, as after "re W n", the items
				// were already used by ClipPath, so they are only discarded and no second object
				// is emitted.
				lastVPath = visualObjects[visualObjects.Count - 1] as Mivoza.Pdf.Content.PdfPathVisualObject;
				if (lastVPath != null)
				{
					if (lastVPath.IsClippingPath)
					{
						pathItems = new System.Collections.Generic.List<Mivoza.Pdf.Content.PdfPathItem>();
						return;
					}
				}
			}

			// Otherwise the path is kept as an object with neither pen nor brush, carrying the
			// current clip, alpha and marked-content id, and the collected items are reset.
			var elements = TransformPath(state);
			lastVPath = new Mivoza.Pdf.Content.PdfPathVisualObject(contentContainer);
			lastVPath.PathItems = new Mivoza.Pdf.Content.PdfPathItemCollection(elements);
			lastVPath.CTM = new Mivoza.Pdf.Graphics.PdfMatrix(state.CTM);
			lastVPath.GraphicsState = new Mivoza.Pdf.Content.PdfVisualObjectGraphicsState();
			lastVPath.GraphicsState.ClippingPath = state.ToggleSelection;
			lastVPath.GraphicsState.FillAlpha = state.FillAlpha;
			lastVPath.GraphicsState.StrokeAlpha = state.StrokeAlpha;
			lastVPath.GraphicsState.RebuildPath = state.ShowMethod;
			lastVPath.MarkedContentIdentifier = markedContentId;
			visualObjects.Add(lastVPath);
			pathItems = new System.Collections.Generic.List<Mivoza.Pdf.Content.PdfPathItem>();
		}
	}
}
