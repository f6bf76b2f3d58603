/*
 * Rewrites a PDF content stream with redaction applied, appending the result to a PdfBlockStream.
 * String-showing operators go to the base handler, and BuildProject and WriteRedactedTextArray
 * re-emit text as TJ arrays in which covered glyphs become negative spacing numbers. Image
 * XObjects have their pixels changed under image regions and are re-encoded in place. Form
 * XObjects are rewritten by a nested loader that uses the same regions. All other operators go to
 * the base handler, and their source bytes are copied unchanged. Regions live in three parallel
 * lists on the AspectInfo context: LoadMemory, LoadResource and IncreaseAssembly, all read at the
 * same index.
 */
using System;
using System.Collections.Generic;
using Mivoza.Pdf.Content;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Core.Filters;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Graphics.Operators;
using Mivoza.Pdf.Imaging;
using Mivoza.Pdf.Redaction;

namespace Mivoza.Pdf.NetStandard
{
	internal class OptionsLoader : StreamDictionary
	{
		private PdfContentStreamOperatorType lastOperator;
		/// <summary>
		/// Scratch buffer for copying an operator's source bytes in chunks of at most 16384 bytes.
		/// </summary>
		private byte[] copyBuffer;
		/// <summary>
		/// Receives the rewritten content. RedactForm gives a nested loader a fresh stream and
		/// reads its result back through DisableToolbar.
		/// </summary>
		private PdfBlockStream outputStream;

		internal OptionsLoader()
		{
			outputStream = new PdfBlockStream();
			copyBuffer = new byte[16384];
		}

		internal OptionsLoader(PdfGraphicsState state)
			: base(state)
		{
			outputStream = new PdfBlockStream();
			copyBuffer = new byte[16384];
		}

		internal PdfBlockStream DisableToolbar
		{
			get
			{
				return outputStream;
			}
			set
			{
				outputStream = value;
			}
		}

		public override void HandleOperator(PdfContentStreamOperatorType op, double[] doubleOperands, List<PdfCosObject> objectOperands)
		{
			// Length of the current operator's source bytes, taken before the base handler runs;
			// only the copy loop in the last branch uses it.
			long remaining = operatorEndIndex - operatorStartIndex;
			if (op == PdfContentStreamOperatorType.ShowText || op == PdfContentStreamOperatorType.ShowText3 || op == PdfContentStreamOperatorType.ShowText4)
			{
				base.HandleOperator(op, doubleOperands, objectOperands);
			}
			else if (op == PdfContentStreamOperatorType.ShowText2)
			{
				// A TJ array is rebuilt string by string rather than copied, because any of its
				// strings may hold covered glyphs.
				WriteRedactedTextArray(graphicsState.Peek(), context as ConnectionTree, objectOperands[0] as PdfCosArray);
			}
			else if (op == PdfContentStreamOperatorType.DisplayXObject)
			{
				PdfCosDictionary resources = (context as ConnectionTree).RemoveTextFile;
				PdfCosName xObjectName = objectOperands[0] as PdfCosName;
				PdfCosStream xObject = FindXObjectInResources(resources, xObjectName);
				if (xObject != null)
				{
					string subtype = xObject.SelectSolution("/Subtype", "");
					if (subtype == "/Image")
					{
						RedactImage(graphicsState.Peek(), context as AspectInfo, xObject);
						// The Do is written again after the XObject stream has been changed in
						// place, so the content draws the redacted version.
						StoreCollection.ConnectPage(outputStream, xObjectName.Value + " Do\n");
					}
					else if (subtype == "/Form")
					{
						RedactForm(graphicsState.Peek(), context as AspectInfo, xObject);
						StoreCollection.ConnectPage(outputStream, xObjectName.Value + " Do\n");
					}
				}
			}
			else
			{
				base.HandleOperator(op, doubleOperands, objectOperands);
				// Copies the operator and its operands verbatim, reading from operatorStartIndex
				// in chunks until remaining reaches zero.
				handlerLength.ProcessView.Position = operatorStartIndex;
				while (remaining > 0)
				{
					int count = (int)Math.Min(remaining, copyBuffer.Length);
					count = handlerLength.ProcessView.Read(copyBuffer, 0, count);
					outputStream.Write(copyBuffer, 0, count);
					remaining -= count;
				}
			}
			lastOperator = op;
		}

		protected internal override void BuildProject(PdfGraphicsState state, ConnectionTree textContext, PdfCosString text, PdfContentStreamOperatorType operatorType)
		{
			// Offset 0.0 is used because a lone string has no preceding TJ number. Null means
			// nothing was covered or the font dictionary is missing from CleanEmulator or
			// PrintProject, and in that case the raw bytes are copied below.
			PdfCosArray parts = RedactTextString(state, textContext, text, 0.0);
			if (parts != null)
			{
				// TJ neither sets spacing nor moves to the next line, so what the quote forms
				// imply is written first, on a line of its own: the spacing " sets, then the line
				// move.
				if (operatorType == PdfContentStreamOperatorType.ShowText3 || operatorType == PdfContentStreamOperatorType.ShowText4)
				{
					StoreCollection.ConnectPage(outputStream, "\n");
					if (operatorType == PdfContentStreamOperatorType.ShowText4)
					{
						StoreCollection.RebuildPath(outputStream, state.WordSpacing);
						StoreCollection.ConnectPage(outputStream, "Tw\n");
						StoreCollection.RebuildPath(outputStream, state.CharacterSpacing);
						StoreCollection.ConnectPage(outputStream, "Tc\n");
					}
					StoreCollection.ConnectPage(outputStream, "T*\n");
				}
				DirectoryDictionary stream = new DirectoryDictionary(0, outputStream, new DomainResolver(), false);
				parts.Save(stream, 0L);
				StoreCollection.ConnectPage(outputStream, "TJ\n");
				return;
			}
			handlerLength.ProcessView.Position = operatorStartIndex;
			long remaining = operatorEndIndex - operatorStartIndex;
			while (remaining > 0)
			{
				int count = (int)Math.Min(remaining, copyBuffer.Length);
				count = handlerLength.ProcessView.Read(copyBuffer, 0, count);
				outputStream.Write(copyBuffer, 0, count);
				remaining -= count;
			}
		}

		/// <summary>
		/// Each string is redacted on its own and, if parts come back, is spliced in as those
		/// parts; numbers and other items are copied as they are. The last number seen is the
		/// offset for the strings after it, so in [(AB) -250 (CD)] the string (AB) uses 0 and (CD)
		/// uses -250. The whole array is written even when nothing was covered.
		/// </summary>
		private void WriteRedactedTextArray(PdfGraphicsState state, ConnectionTree textContext, PdfCosArray items)
		{
			StoreCollection.ConnectPage(outputStream, "\n");
			PdfCosArray result = new PdfCosArray();
			double glyphWidth = 0.0;
			for (int i = 0; i < items.Length; i++)
			{
				PdfCosString itemText = items[i] as PdfCosString;
				if (itemText != null)
				{
					PdfCosArray parts = RedactTextString(state, textContext, itemText, glyphWidth);
					if (parts != null)
					{
						for (int j = 0; j < parts.Length; j++)
						{
							result.Add(parts[j]);
						}
					}
					else
					{
						result.Add(itemText);
					}
				}
				else
				{
					result.Add(items[i]);
					PdfCosNumber number = items[i] as PdfCosNumber;
					if (number != null)
					{
						glyphWidth = number.Value;
					}
				}
			}
			DirectoryDictionary stream = new DirectoryDictionary(0, outputStream, new DomainResolver(), false);
			result.Save(stream, 0L);
			StoreCollection.ConnectPage(outputStream, "TJ\n");
		}

		/// <summary>
		/// Splits one string into TJ items that leave out covered glyphs, or returns null. Glyph
		/// codes come from CleanEmulator, positions from RemoveDeployment with the PrintProject
		/// metrics, and coverage from the context's text regions. Uncovered runs become strings of
		/// their codes and each covered run becomes one number, so (Hello) with both l glyphs
		/// covered turns into [(He) -n (o)].
		/// </summary>
		private PdfCosArray RedactTextString(PdfGraphicsState state, ConnectionTree textContext, PdfCosString text, double glyphOffset)
		{
			PdfCosArray result = null;
			byte[] binaryValue = text.BinaryValue;
			AspectInfo redactContext = textContext as AspectInfo;
			if (textContext.CleanEmulator.ContainsKey(state.FontDictionary))
			{
				List<PdfTextGlyph> glyphs = textContext.CleanEmulator[state.FontDictionary].CloseAspect(binaryValue);
				for (int i = 0; i < glyphs.Count; i++)
				{
					// The X of every glyph's first corner is set to glyphOffset before
					// RemoveDeployment runs on the fragment.
					glyphs[i].GlyphCorners[0].X = glyphOffset;
				}
				PdfMatrix matrix = new PdfMatrix(state.CTM);
				matrix.Multiply(state.Tm);
				PdfPoint scale = matrix.LoadMemory();
				PdfTextFragment fragment = new PdfTextFragment();
				fragment.FontSize = state.FontSize;
				// Font size scaled by the Y of the point that LoadMemory returns for CTM times Tm;
				// for example, size 12 with Y 2 gives 24, the divisor for the replacement numbers
				// below.
				fragment.TransformedFontSize = state.FontSize * scale.Y;
				fragment.Glyphs = new PdfTextGlyphCollection(glyphs);
				if (textContext.PrintProject.ContainsKey(state.FontDictionary))
				{
					PdfFontMetrics font = textContext.PrintProject[state.FontDictionary];
					RemoveDeployment(fragment, state, font, null);
					// Walks backwards so that a removal does not shift the indices still to be
					// checked; glyphs with code 0 and text " " are dropped from fragment.Glyphs.
					for (int index = fragment.Glyphs.Count - 1; index >= 0; index--)
					{
						if (fragment.Glyphs[index].RebuildPath == 0 && fragment.Glyphs[index].Text == " ")
						{
							fragment.Glyphs.UpdateRegistry(index);
						}
					}
					// Flat list of (start, length) pairs for covered runs in order; for example,
					// covered glyphs 2, 3, 4 and 7 give [2, 3, 7, 1].
					List<int> ranges = new List<int>();
					for (int j = 0; j < glyphs.Count; j++)
					{
						for (int k = 0; k < redactContext.LoadMemory.Count; k++)
						{
							// Only text regions are tested. If IncreaseAssembly is true,
							// ProcessFactory.RebuildPath decides coverage; if it is false,
							// ProcessFactory.ProcessView decides.
							if ((redactContext.LoadResource[k] & PdfContentRedactType.Text) != 0)
							{
								bool covered;
								if (!redactContext.IncreaseAssembly[k] || !ProcessFactory.RebuildPath(redactContext.LoadMemory[k], glyphs[j].GlyphCorners))
								{
									if (!redactContext.IncreaseAssembly[k])
									{
										covered = ProcessFactory.ProcessView(redactContext.LoadMemory[k], glyphs[j].GlyphCorners);
									}
									else
									{
										covered = false;
									}
								}
								else
								{
									covered = true;
								}
								if (covered)
								{
									// Each break stops at the first region that covers glyph j, so
									// a glyph is counted once even under several regions. A glyph
									// right after the last run extends that run instead of opening
									// a new pair.
									if (ranges.Count == 0)
									{
										ranges.Add(j);
										ranges.Add(1);
										break;
									}
									int count = ranges.Count;
									if (ranges[count - 2] + ranges[count - 1] == j)
									{
										ranges[count - 1]++;
										break;
									}
									ranges.Add(j);
									ranges.Add(1);
									break;
								}
							}
						}
					}
					if (ranges.Count > 0)
					{
						result = new PdfCosArray();
						PdfCosString segment = null;
						List<byte> bytes = new List<byte>();
						double width = 0.0;
						int nextIndex = 0;
						for (int l = 0; l < ranges.Count; l += 2)
						{
							int start = ranges[l];
							int length = ranges[l + 1];
							bytes.Clear();
							for (int m = nextIndex; m < start; m++)
							{
								// Each code in RebuildPath is written big-endian over
								// DisconnectBuilder bytes. For example, with 2 bytes and code
								// 0x0102 the shift starts at 8, giving 0x01 and then 0x02.
								int shift = (glyphs[m].DisconnectBuilder - 1) * 8;
								for (int n = 0; n < glyphs[m].DisconnectBuilder; n++)
								{
									bytes.Add((byte)((glyphs[m].RebuildPath >> shift) & 0xFF));
									shift -= 8;
								}
							}
							if (bytes.Count > 0)
							{
								segment = new PdfCosString();
								segment.BinaryValue = bytes.ToArray();
								result.Add(segment);
							}
							width = 0.0;
							for (int g = start; g < start + length; g++)
							{
								width += glyphs[g].Width;
							}
							if (width > 0.0)
							{
								// A TJ number is in thousandths of text space and is subtracted
								// from the position, so a negative value moves the following text
								// forward. For example, width 6 at transformed size 12 gives -500;
								// zero-width runs add no number.
								PdfCosNumber offset = new PdfCosNumber(-width * 1000.0 / fragment.TransformedFontSize);
								result.Add(offset);
							}
							nextIndex = start + length;
						}
						width = 0.0;
						bytes.Clear();
						for (int g = nextIndex; g < glyphs.Count; g++)
						{
							int shift = (glyphs[g].DisconnectBuilder - 1) * 8;
							for (int n = 0; n < glyphs[g].DisconnectBuilder; n++)
							{
								bytes.Add((byte)((glyphs[g].RebuildPath >> shift) & 0xFF));
								shift -= 8;
							}
						}
						if (bytes.Count > 0)
						{
							segment = new PdfCosString();
							segment.BinaryValue = bytes.ToArray();
							result.Add(segment);
						}
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Applies image regions to an image XObject and replaces its stream with the result. The
		/// image's unit square is carried to page space by the CTM, and each region's RebuildPath
		/// yields points against those corners. The points are then brought back to unit space and
		/// on to pixels. The image is decoded once, on the first region that yields points; if no
		/// region yields any, the stream is left untouched.
		/// </summary>
		private void RedactImage(PdfGraphicsState state, AspectInfo redactContext, PdfCosStream imageStream)
		{
			// Image space is the unit square, so these points are the image outline before the CTM
			// maps them to the page.
			PdfPoint[] corners = new PdfPoint[4]
			{
				new PdfPoint(0.0, 0.0),
				new PdfPoint(1.0, 0.0),
				new PdfPoint(1.0, 1.0),
				new PdfPoint(0.0, 1.0)
			};
			state.CTM.TransformPoints(corners);
			PdfVisualImage image = null;
			for (int i = 0; i < redactContext.LoadMemory.Count; i++)
			{
				if ((redactContext.LoadResource[i] & PdfContentRedactType.Image) == 0)
				{
					continue;
				}
				PdfPoint[] region = redactContext.LoadMemory[i].RebuildPath(corners);
				if (region == null || region.Length == 0)
				{
					continue;
				}
				state.CTM.InverseTransformPoints(region);
				if (image == null)
				{
					image = PdfImageDecoder.FindDialog(imageStream, true);
					if (image.ImageFormat == PdfVisualImageFormat.Jpeg2000)
					{
						return;
					}
				}
				int minY = image.Height - 1;
				int maxY = 0;
				int minX = image.Width - 1;
				int maxX = 0;
				int[][] spans;
				for (int j = 0; j < region.Length; j++)
				{
					// Unit coordinates map to pixels with rounding, with Y flipped so that rows
					// run top-down, then are clamped to the image. For example, with width and
					// height 101, (0.5, 0.25) becomes column 50, row 75.
					region[j].X = (int)(region[j].X * (image.Width - 1) + 0.5);
					region[j].X = ((region[j].X < 0.0) ? 0.0 : ((!(region[j].X > (double)(image.Width - 1))) ? region[j].X : ((double)(image.Width - 1))));
					region[j].Y = (int)((1.0 - region[j].Y) * (image.Height - 1) + 0.5);
					region[j].Y = ((region[j].Y < 0.0) ? 0.0 : ((!(region[j].Y > (double)(image.Height - 1))) ? region[j].Y : ((double)(image.Height - 1))));
					if (region[j].X < (double)minX)
					{
						minX = (int)region[j].X;
					}
					if (region[j].X > (double)maxX)
					{
						maxX = (int)region[j].X;
					}
					if (region[j].Y < (double)minY)
					{
						minY = (int)region[j].Y;
					}
					if (region[j].Y > (double)maxY)
					{
						maxY = (int)region[j].Y;
					}
				}
				// Four points whose diagonals span equal widths and heights, as any axis-aligned
				// rectangle does, are handled by their bounding box. The whole image goes to
				// CopyCondition and a part of it to TestStream.
				if (region.Length == 4 && Math.Abs(region[0].X - region[2].X) == Math.Abs(region[1].X - region[3].X) && Math.Abs(region[0].Y - region[2].Y) == Math.Abs(region[1].Y - region[3].Y))
				{
					if (minX == 0 && maxX == image.Width - 1 && minY == 0 && maxY == image.Height - 1)
					{
						image.CopyCondition();
					}
					else
					{
						image.TestStream(minX, minY, maxX, maxY);
					}
				}
				else
				{
					// Other shapes are handled row by row: ScanEdge records where each edge,
					// including the closing one, crosses the rows from minY. Each touched row goes
					// to DeployMenuItem with its two x values, and a row reached by only one edge
					// keeps -1 as the second.
					spans = new int[maxY - minY + 1][];
					for (int k = 0; k < region.Length - 1; k++)
					{
						ScanEdge((int)region[k].X, (int)region[k].Y, (int)region[k + 1].X, (int)region[k + 1].Y, spans, minY);
					}
					ScanEdge((int)region[region.Length - 1].X, (int)region[region.Length - 1].Y, (int)region[0].X, (int)region[0].Y, spans, minY);
					for (int l = 0; l < spans.Length; l++)
					{
						if (spans[l] != null)
						{
							image.DeployMenuItem(spans[l][0], spans[l][1], l + minY);
						}
					}
				}
			}
			if (image == null)
			{
				return;
			}
			// One bit per pixel in total marks a bilevel image. If the filter name mentions CCITT
			// or CCF, the image is re-encoded with CcittEncoder, BlackIs1 set and Predictor
			// cleared. Any other image is stored with FlateDecode and no DecodeParms.
			if (image.BitsPerComponent * image.ColorSpace.ColorComponentCount == 1)
			{
				string filter = imageStream.SelectSolution("/Filter", "");
				if (filter.IndexOf("CCITT") != -1 || filter.IndexOf("CCF") != -1)
				{
					CcittEncoder encoder = new CcittEncoder(image.Width, image.Height, image.ImageStream);
					imageStream.InternalStream = encoder.Encode();
					imageStream[PdfNames.Filter] = PdfNames.CCITTFaxDecode;
					PdfCosDictionary decodeParms = imageStream[PdfNames.DecodeParms] as PdfCosDictionary;
					if (decodeParms == null)
					{
						decodeParms = new PdfCosDictionary();
						imageStream[PdfNames.DecodeParms] = decodeParms;
					}
					decodeParms[PdfNames.BlackIs1] = PdfCosBoolean.True;
					decodeParms[PdfNames.Predictor] = null;
				}
				else
				{
					imageStream.InternalStream = ConditionAttribute.CloneServer(image.ImageStream);
					imageStream[PdfNames.Filter] = PdfNames.FlateDecode;
					imageStream[PdfNames.DecodeParms] = null;
				}
			}
			else
			{
				imageStream.InternalStream = ConditionAttribute.CloneServer(image.ImageStream);
				imageStream[PdfNames.Filter] = PdfNames.FlateDecode;
				imageStream[PdfNames.DecodeParms] = null;
			}
		}

		/// <summary>
		/// Rasterizes one polygon edge into spans, indexed by row minus offsetY. Endpoints are
		/// ordered by Y, and rows from y1 up to but not including y2 are recorded; a horizontal
		/// edge marks only its own row. The first edge to reach a row stores [x, -1], and later
		/// edges overwrite the second slot.
		/// </summary>
		private void ScanEdge(int x1, int y1, int x2, int y2, int[][] spans, int offsetY)
		{
			if (y1 > y2)
			{
				int swapY = y1;
				y1 = y2;
				y2 = swapY;
				int swapX = x1;
				x1 = x2;
				x2 = swapX;
			}
			int dx;
			int dy;
			int step = (((dx = x2 - x1) > 0) ? 1 : (-1));
			if ((dy = y2 - y1) <= 0)
			{
				if (spans[y2 - offsetY] == null)
				{
					spans[y2 - offsetY] = new int[2];
					spans[y2 - offsetY][0] = x1;
					spans[y2 - offsetY][1] = -1;
				}
				else
				{
					spans[y2 - offsetY][1] = x1;
				}
			}
			else
			{
				int absDx;
				if ((absDx = Math.Abs(dx)) == 0)
				{
					for (int row = dy; row > 0; row--)
					{
						if (spans[y1 - offsetY + dy - row] == null)
						{
							spans[y1 - offsetY + dy - row] = new int[2];
							spans[y1 - offsetY + dy - row][0] = x1;
							spans[y1 - offsetY + dy - row][1] = -1;
						}
						else
						{
							spans[y1 - offsetY + dy - row][1] = x1;
						}
					}
				}
				else if (absDx == dy)
				{
					for (int row = dy; row > 0; row--)
					{
						if (spans[y1 - offsetY + dy - row] == null)
						{
							spans[y1 - offsetY + dy - row] = new int[2];
							spans[y1 - offsetY + dy - row][0] = x1;
							spans[y1 - offsetY + dy - row][1] = -1;
						}
						else
						{
							spans[y1 - offsetY + dy - row][1] = x1;
						}
						x1 += step;
					}
				}
				else if (dy > absDx)
				{
					// Steep edge: x moves at most one pixel per row, stepping once the accumulated
					// |dx| makes the error positive. The start of -dy + 1 for leftward edges
					// rounds them the other way from rightward ones.
					int error;
					if (dx >= 0)
					{
						error = 0;
					}
					else
					{
						error = -dy + 1;
					}
					for (int row = dy; row > 0; row--)
					{
						if (spans[y1 - offsetY + dy - row] == null)
						{
							spans[y1 - offsetY + dy - row] = new int[2];
							spans[y1 - offsetY + dy - row][0] = x1;
							spans[y1 - offsetY + dy - row][1] = -1;
						}
						else
						{
							spans[y1 - offsetY + dy - row][1] = x1;
						}
						if ((error += absDx) > 0)
						{
							x1 += step;
							error -= dy;
						}
					}
				}
				else
				{
					// Shallow edge: x moves |dx| / dy pixels per row, plus one more when the
					// remainder pushes the error above zero. For example, dx 7 and dy 3 give a
					// whole step of 2, a remainder of 1, and x offsets 0, 3 and 5.
					int wholeStep = absDx / dy * step;
					int remainder = absDx % dy;
					int error;
					if (dx >= 0)
					{
						error = 0;
					}
					else
					{
						error = -dy + 1;
					}
					for (int row = dy; row > 0; row--)
					{
						if (spans[y1 - offsetY + dy - row] == null)
						{
							spans[y1 - offsetY + dy - row] = new int[2];
							spans[y1 - offsetY + dy - row][0] = x1;
							spans[y1 - offsetY + dy - row][1] = -1;
						}
						else
						{
							spans[y1 - offsetY + dy - row][1] = x1;
						}
						x1 += wholeStep;
						if ((error += remainder) > 0)
						{
							x1 += step;
							error -= dy;
						}
					}
				}
			}
		}

		/// <summary>
		/// Runs a new OptionsLoader over the form's decoded content with the same regions, then
		/// stores the rewritten content through CloneServer with FlateDecode as the filter. Images
		/// and forms inside the form are handled by the new loader's own HandleOperator, so nested
		/// forms are rewritten in turn.
		/// </summary>
		private void RedactForm(PdfGraphicsState state, AspectInfo redactContext, PdfCosStream formStream)
		{
			// The form matrix is multiplied into the CTM of a new PdfGraphicsState built from
			// state, so the nested loader maps the form's content to page space before testing
			// regions.
			if (formStream[PdfNames.Matrix] is PdfCosArray matrixArray)
			{
				PdfMatrix matrix = new PdfMatrix(matrixArray.DeleteGroup());
				state = new PdfGraphicsState(state);
				state.CTM.Multiply(matrix);
			}
			OptionsLoader formLoader = new OptionsLoader(state);
			AspectInfo formContext = new AspectInfo(formStream);
			// The three region lists are copied together so their entries stay aligned by index.
			formContext.LoadMemory.AddRange(redactContext.LoadMemory);
			formContext.LoadResource.AddRange(redactContext.LoadResource);
			formContext.IncreaseAssembly.AddRange(redactContext.IncreaseAssembly);
			formLoader.Context = formContext;
			formLoader.DisableToolbar = new PdfBlockStream();
			formLoader.ParseContent(formStream.DecodedStream, true, true);
			// Rewinds the rewritten content to its start before CloneServer takes it.
			formLoader.DisableToolbar.Position = 0L;
			formStream[PdfNames.Filter] = PdfNames.FlateDecode;
			formStream.InternalStream = ConditionAttribute.CloneServer(formLoader.DisableToolbar);
		}
	}
}
