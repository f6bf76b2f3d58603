using Mivoza.Pdf.Content;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Graphics.Fonts;
using Mivoza.Pdf.Graphics.OptionalContent;
using Mivoza.Pdf.Graphics.Operators;
using Mivoza.Pdf.Imaging;
using System;
using System.Collections.Generic;

namespace Mivoza.Pdf.NetStandard
{
	/// <summary>
	/// Turns one content stream into a flat list of visual objects. Form XObjects are parsed by a
	/// child instance that shares this one's form stack and resource context.
	/// </summary>
	internal class VisualObjectParser : PdfContentParser
	{
		/// <summary>
		/// Stack of optional-content groups, one entry per open marked-content section. The bottom
		/// entry is the group passed in by the constructor and may be null.
		/// </summary>
		private Stack<PdfOptionalContentGroup> optionalContentGroups;

		private TextFragmentExtractionParser textParser;

		/// <summary>
		/// Path items collected since the last painting, clipping or end-path operator. They are
		/// held in user space and turned into device space only when a visual object is built.
		/// </summary>
		private List<PdfPathItem> pendingPathItems;

		private List<PdfVisualObject> visualObjects;

		/// <summary>
		/// Marked-content id stamped on every object emitted. -1 means no id is active.
		/// </summary>
		private int markedContentId;

		/// <summary>
		/// Depth of marked-content nesting counted from the section that set the id. When it drops
		/// back to zero, the id is reset to -1.
		/// </summary>
		private int markedContentDepth;

		/// <summary>
		/// Forms currently being parsed, shared by reference with every nested parser. It lets a
		/// form that draws itself, directly or through others, be skipped instead of recursing
		/// without end.
		/// </summary>
		private List<PdfCosStream> formStack;

		/// <summary>
		/// Group of the innermost open marked-content section, or null when the stack is empty.
		/// </summary>
		internal PdfOptionalContentGroup CurrentOptionalContentGroup
		{
			get
			{
				PdfOptionalContentGroup result = null;
				if (optionalContentGroups.Count > 0)
				{
					result = optionalContentGroups.Peek();
				}
				return result;
			}
		}

		internal List<PdfVisualObject> VisualObjects
		{
			get
			{
				return visualObjects;
			}
		}

		internal VisualObjectParser(PdfContentStreamContainer lastVariable, int valuesPosition)
			: this(new PdfGraphicsState(), lastVariable, valuesPosition, null)
		{
		}

		/// <summary>
		/// The marked-content id and optional-content group are inherited from the caller. This
		/// lets a nested form tag its objects with the id and layer in force where it was drawn.
		/// </summary>
		internal VisualObjectParser(PdfGraphicsState lastVariable, PdfContentStreamContainer valuesPosition, int variableCache, PdfOptionalContentGroup variableLength)
			: base(valuesPosition, lastVariable)
		{
			visualObjects = new List<PdfVisualObject>();
			textParser = new TextFragmentExtractionParser(valuesPosition, lastVariable, variableCache);
			pendingPathItems = new List<PdfPathItem>();
			markedContentId = variableCache;
			markedContentDepth = (variableCache != -1) ? 1 : 0;
			optionalContentGroups = new Stack<PdfOptionalContentGroup>();
			// The inherited group sits at the bottom of the stack, so an unmatched
			// end-marked-content in the form can pop it.
			optionalContentGroups.Push(variableLength);
			formStack = new List<PdfCosStream>();
		}

		/// <summary>
		/// Compares by reference, not by content, so only the very same stream object counts as
		/// already active.
		/// </summary>
		private bool IsFormActive(PdfCosStream stream)
		{
			foreach (PdfCosStream active in formStack)
			{
				if (ReferenceEquals(active, stream))
				{
					return true;
				}
			}
			return false;
		}

		public override void HandleOperator(PdfContentStreamOperatorType op, double[] doubleOperands, List<PdfCosObject> objectOperands)
		{
			// The context is handed to the text helper on every operator, because a nested form
			// may swap the resource dictionary between calls.
			VisualExtractionResources solutionList = context as VisualExtractionResources;
			textParser.Context = solutionList;
			PdfGraphicsState pdfGraphicsState = graphicsState.Peek();
			if (op == PdfContentStreamOperatorType.BeginMarkedContentPropertyList)
			{
				bool isOptionalContent = false;
				// A section that is not optional content still pushes the group already in force,
				// so that its matching end pops cleanly.
				PdfOptionalContentGroup pdfOptionalContentGroup = CurrentOptionalContentGroup;
				if (objectOperands.Count > 0)
				{
					PdfCosName pdfCosName = objectOperands[0] as PdfCosName;
					isOptionalContent = (pdfCosName != null && pdfCosName.Value == "/OC");
				}
				if (objectOperands.Count > 1)
				{
					PdfCosDictionary pdfCosDictionary = objectOperands[1] as PdfCosDictionary;
					if (pdfCosDictionary != null)
					{
						// An MCID only takes effect when no outer id is active. Nested sections
						// keep the outermost id.
						int mcid = pdfCosDictionary.InsertDrive(PdfNames.MCID, -1);
						if (mcid != -1 && markedContentId == -1)
						{
							markedContentId = mcid;
						}
					}
					// A name as the second operand is only looked up as a layer when the tag is
					// /OC. For any other tag it is ignored.
					PdfCosName groupName = objectOperands[1] as PdfCosName;
					if (groupName != null && isOptionalContent)
					{
						string rsCode = groupName.Value;
						pdfOptionalContentGroup = contentStreamContainer.ViewAssistant(rsCode);
					}
				}
				// Depth is counted only while an id is active. A section without one, opened when
				// no id is set, leaves the counter at zero.
				if (markedContentId != -1)
				{
					markedContentDepth++;
				}
				optionalContentGroups.Push(pdfOptionalContentGroup);
			}
			else if (op == PdfContentStreamOperatorType.BeginMarkedContent)
			{
				// Plain sections only deepen the count inside an id-bearing section. This keeps
				// the id alive until its own end operator.
				if (markedContentDepth > 0)
				{
					markedContentDepth++;
				}
				optionalContentGroups.Push(CurrentOptionalContentGroup);
			}
			else if (op == PdfContentStreamOperatorType.EndMarkedContent)
			{
				if (markedContentDepth > 0)
				{
					markedContentDepth--;
				}
				// This also runs when the count was already zero, so a stray end operator clears
				// any id inherited from an outer form.
				if (markedContentDepth == 0)
				{
					markedContentId = -1;
				}
				// Guarded pop, because unbalanced end operators in a stream must not throw.
				if (optionalContentGroups.Count > 0)
				{
					optionalContentGroups.Pop();
				}
			}
			else if (op == PdfContentStreamOperatorType.SaveGraphicsState)
			{
				// Pushes a copy, so changes after q are undone by Q without touching the saved
				// state.
				graphicsState.Push(new PdfGraphicsState(pdfGraphicsState));
			}
			else if (op == PdfContentStreamOperatorType.RestoreGraphicsState)
			{
				if (graphicsState.Count > 1)
					graphicsState.Pop();
			}
			else if (op == PdfContentStreamOperatorType.SetGraphicsState)
			{
				PdfCosName stateName = objectOperands[0] as PdfCosName;
				// The resource name is recorded even when the dictionary lookup fails, so emitted
				// objects still carry the name of the state.
				pdfGraphicsState.ExtractDeployment = stateName.Value;
				PdfCosDictionary extGState = PdfContentStreamContainer.SaveEditor((context as VisualExtractionResources).Resources, PdfNames.ExtGState, stateName) as PdfCosDictionary;
				if (extGState != null)
				{
					pdfGraphicsState.FillAlpha = extGState.GetKeyValueAsNumber(PdfNames.ca, pdfGraphicsState.FillAlpha);
					pdfGraphicsState.StrokeAlpha = extGState.GetKeyValueAsNumber(PdfNames.CA, pdfGraphicsState.StrokeAlpha);
					// An unknown or malformed /BM name leaves the previous blend mode in place
					// instead of failing the parse.
					try
					{
						string keyValueAsString = extGState.GetKeyValueAsString(PdfNames.BM, "/Normal");
						// Substring(1) drops the leading slash, so "/Multiply" parses as Multiply,
						// matched case-insensitively.
						pdfGraphicsState.BlendMode = (PdfBlendMode)Enum.Parse(typeof(PdfBlendMode), keyValueAsString.Substring(1), true);
					}
					catch
					{
					}
				}
			}
			else if (op == PdfContentStreamOperatorType.ConcatenateMatrix)
			{
				HandleConcatenateMatrix(pdfGraphicsState, doubleOperands);
			}
			else if (op == PdfContentStreamOperatorType.SetLineWidth)
			{
				HandleSetLineWidth(pdfGraphicsState, doubleOperands);
			}
			else if (op == PdfContentStreamOperatorType.SetLineCap)
			{
				HandleSetLineCap(pdfGraphicsState, doubleOperands);
			}
			else if (op == PdfContentStreamOperatorType.SetLineJoin)
			{
				HandleSetLineJoin(pdfGraphicsState, doubleOperands);
			}
			else if (op == PdfContentStreamOperatorType.SetLineDashPattern)
			{
				HandleSetLineDashPattern(pdfGraphicsState, doubleOperands, objectOperands);
			}
			else if (op == PdfContentStreamOperatorType.MoveTo || op == PdfContentStreamOperatorType.LineTo)
			{
				PdfPathItem lineItem = new PdfPathItem((op == PdfContentStreamOperatorType.MoveTo) ? PdfPathItemType.MoveTo : PdfPathItemType.LineTo);
				// Operand index 0 is skipped here. The coordinates are read from indices 1 and up.
				lineItem.Points = new PdfPoint[1]
				{
					new PdfPoint(doubleOperands[1], doubleOperands[2])
				};
				pendingPathItems.Add(lineItem);
			}
			else if (op == PdfContentStreamOperatorType.CCurveTo)
			{
				PdfPathItem curveItem = new PdfPathItem(PdfPathItemType.CCurveTo);
				curveItem.Points = new PdfPoint[3]
				{
					new PdfPoint(doubleOperands[1], doubleOperands[2]),
					new PdfPoint(doubleOperands[3], doubleOperands[4]),
					new PdfPoint(doubleOperands[5], doubleOperands[6])
				};
				pendingPathItems.Add(curveItem);
			}
			else if (op == PdfContentStreamOperatorType.VCurveTo || op == PdfContentStreamOperatorType.YCurveTo)
			{
				PdfPathItem shortCurveItem = new PdfPathItem((op == PdfContentStreamOperatorType.VCurveTo) ? PdfPathItemType.VCurveTo : PdfPathItemType.YCurveTo);
				shortCurveItem.Points = new PdfPoint[2]
				{
					new PdfPoint(doubleOperands[1], doubleOperands[2]),
					new PdfPoint(doubleOperands[3], doubleOperands[4])
				};
				pendingPathItems.Add(shortCurveItem);
			}
			else if (op == PdfContentStreamOperatorType.Rectangle)
			{
				PdfPathItem rectangleItem = new PdfPathItem(PdfPathItemType.Rectangle);
				// The second point is the opposite corner. For example, x=10, y=20, w=30, h=40
				// gives (10,20) and (40,60).
				rectangleItem.Points = new PdfPoint[2]
				{
					new PdfPoint(doubleOperands[1], doubleOperands[2]),
					new PdfPoint(doubleOperands[1] + doubleOperands[3], doubleOperands[2] + doubleOperands[4])
				};
				pendingPathItems.Add(rectangleItem);
			}
			else if (op == PdfContentStreamOperatorType.CloseSubpath)
			{
				PdfPathItem closeItem = new PdfPathItem(PdfPathItemType.CloseSubpath);
				pendingPathItems.Add(closeItem);
			}
			else if (op == PdfContentStreamOperatorType.Stroke)
			{
				// Every painting helper resets the pending path, so the next path starts empty.
				EmitStrokedPath(pdfGraphicsState);
			}
			else if (op == PdfContentStreamOperatorType.CloseStroke)
			{
				PdfPathItem closeItem = new PdfPathItem(PdfPathItemType.CloseSubpath);
				pendingPathItems.Add(closeItem);
				EmitStrokedPath(pdfGraphicsState);
			}
			else if (op == PdfContentStreamOperatorType.FillNonZero || op == PdfContentStreamOperatorType.FillNonZero2 || op == PdfContentStreamOperatorType.FillOddEven)
			{
				EmitFilledPath(pdfGraphicsState, op);
			}
			else if (op == PdfContentStreamOperatorType.FillNonZeroStroke || op == PdfContentStreamOperatorType.FillEvenOddStroke)
			{
				EmitFilledAndStrokedPath(pdfGraphicsState, op);
			}
			else if (op == PdfContentStreamOperatorType.CloseFillNonZeroStroke || op == PdfContentStreamOperatorType.CloseFillEvenOddStroke)
			{
				PdfPathItem closeItem = new PdfPathItem(PdfPathItemType.CloseSubpath);
				pendingPathItems.Add(closeItem);
				EmitFilledAndStrokedPath(pdfGraphicsState, op);
			}
			else if (op == PdfContentStreamOperatorType.EndPath)
			{
				// Ends a path without painting, which matters for a clip that was just emitted.
				EndPath(pdfGraphicsState);
			}
			else if (op == PdfContentStreamOperatorType.SetClipNonZero || op == PdfContentStreamOperatorType.SetClipEvenOdd)
			{
				EmitClippingPath(pdfGraphicsState, op);
			}
			else if (op == PdfContentStreamOperatorType.DisplayXObject)
			{
				PdfCosName xObjectName = objectOperands[0] as PdfCosName;
				PdfCosStream xObjectStream = PdfContentStreamContainer.SaveEditor(solutionList.Resources, PdfNames.XObject, xObjectName) as PdfCosStream;
				if (xObjectStream != null)
				{
					string subtype = xObjectStream.SelectSolution("/Subtype", "");
					if (subtype == "/Image")
					{
						// Pixel data is decoded only when the context asks for it. Otherwise an
						// empty image carries just the metadata.
						PdfVisualImage image = solutionList.ShowServer ? PdfImageDecoder.Decode(xObjectStream, false, true, false, null) : new PdfVisualImage();
						image.ImageID = xObjectName.Value;
						// The unit square is mapped through the CTM, because an image always
						// occupies the unit square in its own space.
						PdfPoint[] corners = new PdfPoint[4]
						{
							new PdfPoint(0.0, 0.0),
							new PdfPoint(1.0, 0.0),
							new PdfPoint(1.0, 1.0),
							new PdfPoint(0.0, 1.0)
						};
						pdfGraphicsState.CTM.TransformPoints(corners);
						image.ImageCorners = corners;
						image.Width = xObjectStream.InsertDrive(PdfNames.Width, 0);
						image.Height = xObjectStream.InsertDrive(PdfNames.Height, 0);
						// DPI is pixels per inch of displayed size at 72 points per inch. For
						// example, 600 px shown over 144 pt gives 300 DPI. A zero display size is
						// skipped to avoid dividing by zero.
						if (image.DisplayWidth != 0.0)
						{
							image.DpiX = image.Width * 72 / image.DisplayWidth;
						}
						if (image.DisplayHeight != 0.0)
						{
							image.DpiY = image.Height * 72 / image.DisplayHeight;
						}
						image.BitsPerComponent = xObjectStream.InsertDrive(PdfNames.BitsPerComponent, 0);
						if (xObjectStream[PdfNames.ColorSpace] != null)
						{
							image.ColorSpace = PdfColorSpace.CreateFromCosColorSpace(xObjectStream[PdfNames.ColorSpace]);
						}
						PdfVisualObject imageObject = new PdfImageVisualObject(image, contentStreamContainer);
						imageObject.CTM = new PdfMatrix(pdfGraphicsState.CTM);
						imageObject.GraphicsState = new PdfVisualObjectGraphicsState();
						imageObject.GraphicsState.ClippingPath = pdfGraphicsState.ToggleSelection;
						imageObject.GraphicsState.FillAlpha = pdfGraphicsState.FillAlpha;
						imageObject.GraphicsState.StrokeAlpha = pdfGraphicsState.StrokeAlpha;
						imageObject.GraphicsState.SearchPartition = pdfGraphicsState.ExtractDeployment;
						imageObject.MarkedContentIdentifier = markedContentId;
						imageObject.OptionalContentGroup = CurrentOptionalContentGroup;
						visualObjects.Add(imageObject);
					}
					else if (subtype == "/Form" && !IsFormActive(xObjectStream))
					{
						PdfCosArray matrixArray = xObjectStream[PdfNames.Matrix] as PdfCosArray;
						if (matrixArray != null)
						{
							PdfMatrix matrix = new PdfMatrix(matrixArray.ReplaceContext());
							// The state is copied before the form matrix is applied, so the
							// caller's CTM stays unchanged after the form.
							pdfGraphicsState = new PdfGraphicsState(pdfGraphicsState);
							pdfGraphicsState.CTM.Multiply(matrix);
						}
						VisualObjectParser formParser = new VisualObjectParser(pdfGraphicsState, new PdfFormXObject(xObjectStream), markedContentId, CurrentOptionalContentGroup);
						// The same list instance is shared, so the cycle check sees every form
						// along the nesting path.
						formParser.formStack = formStack;
						formStack.Add(xObjectStream);
						// The current resources are linked as /Parent during parsing, presumably
						// so lookups can fall back to them. The link is removed again afterwards.
						xObjectStream[PdfNames.Parent] = solutionList.Resources;
						PdfCosDictionary previousResources = solutionList.Resources;
						solutionList.Resources = xObjectStream;
						formParser.Context = solutionList;
						try
						{
							formParser.ParseContent(xObjectStream.DecodedStream, true, true);
						}
						finally
						{
							// Popped in finally, so an exception inside the form does not leave it
							// marked active for the rest of the parse.
							formStack.RemoveAt(formStack.Count - 1);
						}
						xObjectStream[PdfNames.Parent] = null;
						solutionList.Resources = previousResources;
						// With this flag, the form is kept as one grouped object. Without it, the
						// form's objects are merged flat into this list.
						if (solutionList.CopyCondition)
						{
							PdfPoint[] points = null;
							double left = 0.0;
							double top = 0.0;
							double right = 0.0;
							double bottom = 0.0;
							PdfCosArray bboxArray = xObjectStream[PdfNames.BBox] as PdfCosArray;
							if (bboxArray != null)
							{
								// The BBox corners are normalised with Min and Max, so a box given
								// in either corner order yields a non-negative width and height.
								double[] bbox = bboxArray.ReplaceContext();
								left = Math.Min(bbox[0], bbox[2]);
								top = Math.Min(bbox[1], bbox[3]);
								right = Math.Max(bbox[0], bbox[2]);
								bottom = Math.Max(bbox[1], bbox[3]);
								points = new PdfPoint[4]
								{
									new PdfPoint(left, top),
									new PdfPoint(right, top),
									new PdfPoint(right, bottom),
									new PdfPoint(left, bottom)
								};
								pdfGraphicsState.CTM.TransformPoints(points);
							}
							// The list is copied, so the form object does not share the child
							// parser's list.
							List<PdfVisualObject> formObjects = new List<PdfVisualObject>();
							int i = 0;
							while (i < formParser.VisualObjects.Count)
							{
								formObjects.Add(formParser.VisualObjects[i]);
								i++;
							}
							PdfFormXObjectVisualObject formObject = new PdfFormXObjectVisualObject(contentStreamContainer);
							formObject.FormXObjectID = xObjectName.Value;
							formObject.VisualObjects = new PdfVisualObjectCollection(formObjects);
							formObject.CTM = new PdfMatrix(pdfGraphicsState.CTM);
							formObject.GraphicsState = new PdfVisualObjectGraphicsState();
							formObject.GraphicsState.FillAlpha = pdfGraphicsState.FillAlpha;
							formObject.GraphicsState.StrokeAlpha = pdfGraphicsState.StrokeAlpha;
							formObject.GraphicsState.ClippingPath = pdfGraphicsState.ToggleSelection;
							formObject.GraphicsState.SearchPartition = pdfGraphicsState.ExtractDeployment;
							// Corners stay null and the size stays 0 when the form has no /BBox.
							formObject.FormXObjectCorners = points;
							formObject.Width = right - left;
							formObject.Height = bottom - top;
							PdfCosDictionary groupDictionary = xObjectStream[PdfNames.Group] as PdfCosDictionary;
							if (groupDictionary != null)
							{
								formObject.TransparencyGroup = PdfGroupXObject.Create(groupDictionary);
							}
							formObject.MarkedContentIdentifier = markedContentId;
							formObject.OptionalContentGroup = CurrentOptionalContentGroup;
							visualObjects.Add(formObject);
						}
						else
						{
							// When the objects are flattened, each one keeps its own CTM, id and
							// layer from the child parse.
							for (int k = 0; k < formParser.VisualObjects.Count; k++)
							{
								visualObjects.Add(formParser.VisualObjects[k]);
							}
						}
					}
				}
			}
			else if (op == PdfContentStreamOperatorType.BeginImage)
			{
				// The inline image dictionary is read from the stream data that follows BI.
				PdfCosDictionary imageDictionary = nameAvailable.ReadDictionary(workBuffer, 0L, 0);
				PdfVisualImage inlineImage = new PdfVisualImage();
				inlineImage.ImageID = null;
				PdfPoint[] corners = new PdfPoint[4]
				{
					new PdfPoint(0.0, 0.0),
					new PdfPoint(1.0, 0.0),
					new PdfPoint(1.0, 1.0),
					new PdfPoint(0.0, 1.0)
				};
				pdfGraphicsState.CTM.TransformPoints(corners);
				inlineImage.ImageCorners = corners;
				// Inline images may use the abbreviated keys /W and /H, so these are tried when
				// the full key yields 0.
				inlineImage.Width = imageDictionary.InsertDrive("/Width", 0);
				if (inlineImage.Width == 0)
				{
					inlineImage.Width = imageDictionary.InsertDrive("/W", 0);
				}
				inlineImage.Height = imageDictionary.InsertDrive("/Height", 0);
				if (inlineImage.Height == 0)
				{
					inlineImage.Height = imageDictionary.InsertDrive("/H", 0);
				}
				if (inlineImage.DisplayWidth != 0.0)
				{
					inlineImage.DpiX = inlineImage.Width * 72 / inlineImage.DisplayWidth;
				}
				if (inlineImage.DisplayHeight != 0.0)
				{
					inlineImage.DpiY = inlineImage.Height * 72 / inlineImage.DisplayHeight;
				}
				// Only the stream, colour space and bit depth are taken from the decoded result.
				// The size and placement computed above are kept.
				PdfVisualImage decodedImage = HandleInlineImage(new PdfContentStreamContainer(solutionList.Resources as PdfCosDictionaryContainer), imageDictionary, solutionList.ShowServer, null);
				if (decodedImage != null)
				{
					inlineImage.ImageStream = decodedImage.ImageStream;
					inlineImage.ColorSpace = decodedImage.ColorSpace;
					inlineImage.BitsPerComponent = decodedImage.BitsPerComponent;
				}
				PdfVisualObject imageObject = new PdfImageVisualObject(inlineImage, contentStreamContainer);
				imageObject.CTM = new PdfMatrix(pdfGraphicsState.CTM);
				imageObject.GraphicsState = new PdfVisualObjectGraphicsState();
				imageObject.GraphicsState.ClippingPath = pdfGraphicsState.ToggleSelection;
				imageObject.GraphicsState.FillAlpha = pdfGraphicsState.FillAlpha;
				imageObject.GraphicsState.StrokeAlpha = pdfGraphicsState.StrokeAlpha;
				imageObject.GraphicsState.SearchPartition = pdfGraphicsState.ExtractDeployment;
				imageObject.MarkedContentIdentifier = markedContentId;
				imageObject.OptionalContentGroup = CurrentOptionalContentGroup;
				visualObjects.Add(imageObject);
			}
			else if (op == PdfContentStreamOperatorType.SetStrokeColorSpace)
			{
				HandleSetStrokeColorSpace(pdfGraphicsState, solutionList.Resources, objectOperands[0] as PdfCosName);
			}
			else if (op == PdfContentStreamOperatorType.SetFillColorSpace)
			{
				HandleSetFillColorSpace(pdfGraphicsState, solutionList.Resources, objectOperands[0] as PdfCosName);
			}
			else if (op == PdfContentStreamOperatorType.SetStrokeColor)
			{
				HandleSetStrokeColor(pdfGraphicsState, doubleOperands);
			}
			else if (op == PdfContentStreamOperatorType.SetStrokeColorN)
			{
				HandleSetStrokeColor(pdfGraphicsState, doubleOperands);
				// With a pattern space, the name operand replaces the colour space with a fresh
				// pattern space bound to that name.
				if (objectOperands.Count > 0 && pdfGraphicsState.StrokeColorSpace.Type == PdfColorSpaceType.Pattern)
				{
					PdfCosName patternName = objectOperands[0] as PdfCosName;
					pdfGraphicsState.StrokePatternColorID = patternName.Value;
					pdfGraphicsState.StrokeColorSpace = new PdfPatternColorSpace((PdfPattern)null);
					pdfGraphicsState.StrokeColorSpace.SearchOutline = patternName.Value;
				}
			}
			else if (op == PdfContentStreamOperatorType.SetFillColor)
			{
				HandleSetFillColor(pdfGraphicsState, doubleOperands);
			}
			else if (op == PdfContentStreamOperatorType.SetFillColorN)
			{
				HandleSetFillColor(pdfGraphicsState, doubleOperands);
				if (objectOperands.Count > 0 && pdfGraphicsState.FillColorSpace.Type == PdfColorSpaceType.Pattern)
				{
					PdfCosName patternName = objectOperands[0] as PdfCosName;
					pdfGraphicsState.FillPatternColorID = patternName.Value;
					pdfGraphicsState.FillColorSpace = new PdfPatternColorSpace((PdfPattern)null);
					pdfGraphicsState.FillColorSpace.SearchOutline = patternName.Value;
				}
			}
			else if (op == PdfContentStreamOperatorType.SetRgbStroke)
			{
				HandleSetRgbStroke(pdfGraphicsState, doubleOperands);
			}
			else if (op == PdfContentStreamOperatorType.SetRgbFill)
			{
				HandleSetRgbFill(pdfGraphicsState, doubleOperands);
			}
			else if (op == PdfContentStreamOperatorType.SetCmykStroke)
			{
				HandleSetCmykStroke(pdfGraphicsState, doubleOperands);
			}
			else if (op == PdfContentStreamOperatorType.SetCmykFill)
			{
				HandleSetCmykFill(pdfGraphicsState, doubleOperands);
			}
			else if (op == PdfContentStreamOperatorType.SetGrayStroke)
			{
				HandleSetGrayStroke(pdfGraphicsState, doubleOperands);
			}
			else if (op == PdfContentStreamOperatorType.SetGrayFill)
			{
				HandleSetGrayFill(pdfGraphicsState, doubleOperands);
			}
			else if (op == PdfContentStreamOperatorType.SetShading)
			{
				if (objectOperands.Count > 0)
				{
					PdfCosName shadingName = objectOperands[0] as PdfCosName;
					PdfCosDictionaryContainer shadingContainer = PdfContentStreamContainer.SaveEditor(solutionList.Resources, PdfNames.Shading, shadingName) as PdfCosDictionaryContainer;
					if (shadingContainer != null)
					{
						PdfShading shading = PdfShading.CopyAction(shadingContainer);
						PdfShadingVisualObject shadingObject = new PdfShadingVisualObject(contentStreamContainer);
						shadingObject.Shading = shading;
						shadingObject.ShadingID = shadingName.Value;
						shadingObject.CTM = new PdfMatrix(pdfGraphicsState.CTM);
						shadingObject.GraphicsState = new PdfVisualObjectGraphicsState();
						shadingObject.GraphicsState.ClippingPath = pdfGraphicsState.ToggleSelection;
						shadingObject.GraphicsState.FillAlpha = pdfGraphicsState.FillAlpha;
						shadingObject.GraphicsState.StrokeAlpha = pdfGraphicsState.StrokeAlpha;
						shadingObject.GraphicsState.SearchPartition = pdfGraphicsState.ExtractDeployment;
						shadingObject.MarkedContentIdentifier = markedContentId;
						shadingObject.OptionalContentGroup = CurrentOptionalContentGroup;
						visualObjects.Add(shadingObject);
					}
				}
			}
			else if (op == PdfContentStreamOperatorType.BeginText)
			{
				HandleBeginText(pdfGraphicsState);
			}
			else if (op == PdfContentStreamOperatorType.SetTextMatrix)
			{
				HandleSetTextMatrix(pdfGraphicsState, doubleOperands);
			}
			else if (op == PdfContentStreamOperatorType.MoveTextPosition)
			{
				HandleMoveTextPosition(pdfGraphicsState, doubleOperands);
			}
			else if (op == PdfContentStreamOperatorType.MoveTextPositionSetLeading)
			{
				HandleMoveTextPositionSetLeading(pdfGraphicsState, doubleOperands);
			}
			else if (op == PdfContentStreamOperatorType.MoveStartNextTextLine)
			{
				HandleMoveStartNextTextLine(pdfGraphicsState);
			}
			else if (op == PdfContentStreamOperatorType.SetCharacterSpacing)
			{
				HandleSetCharacterSpacing(pdfGraphicsState, doubleOperands);
			}
			else if (op == PdfContentStreamOperatorType.SetWordSpacing)
			{
				HandleSetWordSpacing(pdfGraphicsState, doubleOperands);
			}
			else if (op == PdfContentStreamOperatorType.SetTextHorizontalScaling)
			{
				HandleSetTextHorizontalScaling(pdfGraphicsState, doubleOperands);
			}
			else if (op == PdfContentStreamOperatorType.SetTextLeading)
			{
				HandleSetTextLeading(pdfGraphicsState, doubleOperands);
			}
			else if (op == PdfContentStreamOperatorType.SetTextRendering)
			{
				HandleSetTextRendering(pdfGraphicsState, doubleOperands);
			}
			else if (op == PdfContentStreamOperatorType.SetTextRise)
			{
				HandleSetTextRise(pdfGraphicsState, doubleOperands);
			}
			else if (op == PdfContentStreamOperatorType.SetTextFontAndSize)
			{
				textParser.BuildXmlFile(pdfGraphicsState);
				textParser.HandleOperator(op, doubleOperands, objectOperands);
			}
			else if (op == PdfContentStreamOperatorType.ShowText || op == PdfContentStreamOperatorType.ShowText2 || op == PdfContentStreamOperatorType.ShowText3 || op == PdfContentStreamOperatorType.ShowText4)
			{
				// The current state must be pushed into the text helper before each operator, so
				// it sees the present font, matrix and spacing.
				textParser.BuildXmlFile(pdfGraphicsState);
				textParser.HandleOperator(op, doubleOperands, objectOperands);
				// One text object is emitted per run the helper produced. The matrices are copied,
				// so later operators cannot change them.
				for (int j = 0; j < textParser.Fragments.Count; j++)
				{
					PdfTextVisualObject textObject = new PdfTextVisualObject(textParser.Fragments[j], contentStreamContainer);
					textObject.RenderingMode = pdfGraphicsState.TextRenderingMode;
					textObject.CTM = new PdfMatrix(pdfGraphicsState.CTM);
					textObject.TextMatrix = new PdfMatrix(pdfGraphicsState.Tm);
					textObject.GraphicsState = new PdfVisualObjectGraphicsState();
					textObject.GraphicsState.ClippingPath = pdfGraphicsState.ToggleSelection;
					textObject.GraphicsState.FillAlpha = pdfGraphicsState.FillAlpha;
					textObject.GraphicsState.StrokeAlpha = pdfGraphicsState.StrokeAlpha;
					textObject.GraphicsState.SearchPartition = pdfGraphicsState.ExtractDeployment;
					textObject.CharacterSpacing = pdfGraphicsState.CharacterSpacing;
					textObject.WordSpacing = pdfGraphicsState.WordSpacing;
					textObject.HorizontalScaling = pdfGraphicsState.HorizontalScaling;
					textObject.TextLeading = pdfGraphicsState.TextLeading;
					textObject.TextRise = pdfGraphicsState.TextRise;
					textObject.PrintLine = pdfGraphicsState.FontDictionary;
					textObject.FormatDrive = pdfGraphicsState.FontDictionaryID;
					textObject.MarkedContentIdentifier = markedContentId;
					textObject.OptionalContentGroup = CurrentOptionalContentGroup;
					visualObjects.Add(textObject);
				}
				// The runs are cleared so the next show-text operator does not emit them again.
				textParser.Fragments.Clear();
			}
		}

		/// <summary>
		/// Builds the stroke pen from the current state. A pattern stroke space yields a pattern
		/// pen.
		/// </summary>
		private void SetStrokePen(PdfGraphicsState lastVariable, PdfPathVisualObject valuesPosition)
		{
			if (lastVariable.StrokeColorSpace.Type == PdfColorSpaceType.Pattern)
			{
				valuesPosition.Pen = new PdfPatternPen(lastVariable.StrokeColorSpace.DisconnectServer(lastVariable.StrokeColor) as PdfPatternColor, lastVariable.LineWidth);
			}
			else
			{
				valuesPosition.Pen = new PdfPen(lastVariable.StrokeColorSpace.DisconnectServer(lastVariable.StrokeColor), lastVariable.LineWidth);
			}
			valuesPosition.Pen.LineCap = lastVariable.LineCap;
			valuesPosition.Pen.LineJoin = lastVariable.LineJoin;
			valuesPosition.Pen.DashPattern = lastVariable.DashPattern;
			valuesPosition.Pen.DashOffset = lastVariable.DashPhase;
		}

		/// <summary>
		/// Returns copies of the pending items with points mapped to device space. The stored items
		/// stay in user space.
		/// </summary>
		private List<PdfPathItem> GetDevicePathItems(PdfGraphicsState lastVariable)
		{
			List<PdfPathItem> list = new List<PdfPathItem>();
			int i = 0;
			while (i < pendingPathItems.Count)
			{
				PdfPathItem pdfPathItem = new PdfPathItem(pendingPathItems[i]);
				if (pdfPathItem.Points != null)
				{
					int j = 0;
					while (j < pdfPathItem.Points.Length)
					{
						pdfPathItem.Points[j] = lastVariable.CTM.TransformPoint(pdfPathItem.Points[j]);
						j++;
					}
				}
				list.Add(pdfPathItem);
				i++;
			}
			return list;
		}

		/// <summary>
		/// Emits a stroked path with no brush and starts a new path.
		/// </summary>
		private void EmitStrokedPath(PdfGraphicsState lastVariable)
		{
			List<PdfPathItem> pathItems = GetDevicePathItems(lastVariable);
			PdfPathVisualObject pathObject = new PdfPathVisualObject(contentStreamContainer);
			pathObject.PathItems = new PdfPathItemCollection(pathItems);
			SetStrokePen(lastVariable, pathObject);
			pathObject.CTM = new PdfMatrix(lastVariable.CTM);
			pathObject.GraphicsState = new PdfVisualObjectGraphicsState();
			pathObject.GraphicsState.ClippingPath = lastVariable.ToggleSelection;
			pathObject.GraphicsState.FillAlpha = lastVariable.FillAlpha;
			pathObject.GraphicsState.StrokeAlpha = lastVariable.StrokeAlpha;
			pathObject.GraphicsState.SearchPartition = lastVariable.ExtractDeployment;
			pathObject.MarkedContentIdentifier = markedContentId;
			pathObject.OptionalContentGroup = CurrentOptionalContentGroup;
			visualObjects.Add(pathObject);
			this.pendingPathItems = new List<PdfPathItem>();
		}

		/// <summary>
		/// Emits a filled path with no pen. Only FillOddEven selects even-odd filling.
		/// </summary>
		private void EmitFilledPath(PdfGraphicsState lastVariable, PdfContentStreamOperatorType valuesPosition)
		{
			List<PdfPathItem> pathItems = GetDevicePathItems(lastVariable);
			PdfPathVisualObject pathObject = new PdfPathVisualObject(contentStreamContainer);
			pathObject.PathItems = new PdfPathItemCollection(pathItems);
			pathObject.FillMode = ((valuesPosition == PdfContentStreamOperatorType.FillOddEven) ? PdfFillMode.EvenOdd : PdfFillMode.NonZero);
			if (lastVariable.FillColorSpace.Type == PdfColorSpaceType.Pattern)
			{
				pathObject.Brush = new PdfPatternBrush(lastVariable.FillColorSpace.DisconnectServer(lastVariable.FillColor) as PdfPatternColor);
			}
			else
			{
				pathObject.Brush = new PdfBrush(lastVariable.FillColorSpace.DisconnectServer(lastVariable.FillColor));
			}
			pathObject.CTM = new PdfMatrix(lastVariable.CTM);
			pathObject.GraphicsState = new PdfVisualObjectGraphicsState();
			pathObject.GraphicsState.ClippingPath = lastVariable.ToggleSelection;
			pathObject.GraphicsState.FillAlpha = lastVariable.FillAlpha;
			pathObject.GraphicsState.StrokeAlpha = lastVariable.StrokeAlpha;
			pathObject.GraphicsState.SearchPartition = lastVariable.ExtractDeployment;
			pathObject.MarkedContentIdentifier = markedContentId;
			pathObject.OptionalContentGroup = CurrentOptionalContentGroup;
			visualObjects.Add(pathObject);
			this.pendingPathItems = new List<PdfPathItem>();
		}

		/// <summary>
		/// Emits a path that is both filled and stroked. The closing variants add a close-subpath
		/// item before this runs.
		/// </summary>
		private void EmitFilledAndStrokedPath(PdfGraphicsState lastVariable, PdfContentStreamOperatorType valuesPosition)
		{
			List<PdfPathItem> pathItems = GetDevicePathItems(lastVariable);
			PdfPathVisualObject pathObject = new PdfPathVisualObject(contentStreamContainer);
			pathObject.PathItems = new PdfPathItemCollection(pathItems);
			pathObject.FillMode = ((valuesPosition == PdfContentStreamOperatorType.FillEvenOddStroke || valuesPosition == PdfContentStreamOperatorType.CloseFillEvenOddStroke) ? PdfFillMode.EvenOdd : PdfFillMode.NonZero);
			SetStrokePen(lastVariable, pathObject);
			if (lastVariable.FillColorSpace.Type == PdfColorSpaceType.Pattern)
			{
				pathObject.Brush = new PdfPatternBrush(lastVariable.FillColorSpace.DisconnectServer(lastVariable.FillColor) as PdfPatternColor);
			}
			else
			{
				pathObject.Brush = new PdfBrush(lastVariable.FillColorSpace.DisconnectServer(lastVariable.FillColor));
			}
			pathObject.CTM = new PdfMatrix(lastVariable.CTM);
			pathObject.GraphicsState = new PdfVisualObjectGraphicsState();
			pathObject.GraphicsState.ClippingPath = lastVariable.ToggleSelection;
			pathObject.GraphicsState.FillAlpha = lastVariable.FillAlpha;
			pathObject.GraphicsState.StrokeAlpha = lastVariable.StrokeAlpha;
			pathObject.GraphicsState.SearchPartition = lastVariable.ExtractDeployment;
			pathObject.MarkedContentIdentifier = markedContentId;
			pathObject.OptionalContentGroup = CurrentOptionalContentGroup;
			visualObjects.Add(pathObject);
			this.pendingPathItems = new List<PdfPathItem>();
		}

		/// <summary>
		/// Emits the clip as its own object and makes it the current clip of the state. The pending
		/// path is kept, so the n that usually follows can find it.
		/// </summary>
		private void EmitClippingPath(PdfGraphicsState lastVariable, PdfContentStreamOperatorType valuesPosition)
		{
			List<PdfPathItem> pathItems = GetDevicePathItems(lastVariable);
			PdfPathVisualObject pathObject = new PdfPathVisualObject(contentStreamContainer);
			pathObject.PathItems = new PdfPathItemCollection(pathItems);
			pathObject.FillMode = ((valuesPosition == PdfContentStreamOperatorType.SetClipEvenOdd) ? PdfFillMode.EvenOdd : PdfFillMode.NonZero);
			pathObject.IsClippingPath = true;
			pathObject.CTM = new PdfMatrix(lastVariable.CTM);
			pathObject.GraphicsState = new PdfVisualObjectGraphicsState();
			pathObject.GraphicsState.ClippingPath = lastVariable.ToggleSelection;
			pathObject.GraphicsState.FillAlpha = lastVariable.FillAlpha;
			pathObject.GraphicsState.StrokeAlpha = lastVariable.StrokeAlpha;
			pathObject.GraphicsState.SearchPartition = lastVariable.ExtractDeployment;
			pathObject.MarkedContentIdentifier = markedContentId;
			pathObject.OptionalContentGroup = CurrentOptionalContentGroup;
			visualObjects.Add(pathObject);
			// Later objects reference this path as their clip until Q restores an older state.
			lastVariable.ToggleSelection = pathObject;
		}

		/// <summary>
		/// Handles the end-path operator. An empty path emits nothing. A path that just served as a
		/// clip is dropped rather than emitted twice. Any other unpainted path is kept as an object
		/// with no pen or brush.
		/// </summary>
		private void EndPath(PdfGraphicsState lastVariable)
		{
			if (pendingPathItems.Count == 0)
			{
				return;
			}
			PdfPathVisualObject pathObject = null;
			if (visualObjects.Count > 0)
			{
				pathObject = (visualObjects[visualObjects.Count - 1] as PdfPathVisualObject);
				// The clip object already holds these items, so the pending path is only
				// discarded.
				if (pathObject != null && pathObject.IsClippingPath)
				{
					pendingPathItems = new List<PdfPathItem>();
					return;
				}
			}
			List<PdfPathItem> pathItems = GetDevicePathItems(lastVariable);
			pathObject = new PdfPathVisualObject(contentStreamContainer);
			pathObject.PathItems = new PdfPathItemCollection(pathItems);
			pathObject.CTM = new PdfMatrix(lastVariable.CTM);
			pathObject.GraphicsState = new PdfVisualObjectGraphicsState();
			pathObject.GraphicsState.ClippingPath = lastVariable.ToggleSelection;
			pathObject.GraphicsState.FillAlpha = lastVariable.FillAlpha;
			pathObject.GraphicsState.StrokeAlpha = lastVariable.StrokeAlpha;
			pathObject.GraphicsState.SearchPartition = lastVariable.ExtractDeployment;
			pathObject.MarkedContentIdentifier = markedContentId;
			pathObject.OptionalContentGroup = CurrentOptionalContentGroup;
			visualObjects.Add(pathObject);
			this.pendingPathItems = new List<PdfPathItem>();
		}
	}
}
