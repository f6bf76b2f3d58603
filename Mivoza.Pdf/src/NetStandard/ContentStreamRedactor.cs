using System;
using System.Collections.Generic;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Core.Encodings;
using Mivoza.Pdf.Core.Filters;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Content;
using Mivoza.Pdf.Graphics.Operators;
using Mivoza.Pdf.Imaging;
using Mivoza.Pdf.Redaction;

namespace Mivoza.Pdf.NetStandard
{
	/// <summary>
	/// Rewrites a content stream into outputStream, copying each operator's source bytes unchanged
	/// except text-showing operators and XObject invocations, which are redacted first.
	/// </summary>
	internal class ContentStreamRedactor : TextFragmentExtractionParser
	{
		private PdfContentStreamOperatorType lastOperator;
		private byte[] copyBuffer;

		private PdfBlockStream outputStream;

		#region Constructors
		internal ContentStreamRedactor(PdfContentStreamContainer container)
		{
			SetContentStreamContainer(container);
			outputStream = new PdfBlockStream();
			// A 16 KB scratch buffer reused for copying operator byte ranges, so no buffer is
			// allocated per operator.
			copyBuffer = new byte[0x4000];

		}

		internal ContentStreamRedactor(PdfContentStreamContainer container, PdfGraphicsState initialState)
			: base(container, initialState, -1)
		{
			outputStream = new PdfBlockStream();
			copyBuffer = new byte[0x4000];
		}

		#endregion
		internal PdfBlockStream OutputStream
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
		#region Public Methods
		#region Public Override Methods
		/// <summary>
		/// Most operators are copied verbatim from the source stream between operatorStartIndex and
		/// operatorEndIndex.
		/// </summary>
		public override void HandleOperator(PdfContentStreamOperatorType op, double[] doubleOperands, List<PdfCosObject> objectOperands)
		{
			long remaining = operatorEndIndex - operatorStartIndex;
			if (op == PdfContentStreamOperatorType.ShowText || op == PdfContentStreamOperatorType.ShowText3 || op == PdfContentStreamOperatorType.ShowText4)
			{
				// These operators are rewritten through the FreeResource override, so their source
				// bytes are not copied here.
				base.HandleOperator(op, doubleOperands, objectOperands);
			}
			else if (op == PdfContentStreamOperatorType.ShowText2)
			{
				// A TJ array is rebuilt element by element and written out in place of the
				// original operator.
				WriteTextArray(graphicsState.Peek(), context as ExtractionResources, objectOperands[0] as PdfCosArray);
			}
			else if (op == PdfContentStreamOperatorType.DisplayXObject)
			{
				PdfCosDictionary resources = (context as ExtractionResources).Resources;
				PdfCosName xobjectName = objectOperands[0] as PdfCosName;
				// A name absent from the XObject resources writes nothing, so that Do is dropped
				// from the output.
				PdfCosStream xobject = PdfContentStreamContainer.SaveEditor(resources, PdfNames.XObject, xobjectName) as PdfCosStream;
				if (xobject != null)
				{
					string subtype = xobject.SelectSolution("/Subtype", "");
					if (subtype == "/Image")
					{
						RedactImage(graphicsState.Peek(), context as RedactionContext, xobject);
						// The XObject stream is modified in place, so the original Do invocation
						// stays valid and is written back unchanged.
						PdfTokenWriter.ConnectPage(outputStream, xobjectName.Value + " Do\n");
					}
					else if (subtype == "/Form")
					{
						RedactForm(graphicsState.Peek(), context as RedactionContext, xobject);
						PdfTokenWriter.ConnectPage(outputStream, xobjectName.Value + " Do\n");
					}
				}
			}
			else if (op == PdfContentStreamOperatorType.BeginImage)
			{
				base.HandleOperator(op, doubleOperands, objectOperands);
				// The base call has read past the inline image data, so the end is taken from the
				// stream position and the whole BI...EI block is copied raw.
				operatorEndIndex = nameAvailable.Stream.Position;
				nameAvailable.Stream.Position = operatorStartIndex;
				remaining = operatorEndIndex - operatorStartIndex;
				while (remaining > 0)
				{
					// Reads are capped at the buffer size, and the loop repeats until the whole
					// operator range is copied.
					int count = (int)Math.Min(remaining, (long)this.copyBuffer.Length);
					count = nameAvailable.Stream.Read(this.copyBuffer, 0, count);
					outputStream.Write(this.copyBuffer, 0, count);
					remaining -= count;
				}
			}
			else
			{
				base.HandleOperator(op, doubleOperands, objectOperands);
				nameAvailable.Stream.Position = operatorStartIndex;
				while (remaining > 0)
				{
					int count = (int)Math.Min(remaining, (long)this.copyBuffer.Length);
					count = nameAvailable.Stream.Read(this.copyBuffer, 0, count);
					outputStream.Write(this.copyBuffer, 0, count);
					remaining -= count;
				}
			}
			lastOperator = op;
		}

		/// <summary>
		/// Called for a single-string text operator; a redacted result is written as a TJ array,
		/// otherwise the original bytes are kept.
		/// </summary>
		protected internal override void AddStringFragment(PdfGraphicsState state, ExtractionResources symbols, PdfCosString text, PdfContentStreamOperatorType op, int index)
		{
			PdfCosArray array = RedactTextString(state, symbols, text, 0.0);
			if (array != null)
			{
				// TJ neither sets spacing nor moves to the next line, so what the quote forms
				// imply is written first, on a line of its own: the spacing " sets, then the line
				// move.
				if (op == PdfContentStreamOperatorType.ShowText3 || op == PdfContentStreamOperatorType.ShowText4)
				{
					PdfTokenWriter.ConnectPage(outputStream, "\n");
					if (op == PdfContentStreamOperatorType.ShowText4)
					{
						PdfOperatorWriter.WriteWordSpacing(outputStream, state.WordSpacing);
						PdfOperatorWriter.WriteCharacterSpacing(outputStream, state.CharacterSpacing);
					}
					PdfTokenWriter.ConnectPage(outputStream, "T*\n");
				}
				PdfSaveContext writer = new PdfSaveContext(0, outputStream, new PassThroughSecurityHandler(), false);
				array.Save(writer, 0L);
				PdfTokenWriter.ConnectPage(outputStream, "TJ\n");
			}
			else
			{
				nameAvailable.Stream.Position = operatorStartIndex;
				long remaining = operatorEndIndex - operatorStartIndex;
				while (remaining > 0L)
				{
					int count = (int)Math.Min(remaining, (long)this.copyBuffer.Length);
					count = nameAvailable.Stream.Read(this.copyBuffer, 0, count);
					outputStream.Write(this.copyBuffer, 0, count);
					remaining -= count;
				}
			}
		}
		#endregion
		#region Private Methods
		/// <summary>
		/// Rebuilds a TJ array, keeping kerning numbers and replacing each string with its redacted
		/// parts.
		/// </summary>
		private void WriteTextArray(PdfGraphicsState state, ExtractionResources symbols, PdfCosArray textArray)
		{
			PdfTokenWriter.ConnectPage(outputStream, "\n");
			PdfCosArray array = new PdfCosArray();
			double offset = 0.0;
			int i;
			for (i = 0; i < textArray.Length; i++)
			{
				PdfCosString text = textArray[i] as PdfCosString;
				if (text != null)
				{
					PdfCosArray parts = RedactTextString(state, symbols, text, offset);
					if (parts != null)
					{
						int index = 0;
						while (index < parts.Length)
						{
							array.Add(parts[index]);
							index++;
						}
					}
					else
					{
						array.Add(text);
					}
				}
				else
				{
					array.Add(textArray[i]);
					PdfCosNumber number = textArray[i] as PdfCosNumber;
					if (number != null)
					{
						// The latest kerning number becomes the starting x of the next string's
						// glyphs.
						offset = number.Value;
					}
				}
			}
			PdfSaveContext writer = new PdfSaveContext(0, outputStream, new PassThroughSecurityHandler(), false);
			array.Save(writer, 0L);
			PdfTokenWriter.ConnectPage(outputStream, "TJ\n");
		}

		/// <summary>
		/// Returns null when nothing is redacted or the font is unknown; otherwise an array of kept
		/// byte strings and negative spacing numbers that cover the removed glyphs.
		/// </summary>
		private PdfCosArray RedactTextString(PdfGraphicsState state, ExtractionResources symbols, PdfCosString text, double offset)
		{
			PdfCosArray array = null;
			byte[] binaryValue = text.BinaryValue;
			RedactionContext service = symbols as RedactionContext;
			if (state.FontDictionary == null)
			{
				return array;
			}

			if (!symbols.TextConverters.ContainsKey(state.FontDictionary))
			{
				return array;
			}

			List<PdfTextGlyph> glyphs = symbols.TextConverters[state.FontDictionary].DecodeToGlyphs(binaryValue);
			for (int i = 0; i < glyphs.Count; i++)
			{
				// Sets the first corner x of every glyph to the same offset.
				glyphs[i].GlyphCorners[0].X = offset;
			}

			PdfMatrix matrix = new PdfMatrix(state.CTM);
			matrix.Multiply(state.Tm);
			PdfPoint scale = matrix.GetScaleFactor();
			PdfTextFragment fragment = new PdfTextFragment(contentStreamContainer);
			fragment.FontSize = state.FontSize;
			// The font size is scaled by the combined CTM·Tm vertical factor, so spacing is
			// computed in device units.
			fragment.TransformedFontSize = state.FontSize * scale.Y;
			fragment.Glyphs = new PdfTextGlyphCollection(glyphs);
			if (symbols.FontMetrics.ContainsKey(state.FontDictionary))
			{
				PdfFontMetrics metrics = symbols.FontMetrics[state.FontDictionary];
				LayoutFragment(fragment, state, metrics, null);
				for (int j = fragment.Glyphs.Count - 1; j >= 0; j--)
				{
					// Zero-code space glyphs are removed from the fragment walked backwards, so
					// the removals do not shift indexes still to be visited.
					if (fragment.Glyphs[j].UpdateAspect == 0 && fragment.Glyphs[j].Text == " ")
					{
						fragment.Glyphs.UpdateRegistry(j);
					}
				}
				List<int> runs = new List<int>();
				for (int k = 0; k < glyphs.Count; k++)
				{
					for (int l = 0; l < service.SplitQueue.Count; l++)
					{
						// The per-area flag selects which overlap test is used for a glyph; only
						// areas whose types include Text are checked.
						if ((service.PublishServer[l] & PdfContentRedactType.Text) != 0 && ((service.ChangePlugin[l] && PdfOperatorWriter.SearchPartition(service.SplitQueue[l], glyphs[k].GlyphCorners)) || (!service.ChangePlugin[l] && PdfOperatorWriter.AreAllPointsInRectangle(service.SplitQueue[l], glyphs[k].GlyphCorners))))
						{
							// runs stores (start, length) pairs; a glyph next to the previous run
							// extends it. Example: glyphs 3,4,7 give [3,2,7,1].
							if (runs.Count == 0)
							{
								runs.Add(k);
								runs.Add(1);
								break;
							}

							int runCount = runs.Count;
							if (runs[runCount - 2] + runs[runCount - 1] == k)
							{
								runs[runCount - 1]++;
								break;
							}

							runs.Add(k);
							runs.Add(1);
							break;
						}
					}
				}

				if (runs.Count > 0)
				{
					array = new PdfCosArray();
					PdfCosString keptText = null;
					List<byte> bytes = new List<byte>();
					double width = 0.0;
					int nextGlyph = 0;
					for (int m = 0; m < runs.Count; m += 2)
					{
						int runStart = runs[m];
						int runLength = runs[m + 1];
						bytes.Clear();
						for (int n = nextGlyph; n < runStart; n++)
						{
							// Each glyph's code is written back big-endian using CopyStream bytes;
							// a 2-byte code 0x0102 gives 01 02.
							int shift = (glyphs[n].CopyStream - 1) * 8;
							for (int b = 0; b < glyphs[n].CopyStream; b++)
							{
								bytes.Add((byte) ((glyphs[n].UpdateAspect >> shift) & 0xff));
								shift -= 8;
							}
						}

						if (bytes.Count > 0)
						{
							keptText = new PdfCosString();
							keptText.BinaryValue = bytes.ToArray();
							array.Add(keptText);
						}

						width = 0.0;
						for (int g = runStart; g < (runStart + runLength); g++)
						{
							width += glyphs[g].Width;
						}

						if (width > 0.0)
						{
							// A negative TJ number moves forward in thousandths of text space.
							// Example: width 6 at size 12 gives -500.
							PdfCosNumber number = new PdfCosNumber(-width * 1000.0 / fragment.TransformedFontSize);
							array.Add(number);
						}

						nextGlyph = runStart + runLength;
					}

					width = 0.0;
					bytes.Clear();
					// Glyphs after the last redacted run are kept as a trailing string.
					for (int n = nextGlyph; n < glyphs.Count; n++)
					{
						int shift = (glyphs[n].CopyStream - 1) * 8;
						for (int b = 0; b < glyphs[n].CopyStream; b++)
						{
							bytes.Add((byte) ((glyphs[n].UpdateAspect >> shift) & 0xff));
							shift -= 8;
						}
					}

					if (bytes.Count > 0)
					{
						keptText = new PdfCosString();
						keptText.BinaryValue = bytes.ToArray();
						array.Add(keptText);
					}
				}
			}
			return array;
		}

		private void RedactImage(PdfGraphicsState state, RedactionContext service, PdfCosStream imageStream)
		{
			// The unit square is an image's own space; mapping it through the CTM gives the
			// image's placement on the page.
			PdfPoint[] corners = new PdfPoint[] { new PdfPoint(0.0, 0.0), new PdfPoint(1.0, 0.0), new PdfPoint(1.0, 1.0), new PdfPoint(0.0, 1.0) };
			state.CTM.TransformPoints(corners);
			PdfVisualImage image = null;
			for (int i = 0; i < service.SplitQueue.Count; i++)
			{
				if ((service.PublishServer[i] & PdfContentRedactType.Image) != 0)
				{
					PdfPoint[] clipped = service.SplitQueue[i].CloneArrayArray(corners);
					if ((clipped != null) && (clipped.Length != 0))
					{
						// The clipped polygon is mapped back into unit image space before it is
						// turned into pixels.
						state.CTM.InverseTransformPoints(clipped);
						if (image == null)
						{
							// The image is decoded once, only when the first area hits it.
							image = PdfImageDecoder.RebuildControl(imageStream);
						}

						int minY = image.Height - 1;
						int maxY = 0;
						int minX = image.Width - 1;
						int maxX = 0;
						for (int j = 0; j < clipped.Length; j++)
						{
							clipped[j].X = (int)((clipped[j].X * (image.Width - 1)) + 0.5);
							clipped[j].X = (clipped[j].X < 0.0) ? 0.0 : ((clipped[j].X > (image.Width - 1)) ? ((image.Width - 1)) : clipped[j].X);
							// Y is flipped because unit space rises upward while pixel rows run
							// downward.
							clipped[j].Y = (int)(((1.0 - clipped[j].Y) * (image.Height - 1)) + 0.5);
							clipped[j].Y = (clipped[j].Y < 0.0) ? 0.0 : ((clipped[j].Y > (image.Height - 1)) ? ((image.Height - 1)) : clipped[j].Y);
							if (clipped[j].X < minX)
							{
								minX = (int)clipped[j].X;
							}

							if (clipped[j].X > maxX)
							{
								maxX = (int)clipped[j].X;
							}

							if (clipped[j].Y < minY)
							{
								minY = (int)clipped[j].Y;
							}

							if (clipped[j].Y > maxY)
							{
								maxY = (int)clipped[j].Y;
							}
						}

						// A four-point polygon with equal diagonal extents is treated as a
						// rectangle; full coverage clears the whole image.
						if (((clipped.Length == 4) && (Math.Abs((double)(clipped[0].X - clipped[2].X)) == Math.Abs((double)(clipped[1].X - clipped[3].X)))) && (Math.Abs((double)(clipped[0].Y - clipped[2].Y)) == Math.Abs((double)(clipped[1].Y - clipped[3].Y))))
						{
							if (minX == 0)
							{
								if (maxX == (image.Width - 1))
								{
									if (minY == 0)
									{
										if (maxY == (image.Height - 1))
										{
											image.CopyCondition();
											continue;
										}
									}
								}
							}

							image.TestStream(minX, minY, maxX, maxY);
						}
						else
						{
							// Otherwise the polygon is scan-filled with one span per row, indexed
							// from minY.
							int[][] spans = new int[(maxY - minY) + 1][];
							for (int k = 0; k < (clipped.Length - 1); k++)
							{
								this.FillEdge((int)clipped[k].X, (int)clipped[k].Y, (int)clipped[k + 1].X, (int)clipped[k + 1].Y, spans, minY);
							}

							this.FillEdge((int)clipped[clipped.Length - 1].X, (int)clipped[clipped.Length - 1].Y, (int)clipped[0].X, (int)clipped[0].Y, spans, minY);
							for (int m = 0; m < spans.Length; m++)
							{
								if (spans[m] != null)
								{
									image.DeployMenuItem(spans[m][0], spans[m][1], m + minY);
								}
							}
						}
					}
				}
			}

			if (image != null)
			{
				// One-bit images are re-encoded with CCITT only when the source filter already
				// named CCITT.
				if (image.IsImageMask || ((image.BitsPerComponent * image.ColorSpace.ColorComponentCount) == 1))
				{
					string filter = imageStream.SelectSolution("/Filter", "");
					if ((filter.IndexOf("CCITT") != -1) || (filter.IndexOf("CCF") != -1))
					{
						CcittEncoder encoder = new CcittEncoder(image.Width, image.Height, image.ImageStream, true);
						imageStream.InternalStream = encoder.Encode();
						imageStream[PdfNames.Filter] = PdfNames.CCITTFaxDecode;
						PdfCosDictionary dictionary = imageStream[PdfNames.DecodeParms] as PdfCosDictionary;
						if (dictionary == null)
						{
							dictionary = new PdfCosDictionary();
							imageStream[PdfNames.DecodeParms] = dictionary;
						}

						dictionary[PdfNames.BlackIs1] = PdfCosBoolean.True;
						dictionary[PdfNames.Predictor] = null;
					}
					else
					{
						if (image.IsImageMask)
						{
							byte[] strip = (image.ImageStream as PdfImageStream).Strips[0];
							for (int n = 0; n < strip.Length; n++)
							{
								// Mask bits are inverted before Flate encoding.
								strip[n] = (byte) ~strip[n];
							}
						}

						imageStream.InternalStream = Filter.QuoteResource(image.ImageStream);
						imageStream[PdfNames.Filter] = PdfNames.FlateDecode;
						imageStream[PdfNames.DecodeParms] = null;
					}
				}
				else
				{
					imageStream.InternalStream = Filter.QuoteResource(image.ImageStream);
					imageStream[PdfNames.Filter] = PdfNames.FlateDecode;
					imageStream[PdfNames.DecodeParms] = null;
				}
			}
		}

		/// <summary>
		/// Walks an edge top to bottom in Bresenham style, putting x into a row's first slot and
		/// then its second.
		/// </summary>
		private void FillEdge(int x0, int y0, int x1, int y1, int[][] spans, int minY)
		{
			if (y0 > y1)
			{
				int temp = y0;
				y0 = y1;
				y1 = temp;
				temp = x0;
				x0 = x1;
				x1 = temp;
			}

			int dx;
			int step;
			if ((dx = x1 - x0) > 0)
			{
				step = 1;
			}
			else
			{
				step = -1;
			}

			int dy;
			if ((dy = y1 - y0) <= 0)
			{
				// A horizontal edge sets only row y1, using x0.
				if (spans[y1 - minY] == null)
				{
					spans[y1 - minY] = new int[2];
					spans[y1 - minY][0] = x0;
					spans[y1 - minY][1] = -1;
				}
				else
				{
					spans[y1 - minY][1] = x0;
				}
			}
			else
			{
				int absDx;
				if ((absDx = Math.Abs(dx)) == 0)
				{
					for (int i = dy; i > 0; i--)
					{
						if (spans[y0 - minY + dy - i] == null)
						{
							spans[y0 - minY + dy - i] = new int[2];
							spans[y0 - minY + dy - i][0] = x0;
							spans[y0 - minY + dy - i][1] = -1;
						}
						else
						{
							spans[y0 - minY + dy - i][1] = x0;
						}
					}
				}
				else if (absDx == dy)
				{
					for (int j = dy; j > 0; j--)
					{
						if (spans[y0 - minY + dy - j] == null)
						{
							spans[y0 - minY + dy - j] = new int[2];
							spans[y0 - minY + dy - j][0] = x0;
							spans[y0 - minY + dy - j][1] = -1;
						}
						else
						{
							spans[y0 - minY + dy - j][1] = x0;
						}

						x0 += step;
					}
				}
				else
				{
					if (dy > absDx)
					{
						int error;
						if (dx >= 0)
						{
							error = 0;
						}
						else
						{
							error = -dy + 1;
						}

						for (int m = dy; m > 0; m--)
						{
							if (spans[y0 - minY + dy - m] == null)
							{
								spans[y0 - minY + dy - m] = new int[2];
								spans[y0 - minY + dy - m][0] = x0;
								spans[y0 - minY + dy - m][1] = -1;
							}
							else
							{
								spans[y0 - minY + dy - m][1] = x0;
							}

							if ((error += absDx) > 0)
							{
								x0 += step;
								error -= dy;
							}
						}
					}
					else
					{
						// For shallow edges x moves by a whole step per row, and the remainder
						// builds up an error term. Example: dx 7, dy 2 gives increment 3,
						// remainder 1.
						int increment = (absDx / dy) * step;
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

						for (int k = dy; k > 0; k--)
						{
							if (spans[y0 - minY + dy - k] == null)
							{
								spans[y0 - minY + dy - k] = new int[2];
								spans[y0 - minY + dy - k][0] = x0;
								spans[y0 - minY + dy - k][1] = -1;
							}
							else
							{
								spans[y0 - minY + dy - k][1] = x0;
							}

							x0 += increment;
							if ((error += remainder) > 0)
							{
								x0 += step;
								error -= dy;
							}
						}
					}
				}
			}
		}

		private void RedactForm(PdfGraphicsState state, RedactionContext service, PdfCosStream formStream)
		{
			// The form's /Matrix is applied to a copy of the state so the caller's CTM stays
			// unchanged.
			PdfCosArray array = formStream[PdfNames.Matrix] as PdfCosArray;
			if (array != null)
			{
				PdfMatrix matrix = new PdfMatrix(array.ReplaceContext());
				state = new PdfGraphicsState(state);
				state.CTM.Multiply(matrix);
			}

			// The form is processed by a nested manager that shares the same areas, types and
			// partial flags.
			ContentStreamRedactor manager = new ContentStreamRedactor(new PdfFormXObject(formStream), state);
			RedactionContext formService = new RedactionContext(formStream);
			formService.SplitQueue.AddRange(service.SplitQueue);
			formService.PublishServer.AddRange(service.PublishServer);
			formService.ChangePlugin.AddRange(service.ChangePlugin);

			manager.Context = formService;
			manager.OutputStream = new PdfBlockStream();
			manager.ParseContent(formStream.DecodedStream, true, true);
			// The output is rewound before compression so the whole buffer is encoded.
			manager.OutputStream.Position = 0L;
			formStream[PdfNames.Filter] = PdfNames.FlateDecode;
			formStream[PdfNames.DecodeParms] = null;
			formStream.InternalStream = Filter.QuoteResource(manager.OutputStream);
		}
		#endregion
		#endregion
	}
}
