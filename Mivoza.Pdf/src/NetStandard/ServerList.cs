/*
 * Rewrites a PDF content stream so that text glyphs and image pixels lying inside redaction
 * regions are removed, writing the result into an output block stream. HandleOperator is called
 * once per operator. Most operators are copied byte for byte from the source stream between
 * operatorStartIndex and operatorEndIndex. Text-showing operators are re-emitted with redacted
 * glyph runs replaced by TJ displacements, image XObjects have their pixels cleared and their data
 * re-encoded in place, and form XObjects are filtered recursively by a nested instance. The
 * regions, their types and their test flags come from the MenuLoader context as three parallel
 * lists read by the same index.
 */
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
	/// <summary>
	/// A per-operator filter built on DatabaseType. One instance writes one output stream, so a
	/// form XObject is given its own instance rather than sharing this one's output.
	/// </summary>
	internal class ServerList : DatabaseType
	{
		#region Fields

		private PdfContentStreamOperatorType _lastOperator;

		/// <summary>
		/// A reusable 16 KB buffer for copying an operator's source bytes into the output in
		/// chunks, rather than reading the whole span at once.
		/// </summary>
		private byte[] _buffer;

		/// <summary>
		/// The output content stream; every operator this filter keeps or rewrites is appended here
		/// in source order.
		/// </summary>
		private PdfBlockStream _contentStream;

		#endregion

		#region Constructors

		internal ServerList()
		{
			_contentStream = new PdfBlockStream();

			_buffer = new byte[16384];
		}

		/// <summary>
		/// Takes a starting graphics state, as the nested filter for a form XObject does, so the
		/// form's content is measured under the transform in force where the form is drawn.
		/// </summary>
		internal ServerList(PdfGraphicsState managerCore)
			: base(managerCore)
		{
			_contentStream = new PdfBlockStream();

			_buffer = new byte[16384];
		}

		#endregion

		#region Properties

		/// <summary>
		/// Exposes the output stream so a caller can swap in a fresh one before parsing and rewind
		/// it afterwards, as ReplaceResource does.
		/// </summary>
		internal PdfBlockStream ListToolbox
		{
			get
			{
				return _contentStream;
			}

			set
			{
				_contentStream = value;
			}
		}

		#endregion

		#region Methods

		public override void HandleOperator(PdfContentStreamOperatorType op, double[] doubleOperands, List<PdfCosObject> objectOperands)
		{
			// The span is taken from the indices of the current operator before any other handling
			// runs.
			long operatorLength = (operatorEndIndex - operatorStartIndex);

			// These three text operators are not copied in this method; only the base handling
			// runs for them.
			if (op == PdfContentStreamOperatorType.ShowText || op == PdfContentStreamOperatorType.ShowText3 || op == PdfContentStreamOperatorType.ShowText4)
			{
				base.HandleOperator(op, doubleOperands, objectOperands);
			}
			else if (op == PdfContentStreamOperatorType.ShowText2)
			{
				// The array form is rebuilt element by element in ReplaceAddin from its single
				// array operand.
				ReplaceAddin(graphicsState.Peek(), context as StoreContext, objectOperands[0] as PdfCosArray);
			}
			else if (op == PdfContentStreamOperatorType.DisplayXObject)
			{
				// Resolves the XObject name against the current resources dictionary. When the
				// name is not found, or its subtype is neither /Image nor /Form, nothing is
				// written for this operator.
				PdfCosDictionary resources = (context as StoreContext).ListPackage;

				PdfCosName name = objectOperands[0] as PdfCosName;

				PdfCosStream xobject = FindXObjectInResources(resources, name);

				if (xobject != null)
				{
					string subtype = xobject.SelectSolution("/Subtype", "");

					if (subtype == "/Image")
					{
						// The image's pixels are cleared and its stream is re-encoded in place, so
						// the original Do line is written back unchanged.
						SaveRegistry(graphicsState.Peek(), context as MenuLoader, xobject);

						StoreCollection.ConnectPage(_contentStream, name.Value + " Do\n");
					}
					else if (subtype == "/Form")
					{
						// The form's content is filtered recursively and its stream replaced
						// before the Do is written back.
						ReplaceResource(graphicsState.Peek(), context as MenuLoader, xobject);

						StoreCollection.ConnectPage(_contentStream, name.Value + " Do\n");
					}
				}
			}
			else
			{
				base.HandleOperator(op, doubleOperands, objectOperands);

				// Rewinds the source to the operator's start so the copy takes exactly its bytes,
				// wherever the reader was left.
				timerMap.ClearDialog.Position = operatorStartIndex;

				// Copies the span in chunks of at most the buffer size; for example, a 40000-byte
				// span is written as 16384, 16384 and 7232 bytes. The remaining length is reduced
				// by what Read actually returned, not by what was asked for.
				while (operatorLength > 0)
				{
					int readCount = (int)System.Math.Min(operatorLength, _buffer.Length);

					readCount = timerMap.ClearDialog.Read(_buffer, 0, readCount);

					_contentStream.Write(_buffer, 0, readCount);

					operatorLength = operatorLength - readCount;
				}
			}

			_lastOperator = op;
		}

		/// <summary>
		/// Handles one text string shown with the given operator. The string is checked with a zero
		/// starting displacement; when any glyph is redacted it is re-emitted as a TJ array, and
		/// otherwise the operator's source bytes are copied unchanged.
		/// </summary>
		protected internal override void NavigateMenu(PdfGraphicsState managerCore, StoreContext dirPath, PdfCosString resources, PdfContentStreamOperatorType objectState)
		{
			PdfCosArray replaceArray = DeleteTemplate(managerCore, dirPath, resources, 0.0);

			if (replaceArray != null)
			{
				// TJ neither sets spacing nor moves to the next line, so what the quote forms
				// imply is written first, on a line of its own: the spacing " sets, then the line
				// move.
				if (objectState == PdfContentStreamOperatorType.ShowText3 || objectState == PdfContentStreamOperatorType.ShowText4)
				{
					StoreCollection.ConnectPage(_contentStream, "\n");
					if (objectState == PdfContentStreamOperatorType.ShowText4)
					{
						StoreCollection.RebuildPath(_contentStream, managerCore.WordSpacing);
						StoreCollection.ConnectPage(_contentStream, "Tw\n");
						StoreCollection.RebuildPath(_contentStream, managerCore.CharacterSpacing);
						StoreCollection.ConnectPage(_contentStream, "Tc\n");
					}
					StoreCollection.ConnectPage(_contentStream, "T*\n");
				}
				// Serializes the replacement array into the output through a writer bound to the
				// output stream.
				WindowTable contentStreamWriter = new WindowTable(0, _contentStream, new StreamEventArgs(), false);

				replaceArray.Save(contentStreamWriter, 0);


				StoreCollection.ConnectPage(_contentStream, "TJ\n");
			}
			else
			{
				// No glyph was redacted, or the font could not be decoded, so the original
				// operator is copied through in the same way as in HandleOperator.
				timerMap.ClearDialog.Position = operatorStartIndex;

				long operatorLength = (operatorEndIndex - operatorStartIndex);

				while (operatorLength > 0)
				{
					int readCount = (int)System.Math.Min(operatorLength, _buffer.Length);

					readCount = timerMap.ClearDialog.Read(_buffer, 0, readCount);

					_contentStream.Write(_buffer, 0, readCount);

					operatorLength = operatorLength - readCount;
				}
			}
		}

		/// <summary>
		/// Rebuilds a TJ array. Each string is run through DeleteTemplate and replaced by its split
		/// pieces when anything was redacted; numbers and other elements are kept as they are. The
		/// last number seen before a string is passed as that string's starting displacement, and
		/// it is not a running total: in [(ab) -200 (cd) 50 (ef)] the three strings get 0, -200 and
		/// 50.
		/// </summary>
		private void ReplaceAddin(PdfGraphicsState managerCore, StoreContext dirPath, PdfCosArray resources)
		{
			// append new line

			StoreCollection.ConnectPage(_contentStream, "\n");

			PdfCosArray replaceArray = new PdfCosArray();

			double glyphDislaceement = 0;

			for (int index = 0; index < resources.Length; index++)
			{
				PdfCosString textToken = resources[index] as PdfCosString;

				if (textToken != null)
				{
					PdfCosArray arrayRedacted = DeleteTemplate(managerCore, dirPath, textToken, glyphDislaceement);

					if (arrayRedacted != null)
					{
						for (int jndex = 0; jndex < arrayRedacted.Length; jndex++)
						{
							replaceArray.Add(arrayRedacted[jndex]);
						}
					}
					else
					{
						replaceArray.Add(textToken);
					}
				}
				else
				{
					replaceArray.Add(resources[index]);

					PdfCosNumber glyphDisplacementToken = resources[index] as PdfCosNumber;

					if (glyphDisplacementToken != null)
					{
						glyphDislaceement = glyphDisplacementToken.Value;
					}
				}
			}

			WindowTable contentStreamWriter = new WindowTable(0, _contentStream, new StreamEventArgs(), false);

			replaceArray.Save(contentStreamWriter, 0);

			StoreCollection.ConnectPage(_contentStream, "TJ\n");
		}

		/// <summary>
		/// Splits one shown string into kept pieces, with negative displacements standing in for
		/// redacted glyph runs. It returns null when the font has no decoder in CloseStream, has no
		/// metrics in ToggleDatabase, or no glyph is hit; callers take null as a signal to keep the
		/// original string. Glyphs are decoded from the string bytes with the current font, given
		/// the starting displacement as the X of their first corner, and passed through CheckConfig
		/// with the font metrics before being tested against the text-type regions.
		/// </summary>
		private PdfCosArray DeleteTemplate(PdfGraphicsState managerCore, StoreContext dirPath, PdfCosString asset, double articleOline)
		{
			PdfCosArray slots = null;

			byte[] stringBuffer = asset.BinaryValue;

			MenuLoader resources = dirPath as MenuLoader;

			if (dirPath.CloseStream.ContainsKey(managerCore.FontDictionary) == true)
			{
				List<PdfTextGlyph> glyphs = dirPath.CloseStream[managerCore.FontDictionary].HideDisk(stringBuffer);

				for (int byteIndex = 0; byteIndex < glyphs.Count; byteIndex++)
				{
					glyphs[byteIndex].GlyphCorners[0].X = articleOline;
				}

				// TransformedFontSize is the font size times the Y of the point RemovePath returns
				// from the CTM combined with the text matrix; for example, size 10 with Y 1.5
				// gives 15.
				PdfMatrix textMatrixInvert = new PdfMatrix(managerCore.CTM);

				textMatrixInvert.Multiply(managerCore.Tm);

				PdfPoint textRatio = textMatrixInvert.RemovePath();

				PdfTextFragment textFragment = new PdfTextFragment();

				textFragment.FontSize = managerCore.FontSize;

				textFragment.TransformedFontSize = managerCore.FontSize * textRatio.Y;

				textFragment.Glyphs = new PdfTextGlyphCollection(glyphs);

				if (dirPath.ToggleDatabase.ContainsKey(managerCore.FontDictionary) == true)
				{
					PdfFontMetrics fontMetrics = dirPath.ToggleDatabase[managerCore.FontDictionary];

					CheckConfig(textFragment, managerCore, fontMetrics, null);


					// Walks backwards so that removing an entry does not shift the indices still
					// to be visited. Entries with code 0 whose text is a single space are dropped
					// from the fragment's collection.
					for (int glyphIndex = textFragment.Glyphs.Count - 1; glyphIndex >= 0; glyphIndex--)
					{
						if ((textFragment.Glyphs[glyphIndex].EditClient == 0) && (textFragment.Glyphs[glyphIndex].Text == " "))
						{
							textFragment.Glyphs.UpdateRegistry(glyphIndex);
						}
					}

					// Redacted glyph indices are stored as flat (start, count) pairs, and
					// consecutive hits extend the last run; for example, hits at 2, 3, 4 and 7
					// give [2, 3, 7, 1].
					List<int> glyphsArray = new List<int>();

					for (int byteIndex = 0; byteIndex < glyphs.Count; byteIndex++)
					{
						// A glyph is redacted by the first text-type region whose test succeeds,
						// and SaveAction picks which of the two LineType tests is applied to the
						// glyph's corners. The break ends the region scan once a glyph is counted,
						// so no glyph is added twice.
						for (int redactionIndex = 0; redactionIndex < resources.FormatAddin.Count; redactionIndex++)
						{
							if ((resources.GenerateActivator[redactionIndex] & PdfContentRedactType.Text) == PdfContentRedactType.Text)
							{
								if ((resources.SaveAction[redactionIndex] == true && LineType.EditClient(resources.FormatAddin[redactionIndex], glyphs[byteIndex].GlyphCorners) == true) || (resources.SaveAction[redactionIndex] == false && LineType.ClearDialog(resources.FormatAddin[redactionIndex], glyphs[byteIndex].GlyphCorners) == true))
								{
									if (glyphsArray.Count == 0)
									{
										glyphsArray.Add(byteIndex);

										glyphsArray.Add(1);
									}
									else
									{
										int lastIndex = glyphsArray.Count;

										if (glyphsArray[lastIndex - 2] + glyphsArray[lastIndex - 1] == byteIndex)
										{
											glyphsArray[lastIndex - 1] = glyphsArray[lastIndex - 1] + 1;
										}
										else
										{
											glyphsArray.Add(byteIndex);

											glyphsArray.Add(1);
										}
									}

									break;
								}
							}
						}
					}


					if (glyphsArray.Count > 0)
					{
						slots = new PdfCosArray();

						PdfCosString cosString = null;

						List<byte> bytes = new List<byte>();

						double glyphWidth = 0;

						int glyphIndex = 0;

						// For each run, emits the kept glyphs between the previous run and this
						// one as a string, then one number for the run's total width. glyphIndex
						// marks where the next kept span starts.
						for (int byteIndex = 0; byteIndex < glyphsArray.Count; byteIndex = byteIndex + 2)
						{
							int begin = glyphsArray[byteIndex];

							int count = glyphsArray[byteIndex + 1];

							bytes.Clear();

							for (int index = glyphIndex; index < begin; index++)
							{
								// Writes each kept glyph's code big-endian over RegisterFunction
								// bytes; for example, code 0x1234 with two bytes gives 0x12 then
								// 0x34.
								int shift = (glyphs[index].RegisterFunction - 1) * 8;

								for (int jndex = 0; jndex < glyphs[index].RegisterFunction; jndex++)
								{
									bytes.Add((byte)((glyphs[index].EditClient >> shift) & 0xFF));

									shift = shift - 8;
								}
							}

							if (bytes.Count > 0)
							{
								cosString = new PdfCosString();

								cosString.BinaryValue = bytes.ToArray();

								slots.Add(cosString);
							}

							glyphWidth = 0;

							for (int index = begin; index < (begin + count); index++)
							{
								glyphWidth = glyphWidth + glyphs[index].Width;
							}

							if (glyphWidth > 0)
							{
								// Converts the run's width into a TJ displacement in thousandths
								// of the transformed font size. It is negated so the following
								// text moves forward by the removed width; for example, width 6 at
								// transformed size 12 gives -500.
								PdfCosNumber glyphDisplacementToken = new PdfCosNumber(-glyphWidth * 1000.0 / textFragment.TransformedFontSize);

								slots.Add(glyphDisplacementToken);
							}

							glyphIndex = (begin + count);
						}


						// The glyphs after the last run, up to the end of the string, form the
						// final kept piece.
						glyphWidth = 0;

						bytes.Clear();

						for (int index = glyphIndex; index < glyphs.Count; index++)
						{
							int shift = (glyphs[index].RegisterFunction - 1) * 8;

							for (int jndex = 0; jndex < glyphs[index].RegisterFunction; jndex++)
							{
								bytes.Add((byte)((glyphs[index].EditClient >> shift) & 0xFF));

								shift = shift - 8;
							}
						}

						if (bytes.Count > 0)
						{
							cosString = new PdfCosString();

							cosString.BinaryValue = bytes.ToArray();

							slots.Add(cosString);
						}
					}
				}
			}

			return slots;
		}

		/// <summary>
		/// Clears the pixels of an image XObject that fall inside image-type regions, then rewrites
		/// its stream. The image's unit square is mapped to the page through the CTM, and each
		/// region's EditClient yields vertices. These are mapped back into the unit square and then
		/// into pixel coordinates. The image is decoded once, at the first region that yields
		/// vertices.
		/// </summary>
		private void SaveRegistry(PdfGraphicsState managerCore, MenuLoader dirPath, PdfCosStream activeUrl)
		{
			PdfPoint[] imageCorners = { new PdfPoint(0.0, 0.0), new PdfPoint(1.0, 0.0), new PdfPoint(1.0, 1.0), new PdfPoint(0.0, 1.0) };

			managerCore.CTM.TransformPoints(imageCorners);

			PdfVisualImage redactedImage = null;

			for (int redactionIndex = 0; redactionIndex < dirPath.FormatAddin.Count; redactionIndex++)
			{
				if ((dirPath.GenerateActivator[redactionIndex] & PdfContentRedactType.Image) == PdfContentRedactType.Image)
				{
					PdfPoint[] redactedVertices = dirPath.FormatAddin[redactionIndex].EditClient(imageCorners);

					if ((redactedVertices != null) && (redactedVertices.Length > 0))
					{
						managerCore.CTM.InverseTransformPoints(redactedVertices);

						if (redactedImage == null)
						{
							redactedImage = PdfImageDecoder.CheckDialog(activeUrl, true);

							// Returning here leaves the stream as it was, since no pixel has been
							// changed when the first decode happens.
							if (redactedImage.ImageFormat == PdfVisualImageFormat.Jpeg2000)
							{
								return;
							}
						}

						// The box starts inverted, with each minimum at the far edge and each
						// maximum at zero, so the first vertex always narrows it.
						int rectY1 = redactedImage.Height - 1;

						int rectY2 = 0;

						int rectX1 = redactedImage.Width - 1;

						int rectX2 = 0;

						for (int index = 0; index < redactedVertices.Length; index++)
						{
							// Unit X is scaled to columns 0 to Width-1 with rounding and clamping.
							// Y is flipped because image rows run top-down while unit space runs
							// bottom-up. For example, Width 101 and X 0.25 give 25.5, truncated to
							// column 25; Height 101 and Y 0.25 give row 75.
							redactedVertices[index].X = (int)(redactedVertices[index].X * (redactedImage.Width - 1) + 0.5);
							redactedVertices[index].X = (redactedVertices[index].X < 0) ? 0 : ((redactedVertices[index].X > redactedImage.Width - 1) ? redactedImage.Width - 1 : redactedVertices[index].X);

							redactedVertices[index].Y = (int)((1 - redactedVertices[index].Y) * (redactedImage.Height - 1) + 0.5);
							redactedVertices[index].Y = (redactedVertices[index].Y < 0) ? 0 : ((redactedVertices[index].Y > redactedImage.Height - 1) ? redactedImage.Height - 1 : redactedVertices[index].Y);

							if (redactedVertices[index].X < rectX1)
							{
								rectX1 = (int)redactedVertices[index].X;
							}

							if (redactedVertices[index].X > rectX2)
							{
								rectX2 = (int)redactedVertices[index].X;
							}

							if (redactedVertices[index].Y < rectY1)
							{
								rectY1 = (int)redactedVertices[index].Y;
							}

							if (redactedVertices[index].Y > rectY2)
							{
								rectY2 = (int)redactedVertices[index].Y;
							}
						}

						// Four vertices whose diagonals span equal X and equal Y distances are
						// treated as a rectangle. A rectangle covering every pixel clears the
						// whole image; any other clears only its bounding box.
						if ((redactedVertices.Length == 4) && (System.Math.Abs(redactedVertices[0].X - redactedVertices[2].X) == System.Math.Abs(redactedVertices[1].X - redactedVertices[3].X)) && (System.Math.Abs(redactedVertices[0].Y - redactedVertices[2].Y) == System.Math.Abs(redactedVertices[1].Y - redactedVertices[3].Y)))
						{
							if (rectX1 == 0 && rectX2 == redactedImage.Width - 1 && rectY1 == 0 && rectY2 == redactedImage.Height - 1)
							{
								redactedImage.CopyCondition();
							}
							else
							{
								redactedImage.TestStream(rectX1, rectY1, rectX2, rectY2);
							}
						}
						else
						{
							// Any other polygon is scan-converted. There is one slot per row of
							// the bounding box, filled by tracing each edge, including the closing
							// edge from the last vertex back to the first. Then each row that
							// received an entry is cleared between its two recorded X values.
							int[][] intersections = new int[rectY2 - rectY1 + 1][];

							for (int index = 0; index < redactedVertices.Length - 1; index++)
							{
								UnregisterProject((int)redactedVertices[index].X, (int)redactedVertices[index].Y, (int)redactedVertices[index + 1].X, (int)redactedVertices[index + 1].Y, intersections, rectY1);
							}

							UnregisterProject((int)redactedVertices[redactedVertices.Length - 1].X, (int)redactedVertices[redactedVertices.Length - 1].Y, (int)redactedVertices[0].X, (int)redactedVertices[0].Y, intersections, rectY1);


							for (int index = 0; index < intersections.Length; index++)
							{
								if (intersections[index] != null)
								{
									redactedImage.DeployMenuItem(intersections[index][0], intersections[index][1], index + rectY1);
								}
							}
						}
					}
				}
			}

			if (redactedImage != null)
			{
				// One bit per pixel overall means a bilevel image. It is re-encoded with CCITT
				// when the existing filter name contains CCITT or CCF, and with Flate otherwise.
				if ((redactedImage.BitsPerComponent * redactedImage.ColorSpace.ColorComponentCount) == 1)
				{
					string filter = activeUrl.SelectSolution("/Filter", "");

					if ((filter.IndexOf("CCITT") != -1) || (filter.IndexOf("CCF") != -1))
					{
						CcittEncoder ccittEncoder = new CcittEncoder(redactedImage.Width, redactedImage.Height, redactedImage.ImageStream);

						activeUrl.InternalStream = ccittEncoder.Encode();

						activeUrl[PdfNames.Filter] = PdfNames.CCITTFaxDecode;


						PdfCosDictionary decodeParams = activeUrl[PdfNames.DecodeParms] as PdfCosDictionary;

						if (decodeParams == null)
						{
							decodeParams = new PdfCosDictionary();

							activeUrl[PdfNames.DecodeParms] = decodeParams;
						}

						decodeParams[PdfNames.BlackIs1] = PdfCosBoolean.True;

						// Predictor is removed because it only applies to Flate and LZW data.
						decodeParams[PdfNames.Predictor] = null;
					}
					else
					{
						// The stream is replaced with the new output, and DecodeParms is removed
						// so no earlier predictor or CCITT parameters apply to the new data.
						activeUrl.InternalStream = MemoryLoader.ProcessControl(redactedImage.ImageStream);

						activeUrl[PdfNames.Filter] = PdfNames.FlateDecode;

						activeUrl[PdfNames.DecodeParms] = null;
					}
				}
				else
				{
					activeUrl.InternalStream = MemoryLoader.ProcessControl(redactedImage.ImageStream);

					activeUrl[PdfNames.Filter] = PdfNames.FlateDecode;

					activeUrl[PdfNames.DecodeParms] = null;
				}
			}
		}

		/// <summary>
		/// Traces one polygon edge into the per-row table, recording the X where the edge meets
		/// each row. Slot [0] takes the first X recorded for a row, with [1] set to -1; any later X
		/// overwrites [1]. Rows are indexed from Yoffset, the top of the bounding box. Each edge
		/// covers rows y1 through y2-1 once ordered, so its lower endpoint row is left to an edge
		/// that starts there.
		/// </summary>
		private void UnregisterProject(int x1, int y1, int x2, int y2, int[][] intersections, int Yoffset)
		{
			// Orders the endpoints so that y grows along the edge; x is swapped along with y so
			// the edge itself stays the same.
			if (y2 < y1)
			{
				int temp = y1;

				y1 = y2;
				y2 = temp;

				temp = x1;
				x1 = x2;
				x2 = temp;
			}

			int xDist;

			int yDist = y2 - y1;

			int xDir = ((xDist = x2 - x1) > 0) ? 1 : -1;

			
			// A horizontal edge records only x1, at its single row.
			if (yDist <= 0) 
			{ // it's just a single point
				if (intersections[y2 - Yoffset] == null) 
				{
					intersections[y2 - Yoffset] = new int[2];
					intersections[y2 - Yoffset][0] = x1;
					intersections[y2 - Yoffset][1] = -1;
				}
				else
				{
					intersections[y2 - Yoffset][1] = x1;
				}

				return;
			}

			int xErr;
			int xMag;

			
			// The remaining cases step one row at a time. A vertical edge keeps x fixed, a
			// 45-degree edge moves x by one each row, and steeper or shallower edges use an
			// integer error term.
			if ((xMag = System.Math.Abs(xDist)) == 0) 
			{ // vertical line
				for (int index = yDist; index > 0; index--) 
				{
					if (intersections[y1 - Yoffset + yDist - index] == null) 
					{
						intersections[y1 - Yoffset + yDist - index] = new int[2];
						intersections[y1 - Yoffset + yDist - index][0] = x1;
						intersections[y1 - Yoffset + yDist - index][1] = -1;
					}
					else
					{
						intersections[y1 - Yoffset + yDist - index][1] = x1;
					}
				}

				return;
			}
			else if (xMag == yDist) 
			{ // a nice line
				for (int index = yDist; index > 0; index--) 
				{
					if (intersections[y1 - Yoffset + yDist - index] == null) 
					{
						intersections[y1 - Yoffset + yDist - index] = new int[2];
						intersections[y1 - Yoffset + yDist - index][0] = x1;
						intersections[y1 - Yoffset + yDist - index][1] = -1;
					} 
					else
					{
						intersections[y1 - Yoffset + yDist - index][1] = x1;
					}

					x1 = x1 + xDir;
				}

				return;
			}
			else if (yDist > xMag) 
			{ // y step by 1
				// On a steep edge x moves by at most one per row, stepping when the accumulated
				// error exceeds zero. For example, from (0,0) to (2,4) the rows get x 0, 1, 1 and
				// 2. For leftward edges the error starts at 1-yDist, which delays each step.
				if (xDist >= 0)
				{
					xErr = 0;
				}
				else
				{
					xErr = 1 - yDist;
				}

				for (int index = yDist; index > 0; index--) 
				{
					if (intersections[y1 - Yoffset + yDist - index] == null) 
					{
						intersections[y1 - Yoffset + yDist - index] = new int[2];
						intersections[y1 - Yoffset + yDist - index][0] = x1;
						intersections[y1 - Yoffset + yDist - index][1] = -1;
					} 
					else 
					{
						intersections[y1 - Yoffset + yDist - index][1] = x1;
					}

					if ((xErr = xErr + xMag) > 0) 
					{
						x1 = x1 + xDir;
						xErr = xErr - yDist;
					}
				}

				return;
			}

			// On a shallow edge x advances by the whole quotient each row, plus one more whenever
			// the remainder's error passes zero. For example, from (0,0) to (10,3) the quotient is
			// 3, the remainder is 1, and the rows get x 0, 4 and 7.
			int xChange = xMag / yDist * xDir; // amount for x to change

			int xRemainder = xMag % yDist;

			if (xDist >= 0) 
			{
				xErr = 0;
			}
			else
			{
				xErr = 1 - yDist;
			}

			for (int index = yDist; index > 0; index--) 
			{
				if (intersections[y1 - Yoffset + yDist - index] == null) 
				{
					intersections[y1 - Yoffset + yDist - index] = new int[2];
					intersections[y1 - Yoffset + yDist - index][0] = x1;
					intersections[y1 - Yoffset + yDist - index][1] = -1;
				}
				else
				{
					intersections[y1 - Yoffset + yDist - index][1] = x1;
				}

				x1 = x1 + xChange;

				if ((xErr = xErr + xRemainder) > 0) 
				{
					x1 = x1 + xDir;
					xErr = xErr - yDist;
				}
			}
		}

		/// <summary>
		/// Redacts a form XObject by running a nested filter over its decoded content and replacing
		/// the stream with the filtered result. When the form has a /Matrix, that matrix is applied
		/// to the CTM of a new state built from the current one, rather than to the caller's state
		/// object.
		/// </summary>
		private void ReplaceResource(PdfGraphicsState managerCore, MenuLoader dirPath, PdfCosStream activeUrl)
		{
			PdfCosArray formMatrixArray = activeUrl[PdfNames.Matrix] as PdfCosArray;

			if (formMatrixArray != null)
			{
				PdfMatrix formMatrix = new PdfMatrix(formMatrixArray.ReplaceContext());

				managerCore = new PdfGraphicsState(managerCore);

				managerCore.CTM.Multiply(formMatrix);
			}

			ServerList resourceRedactFilter = new ServerList(managerCore);

			// The nested context takes the form stream itself plus all three region lists,
			// appended in the same order so their indices still line up.
			MenuLoader resourceRedactContext = new MenuLoader(activeUrl);


			resourceRedactContext.FormatAddin.AddRange(dirPath.FormatAddin);

			resourceRedactContext.GenerateActivator.AddRange(dirPath.GenerateActivator);

			resourceRedactContext.SaveAction.AddRange(dirPath.SaveAction);


			resourceRedactFilter.Context = resourceRedactContext;

			resourceRedactFilter.ListToolbox = new PdfBlockStream();

			// After parsing, the nested output is rewound so the compression step reads it from
			// the start.
			resourceRedactFilter.ParseContent(activeUrl.DecodedStream, true, true);


			resourceRedactFilter.ListToolbox.Position = 0;

			// The stream is labelled FlateDecode and any old DecodeParms are removed before the
			// filtered bytes are stored.
			activeUrl[PdfNames.Filter] = PdfNames.FlateDecode;

			activeUrl[PdfNames.DecodeParms] = null;

			activeUrl.InternalStream = MemoryLoader.ProcessControl(resourceRedactFilter.ListToolbox);
		}

		#endregion
	}
}
