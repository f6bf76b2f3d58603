using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Content;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Graphics.Operators;
using System;
using System.Collections.Generic;
using System.IO;

namespace Mivoza.Pdf.NetStandard {
	/// <summary>
	/// Provides a content parser that extracts the /OC BDC ... EMC sequence whose optional content /Name matches the specified name, together with the resources it uses.
	/// </summary>
	internal class OptionalContentExtractor : PdfContentParser {
		private string optionalContentName;
		/// <summary>
		/// 0 outside the layer. Otherwise it counts the open marked-content levels from the
		/// matching BDC, including that BDC.
		/// </summary>
		private int markedContentDepth;
		private bool insideTextObject;
		private PdfSaveContext outputWriter;
		private PdfBlockStream outputStream;
		private PdfCosDictionary resources;
		private PdfCosDictionary xObjects;
		private PdfCosDictionary fonts;
		private PdfCosDictionary colorSpaces;
		private PdfCosDictionary extGStates;
		private PdfCosDictionary shadings;
		private PdfCosDictionary patterns;
		private PdfCosDictionary properties;
		/// <summary>
		/// Initializes a new <see cref="OptionalContentExtractor" /> with default <see cref="PdfGraphicsState" />.
		/// </summary>
		/// <param name="container">The <see cref="PdfContentStreamContainer" /> being parsed.</param>
		internal OptionalContentExtractor(PdfContentStreamContainer container) : this(container, new PdfGraphicsState()) {
		}
		/// <summary>
		/// Initializes a new <see cref="OptionalContentExtractor" /> with specified parsing context.
		/// </summary>
		/// <param name="container">The <see cref="PdfContentStreamContainer" /> being parsed.</param>
		/// <param name="state">The parsing <see cref="PdfGraphicsState" />.</param>
		internal OptionalContentExtractor(PdfContentStreamContainer container, PdfGraphicsState state) : base(container, state) {
			outputStream = new PdfBlockStream();
			outputWriter = new PdfSaveContext(0, outputStream, new PassThroughSecurityHandler(), false);
			markedContentDepth = 0;
			insideTextObject = false;
			xObjects = new PdfCosDictionary();
			fonts = new PdfCosDictionary();
			colorSpaces = new PdfCosDictionary();
			extGStates = new PdfCosDictionary();
			shadings = new PdfCosDictionary();
			patterns = new PdfCosDictionary();
			properties = new PdfCosDictionary();
			resources = new PdfCosDictionary();
			// The resource dictionary holds these same dictionaries, so entries added later appear
			// in it.
			resources[PdfNames.XObject] = xObjects;
			resources[PdfNames.Font] = fonts;
			resources[PdfNames.ColorSpace] = colorSpaces;
			resources[PdfNames.ExtGState] = extGStates;
			resources[PdfNames.Shading] = shadings;
			resources[PdfNames.Pattern] = patterns;
			resources[PdfNames.Properties] = properties;
		}
		/// <summary>
		/// Gets or sets the contents of /Name in /OC BDC.
		/// </summary>
		internal string AllocateDialog {
			get { return optionalContentName; }
			set { optionalContentName = value; }
		}
		/// <summary>
		/// Gets or sets the stream to which the extracted content is written.
		/// </summary>
		internal PdfBlockStream OutputStream {
			get { return outputStream; }
			set {
				outputStream = value;
				outputWriter = new PdfSaveContext(0, outputStream, new PassThroughSecurityHandler(), false);
			}
		}
		/// <summary>
		/// Gets or sets the resource dictionary.
		/// </summary>
		internal PdfCosDictionary Resources {
			get { return resources; }
			set { resources = value; }
		}
		/// <summary>
		/// Handles content stream operator.
		/// </summary>
		/// <param name="op">The operator type.</param>
		/// <param name="doubleOperands">The operands preceding operator.</param>
		/// <param name="objectOperands">Non-numeric operands preceding operator.</param>
		public override void HandleOperator(PdfContentStreamOperatorType op, double[] doubleOperands, List<PdfCosObject> objectOperands) {
			// Peeked before push or pop, so the handlers below change the state that was current
			// when the operator appeared.
			PdfGraphicsState currentState = graphicsState.Peek(); /// current graphics state
			if (op == PdfContentStreamOperatorType.SaveGraphicsState) {
				// A copy keeps changes made after q from leaking back when Q pops it.
				graphicsState.Push(new PdfGraphicsState(currentState));
			} else if (op == PdfContentStreamOperatorType.RestoreGraphicsState) {
				if (graphicsState.Count > 1)
					graphicsState.Pop();
			} else if (op == PdfContentStreamOperatorType.ConcatenateMatrix) {
				HandleConcatenateMatrix(currentState, doubleOperands);
			} else if (op == PdfContentStreamOperatorType.SetLineWidth) {
				HandleSetLineWidth(currentState, doubleOperands);
			} else if (op == PdfContentStreamOperatorType.SetLineCap) {
				HandleSetLineCap(currentState, doubleOperands);
			} else if (op == PdfContentStreamOperatorType.SetLineJoin) {
				HandleSetLineJoin(currentState, doubleOperands);
			} else if (op == PdfContentStreamOperatorType.DisplayXObject) {
				// XObjects and shadings are collected only when drawn inside the layer.
				if (markedContentDepth > 0) {
					PdfCosName xObjectName = objectOperands[0] as PdfCosName; /// xobject name
					PdfCosStream xObject = PdfContentStreamContainer.SaveEditor(context as PdfCosDictionary, PdfNames.XObject, xObjectName) as PdfCosStream; /// xobject stream
					if (xObject != null) {
						xObjects[xObjectName] = xObject;
					}
				}
			} else if (op == PdfContentStreamOperatorType.BeginText) {
				insideTextObject = true;
				HandleBeginText(currentState);
			} else if (op == PdfContentStreamOperatorType.EndText) {
				insideTextObject = false;
			} else if (op == PdfContentStreamOperatorType.SetTextRendering) {
				HandleSetTextRendering(currentState, doubleOperands);
			} else if (op == PdfContentStreamOperatorType.SetTextMatrix) {
				HandleSetTextMatrix(currentState, doubleOperands);
			} else if (op == PdfContentStreamOperatorType.MoveStartNextTextLine) {
				HandleMoveStartNextTextLine(currentState);
			} else if (op == PdfContentStreamOperatorType.MoveTextPosition) {
				HandleMoveTextPosition(currentState, doubleOperands);
			} else if (op == PdfContentStreamOperatorType.MoveTextPositionSetLeading) {
				HandleMoveTextPositionSetLeading(currentState, doubleOperands);
			} else if (op == PdfContentStreamOperatorType.SetTextFontAndSize) {
				// Fonts are recorded even outside the layer, because the restoring prefix writes
				// Tf with this name.
				PdfCosName fontName = objectOperands[0] as PdfCosName; /// font name
				PdfCosDictionary font = PdfContentStreamContainer.SaveEditor(context as PdfCosDictionary, PdfNames.Font, fontName) as PdfCosDictionary; /// font dictionary
				if (font != null) {
					fonts[fontName] = font;
				}
				// Index 1 is the size, because index 0 holds the operand count.
				currentState.FontSize = doubleOperands[1];
				currentState.FontDictionaryID = fontName.Value;
			} else if (op == PdfContentStreamOperatorType.SetGraphicsState) {
				PdfCosName extGStateName = objectOperands[0] as PdfCosName; /// graphics state parameter dictionary name
				PdfCosDictionary extGState = PdfContentStreamContainer.SaveEditor(context as PdfCosDictionary, PdfNames.ExtGState, extGStateName) as PdfCosDictionary; /// graphics state parameter dictionary
				if (extGState != null) {
					extGStates[extGStateName] = extGState;
				}
			} else if (op == PdfContentStreamOperatorType.SetStrokeColorSpace) {
				// Color spaces are recorded even outside the layer, because the state written
				// before the layer carries this name. The three device spaces need no resource
				// entry.
				HandleSetStrokeColorSpace(currentState, context as PdfCosDictionary, objectOperands[0] as PdfCosName);
				PdfCosName colorSpaceName = objectOperands[0] as PdfCosName; /// colorspace name
				currentState.StrokeColorSpaceID = colorSpaceName.Value;
				if (colorSpaceName.Value != "/DeviceRGB" && colorSpaceName.Value != "/DeviceCMYK" && colorSpaceName.Value != "/DeviceGray") {
					PdfCosObject colorSpace = PdfContentStreamContainer.SaveEditor(context as PdfCosDictionary, PdfNames.ColorSpace, colorSpaceName);
					if (colorSpace != null) {
						colorSpaces[colorSpaceName] = colorSpace;
					}
				}
			} else if (op == PdfContentStreamOperatorType.SetFillColorSpace) {
				HandleSetFillColorSpace(currentState, context as PdfCosDictionary, objectOperands[0] as PdfCosName);
				PdfCosName colorSpaceName = objectOperands[0] as PdfCosName; /// colorspace name
				currentState.FillColorSpaceID = colorSpaceName.Value;
				if (colorSpaceName.Value != "/DeviceRGB" && colorSpaceName.Value != "/DeviceCMYK" && colorSpaceName.Value != "/DeviceGray") {
					PdfCosObject colorSpace = PdfContentStreamContainer.SaveEditor(context as PdfCosDictionary, PdfNames.ColorSpace, colorSpaceName);
					if (colorSpace != null) {
						colorSpaces[colorSpaceName] = colorSpace;
					}
				}
			} else if (op == PdfContentStreamOperatorType.SetShading) {
				if (markedContentDepth > 0) {
					PdfCosName shadingName = objectOperands[0] as PdfCosName; /// shading dictionary name
					PdfCosDictionary shading = PdfContentStreamContainer.SaveEditor(context as PdfCosDictionary, PdfNames.Shading, shadingName) as PdfCosDictionary; /// shading dictionary
					if (shading != null) {
						shadings[shadingName] = shading;
					}
				}
			} else if (op == PdfContentStreamOperatorType.BeginImage) {
				// The inline dictionary is always parsed, because it drives how many bytes to skip
				// even outside the layer.
				PdfCosDictionary imageDictionary = nameAvailable.ReadDictionary(workBuffer, 0L, 0); /// inline dictionary
				if (markedContentDepth > 0) {
					PdfTokenWriter.ConnectPage(outputStream, "\nBI\n");
					imageDictionary.UncheckProcess(outputWriter, 0L);
					PdfTokenWriter.ConnectPage(outputStream, "\nID");
				}
				int currentByte = nameAvailable.Stream.ReadByte();
				if (markedContentDepth > 0) {
					outputStream.WriteByte((byte)currentByte);
				}
				// A CR followed by LF after ID counts as one separator, so both bytes are
				// consumed.
				if (currentByte == 13 && nameAvailable.Stream.Peek() == 10) {
					currentByte = nameAvailable.Stream.ReadByte();
					if (markedContentDepth > 0) {
						outputStream.WriteByte((byte)currentByte);
					}
				}
                long sampleLength = 0; /// sample data length
				int width = imageDictionary.InsertDrive(PdfNames.W, 0); /// sample width
				int height = imageDictionary.InsertDrive(PdfNames.H, 0); /// sample height
				int bitsPerComponent = imageDictionary.InsertDrive("/BPC", 0); /// bits per sample
				string colorSpace = imageDictionary.SelectSolution("/CS", "/Mask"); /// colorspace, if it's a mask then value will be '/Mask'
				// A length is known only for 8-bit RGB, CMYK or Gray and for 1-bit Gray or masks.
				// Any other image gets length 0 and relies on the EI scan alone.
				if (width > 0 && height > 0 && bitsPerComponent != 0) {
					if (bitsPerComponent == 8) {
						switch (colorSpace) {
							// For example, 100 x 50 RGB at 8 bits gives 15000 bytes.
							case "/RGB": sampleLength = (long)width * height * 3; break;
							case "/CMYK": sampleLength = (long)width * height * 4; break;
							case "/Gray": sampleLength = (long)width * height; break;
						}
					}
					if (bitsPerComponent == 1) {
						if (colorSpace == "/Gray" || colorSpace == "/Mask") {
							// Rows are padded to whole bytes. For example, width 10 and height 3
							// gives 2 bytes per row, 6 bytes in all.
							sampleLength = ((width + 7L) / 8) * height;
						}
					}
				}
				if (sampleLength > 0) {
					// The buffer is capped at 4096 bytes. For example, 15000 bytes are read as
					// 4096, 4096, 4096 and 2712.
					byte[] samples = new byte[(int)Math.Min(sampleLength, 4096L)]; /// sample buffer
					long remaining = sampleLength;
					while (remaining > 0) {
						int count = nameAvailable.Stream.Read(samples, 0, (int)Math.Min(remaining, (long)samples.Length));
						// Stops early at end of stream. The EI scan then starts from the last byte
						// read.
						if (count <= 0) {
							break;
						}
						if (markedContentDepth > 0) {
							outputStream.Write(samples, 0, count);
						}
						remaining -= count;
					}
				} else {
					// Without a known length, one byte is read and the EI scan starts there.
					currentByte = nameAvailable.Stream.ReadByte();
					if (markedContentDepth > 0) {
						outputStream.WriteByte((byte)currentByte);
					}
				}
				int previousByte = 0;
				while (currentByte != -1) {
					if (currentByte == 0x45) {
						currentByte = nameAvailable.Stream.ReadByte();
						if (markedContentDepth > 0) {
							outputStream.WriteByte((byte)currentByte);
						}
						if (currentByte == 0x49) {
							if (PdfSyntaxHelper.IsWhitespace(nameAvailable.Stream.Peek())) {
								if (PdfSyntaxHelper.IsWhitespace(previousByte) || previousByte == 0x3e || previousByte == 0x7e) {
									if (markedContentDepth <= 0) {
										break;
									}
									// Adds a newline after the copied EI so the next echoed
									// operator is separated from it.
									outputStream.WriteByte(0x0a);
									break;
								}
							}
						}
					}
					previousByte = currentByte;
					currentByte = nameAvailable.Stream.ReadByte();
					if (markedContentDepth > 0) {
						outputStream.WriteByte((byte)currentByte);
					}
				}
			} else if (op == PdfContentStreamOperatorType.SetStrokeColor) {
				HandleSetStrokeColor(currentState, doubleOperands);
			} else if (op == PdfContentStreamOperatorType.SetStrokeColorN) {
				HandleSetStrokeColor(currentState, doubleOperands);
				// SCN and scn may carry only components, in which case there is no pattern name.
				if (objectOperands.Count > 0) {
					PdfCosName patternName = objectOperands[0] as PdfCosName; /// pattern color name
					PdfCosDictionary pattern = PdfContentStreamContainer.SaveEditor(context as PdfCosDictionary, PdfNames.Pattern, patternName) as PdfCosDictionary; /// pattern
					if (pattern != null) {
						patterns[patternName] = pattern;
					}
					currentState.StrokePatternColorID = patternName.Value;
				}
			} else if (op == PdfContentStreamOperatorType.SetFillColor) {
				HandleSetFillColor(currentState, doubleOperands);
			} else if (op == PdfContentStreamOperatorType.SetFillColorN) {
				HandleSetFillColor(currentState, doubleOperands);
				if (objectOperands.Count > 0) {
					PdfCosName patternName = objectOperands[0] as PdfCosName; /// pattern color name
					PdfCosDictionary pattern = PdfContentStreamContainer.SaveEditor(context as PdfCosDictionary, PdfNames.Pattern, patternName) as PdfCosDictionary; /// pattern
					if (pattern != null) {
						patterns[patternName] = pattern;
					}
					currentState.FillPatternColorID = patternName.Value;
				}
			} else if (op == PdfContentStreamOperatorType.SetRgbStroke) {
				HandleSetRgbStroke(currentState, doubleOperands);
			} else if (op == PdfContentStreamOperatorType.SetRgbFill) {
				HandleSetRgbFill(currentState, doubleOperands);
			} else if (op == PdfContentStreamOperatorType.SetCmykStroke) {
				HandleSetCmykStroke(currentState, doubleOperands);
			} else if (op == PdfContentStreamOperatorType.SetCmykFill) {
				HandleSetCmykFill(currentState, doubleOperands);
			} else if (op == PdfContentStreamOperatorType.SetGrayStroke) {
				HandleSetGrayStroke(currentState, doubleOperands);
			} else if (op == PdfContentStreamOperatorType.SetGrayFill) {
				HandleSetGrayFill(currentState, doubleOperands);
			} else if (op == PdfContentStreamOperatorType.BeginMarkedContentPropertyList) {
				bool isInside = markedContentDepth > 0;
				PdfCosDictionary propertyList = null; /// property list dictionary
				PdfCosName tag = objectOperands[0] as PdfCosName; //tag
				PdfCosName propertyListName = objectOperands[1] as PdfCosName;
				if (propertyListName != null) {
					propertyList = PdfContentStreamContainer.SaveEditor(context as PdfCosDictionary, PdfNames.Properties, propertyListName) as PdfCosDictionary;
				}
				// A match starts extraction only at depth 0. A matching BDC nested inside the
				// layer only deepens it.
				if (tag.Value == "/OC" && propertyList != null) {
					if (propertyList.SelectSolution("/Name", "") == optionalContentName) {
						isInside = true;
						if (markedContentDepth == 0) {
							PdfTokenWriter.ConnectPage(outputStream, "\n");
							// Rebuilds the enclosing save levels so the extracted part can run on
							// its own. The stack is emptied into a bottom-first list, each level
							// below the top is written followed by q, then the list is pushed back
							// in the same order. The parser's stack therefore ends exactly as it
							// began.
							int stateCount = graphicsState.Count;
							List<PdfGraphicsState> states = new List<PdfGraphicsState>();
							while (graphicsState.Count > 0) {
		           			   	states.Insert(0, graphicsState.Pop());                   	   		
							}
							for (int i = 0; i < (stateCount - 1); i++) {
								WriteGraphicsState(outputStream, states[i]);
								PdfTokenWriter.ConnectPage(outputStream, "q\n");
								
							}
							for (int i = 0; i < states.Count; i++) {
								graphicsState.Push(states[i]);
							}
							WriteGraphicsState(outputStream, currentState);
							// The layer opened inside a text object, so a fresh BT with font,
							// render mode and text matrix lets the text operators that follow stay
							// valid.
							if (insideTextObject) {
								PdfTokenWriter.ConnectPage(outputStream, "BT\n");
								if (!string.IsNullOrEmpty(currentState.FontDictionaryID)) {
									PdfTokenWriter.ConnectPage(outputStream, currentState.FontDictionaryID + " ");
									PdfTokenWriter.WriteNumbers((Stream)outputStream, new double[] { currentState.FontSize });
									PdfTokenWriter.ConnectPage(outputStream, "Tf\n");
								}
								PdfTokenWriter.WriteIntegers(outputStream, new long[] { (long)currentState.TextRenderingMode });
								PdfTokenWriter.ConnectPage(outputStream, "Tr\n");
								PdfTokenWriter.WriteNumbers((Stream)outputStream, new double[] { currentState.Tm.M11, currentState.Tm.M12, currentState.Tm.M21, currentState.Tm.M22, currentState.Tm.TX, currentState.Tm.TY });
								PdfTokenWriter.ConnectPage(outputStream, "Tm\n");
							}
						}
					}
				}
				if (isInside) {
					markedContentDepth++;
				}
				// Records the matching property list and any nested ones inside the layer, since
				// their BDC operators are echoed too.
				if (markedContentDepth > 0 && propertyList != null) {
					properties[propertyListName] = propertyList;
				}
			} else if (op == PdfContentStreamOperatorType.BeginMarkedContent) {
				// BMC counts only inside the layer, so the EMC that closes the layer is
				// recognized.
				if (markedContentDepth > 0) {
					markedContentDepth++;
				}
			} else if (op == PdfContentStreamOperatorType.EndMarkedContent) {
				// Depth 1 means this EMC closes the matching layer. This EMC is written here
				// because the echo below is skipped once the depth drops to 0.
				if (markedContentDepth == 1) {
					// Closes the BT opened by the prefix when the layer ends while a text object
					// is still open.
					if (insideTextObject) {
						PdfTokenWriter.ConnectPage(outputStream, "ET\n");
					}
					PdfTokenWriter.ConnectPage(outputStream, "\nEMC\n");
					// One Q per level below the top balances the q written when the layer opened.
					// This holds only if the stack is back at the depth it had at that point.
					for (int i = 0; i < graphicsState.Count - 1; i++) {
						PdfTokenWriter.ConnectPage(outputStream, "Q\n");
					}
				}
				if (markedContentDepth > 0) {
					markedContentDepth--;
				}
			}
			// Echoes each operator met inside the layer. Inline images are excluded because they
			// were copied byte by byte above. doubleOperands[0] holds the number of numeric
			// operands, which start at index 1.
			if (markedContentDepth > 0 && op != PdfContentStreamOperatorType.BeginImage) {
				// For SCN and scn the components must come before the pattern name. Every other
				// operator puts names first, as in "/F1 12 Tf".
				if (op == PdfContentStreamOperatorType.SetStrokeColorN || op == PdfContentStreamOperatorType.SetFillColorN) {
					if (doubleOperands[0] > 0) {
						PdfTokenWriter.WriteNumbers((Stream)outputStream, doubleOperands, 1, (int)doubleOperands[0]); /// color components
					}
					for (int i = 0; i < objectOperands.Count; i++) {
						objectOperands[i].Save(outputWriter, 0L);
						outputStream.WriteByte(0x20); /// space character
					}
				} else {
					for (int i = 0; i < objectOperands.Count; i++) {
						objectOperands[i].Save(outputWriter, 0L);
						outputStream.WriteByte(0x20); /// space character
					}
					if (doubleOperands[0] > 0) {
						PdfTokenWriter.WriteNumbers((Stream)outputStream, doubleOperands, 1, (int)doubleOperands[0]); /// operands
					}
				}
				string operatorText = PdfContentStreamOperator.UncheckCommand(op); /// operator
				PdfTokenWriter.ConnectPage(outputStream, operatorText + "\n");
			}
		}
		/// <summary>
		/// Writes the operators that restore the specified graphics and text state.
		/// </summary>
		/// <param name="stream">The stream to which the operators are written.</param>
		/// <param name="state">The <see cref="PdfGraphicsState" /> to write.</param>
		private void WriteGraphicsState(Stream stream, PdfGraphicsState state) {
			PdfOperatorWriter.ConcatMatrix(stream, state.CTM.M11, state.CTM.M12, state.CTM.M21, state.CTM.M22, state.CTM.TX, state.CTM.TY);
			PdfOperatorWriter.WriteLineCap(stream, (int)state.LineCap);
			PdfOperatorWriter.WriteLineJoin(stream, (int)state.LineJoin);
			PdfOperatorWriter.WriteLineWidth(stream, state.LineWidth);
			PdfOperatorWriter.WriteMiterLimit(stream, state.MiterLimit);
            PdfOperatorWriter.WriteStrokeColorSpace(stream, state.StrokeColorSpaceID);
			// In a pattern space the pattern name is written along with the components.
			if (state.StrokeColorSpaceID == "/Pattern" || (state.StrokeColorSpace != null && state.StrokeColorSpace.Type == PdfColorSpaceType.Pattern)) {
				PdfOperatorWriter.WriteStrokePatternColor(stream, state.StrokeColorSpace, state.StrokePatternColorID, state.StrokeColor, 0, state.StrokeColor.Length);
			} else {
				PdfOperatorWriter.WriteStrokeColor(stream, state.StrokeColorSpace, state.StrokeColor, 0, state.StrokeColor.Length);
			}
			PdfOperatorWriter.WriteFillColorSpace(stream, state.FillColorSpaceID);
			if (state.FillColorSpaceID == "/Pattern" || (state.FillColorSpace != null && state.FillColorSpace.Type == PdfColorSpaceType.Pattern)) {
				PdfOperatorWriter.WriteFillPatternColor(stream, state.FillColorSpace, state.FillPatternColorID, state.FillColor, 0, state.FillColor.Length);
			} else {
				PdfOperatorWriter.WriteFillColor(stream, state.FillColorSpace, state.FillColor, 0, state.FillColor.Length);
			}
			PdfOperatorWriter.WriteDashPattern(stream, state.DashPattern, state.DashPhase);
			// Text state is only valid inside a text object, so it is written in its own BT/ET
			// pair.
			PdfTokenWriter.ConnectPage(stream, "BT\n");
			if (!string.IsNullOrEmpty(state.FontDictionaryID)) {
				PdfTokenWriter.ConnectPage(stream, state.FontDictionaryID + " ");
				PdfTokenWriter.WriteNumbers(stream, new double[] { state.FontSize });
				PdfTokenWriter.ConnectPage(stream, "Tf\n");
			}
			PdfTokenWriter.WriteIntegers(stream, new long[] { (long)state.TextRenderingMode });
			PdfTokenWriter.ConnectPage(stream, "Tr\n");
			PdfTokenWriter.WriteNumbers(stream, new double[] { state.Tm.M11, state.Tm.M12, state.Tm.M21, state.Tm.M22, state.Tm.TX, state.Tm.TY });
			PdfTokenWriter.ConnectPage(stream, "Tm\n");
			PdfTokenWriter.ConnectPage(stream, "ET\n");
		}
	}
}
