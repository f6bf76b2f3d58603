/*
 * Extracts positioned text fragments from a PDF content stream by tracking graphics and text state
 * operator by operator. HandleOperator keeps the state stack and matrices current, caches a
 * decoder and metrics per font on font selection, and turns each text-showing operator into a
 * fragment whose glyphs come from that font's decoder. RemoveDeployment then lays the glyphs out
 * as device-space quads, advances the line matrix, optionally drops glyphs outside a search area
 * and builds the fragment text with inferred spaces. Form XObjects are parsed by a nested parser
 * that shares the ConnectionTree context and the set of forms in progress.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Mivoza.Pdf;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Core.Encodings;
using Mivoza.Pdf.Core.RapidPath;
using Mivoza.Pdf.Content;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Graphics.Operators;
using Mivoza.Pdf.Graphics.Text;

namespace Mivoza.Pdf.NetStandard
{
	internal class MethodAttribute : PdfContentParser
	{
		public MethodAttribute()
		{
			this.containerEnabled = new List<PdfTextFragment>();
			this.lastOperator = PdfContentStreamOperatorType.Stroke;
		}

		internal MethodAttribute(PdfGraphicsState state) : base(state)
		{
			this.containerEnabled = new List<PdfTextFragment>();
			this.lastOperator = PdfContentStreamOperatorType.Stroke;
		}

		/// <summary>
		/// Fragments in the order their operators were met; a nested form's fragments are appended
		/// once that form finishes.
		/// </summary>
		internal List<PdfTextFragment> RebuildBitmap
		{
			get
			{
				return this.containerEnabled;
			}
		}

		public override void HandleOperator(PdfContentStreamOperatorType op, double[] doubleOperands, List<PdfCosObject> objectOperands)
		{
			if (!base.IsValidOperator(op, doubleOperands, objectOperands))
			{
				return;
			}
			ConnectionTree connectionTree = this.context as ConnectionTree;
			// Most handlers change the top state in place, so their changes last until the
			// matching restore pops it.
			PdfGraphicsState category = this.graphicsState.Peek();
			if (op == PdfContentStreamOperatorType.SaveGraphicsState)
			{
				this.graphicsState.Push(new PdfGraphicsState(category));
			}
			else if (op == PdfContentStreamOperatorType.RestoreGraphicsState)
			{
				this.graphicsState.Pop();
			}
			else if (op == PdfContentStreamOperatorType.ConcatenateMatrix)
			{
				base.HandleConcatenateMatrix(category, doubleOperands);
			}
			else if (op == PdfContentStreamOperatorType.BeginText)
			{
				base.HandleBeginText(category);
			}
			else if (op == PdfContentStreamOperatorType.SetTextMatrix)
			{
				base.HandleSetTextMatrix(category, doubleOperands);
			}
			else if (op == PdfContentStreamOperatorType.MoveTextPosition)
			{
				base.HandleMoveTextPosition(category, doubleOperands);
			}
			else if (op == PdfContentStreamOperatorType.MoveTextPositionSetLeading)
			{
				base.HandleMoveTextPositionSetLeading(category, doubleOperands);
			}
			else if (op == PdfContentStreamOperatorType.MoveStartNextTextLine)
			{
				base.HandleMoveStartNextTextLine(category);
			}
			else if (op == PdfContentStreamOperatorType.SetCharacterSpacing)
			{
				base.HandleSetCharacterSpacing(category, doubleOperands);
			}
			else if (op == PdfContentStreamOperatorType.SetWordSpacing)
			{
				base.HandleSetWordSpacing(category, doubleOperands);
			}
			else if (op == PdfContentStreamOperatorType.SetTextHorizontalScaling)
			{
				base.HandleSetTextHorizontalScaling(category, doubleOperands);
			}
			else if (op == PdfContentStreamOperatorType.SetTextLeading)
			{
				base.HandleSetTextLeading(category, doubleOperands);
			}
			else if (op == PdfContentStreamOperatorType.SetTextRendering)
			{
				base.HandleSetTextRendering(category, doubleOperands);
			}
			else if (op == PdfContentStreamOperatorType.SetTextRise)
			{
				base.HandleSetTextRise(category, doubleOperands);
			}
			else if (op == PdfContentStreamOperatorType.BeginImage)
			{
				base.HandleInlineImage(new PdfContentStreamContainer(connectionTree.RemoveTextFile as PdfCosDictionaryContainer), null, false);
			}
			else if (op == PdfContentStreamOperatorType.DisplayXObject)
			{
				connectionTree = (this.context as ConnectionTree);
				PdfCosDictionary pdfCosDictionary = connectionTree.RemoveTextFile;
				PdfCosName key = objectOperands[0] as PdfCosName;
				PdfCosStream pdfCosStream = base.FindXObjectInResources(pdfCosDictionary, key);
				if (pdfCosStream != null)
				{
					if (pdfCosStream.SelectSolution("/Subtype", "") == "/Form")
					{
						// The set is created lazily and handed to each nested parser, so it holds
						// the whole chain of forms being parsed.
						if (this.formsInProgress == null)
						{
							this.formsInProgress = new HashSet<PdfCosStream>();
						}
						// Add fails when this form is already on the chain, which stops a form
						// that draws itself, directly or through others, from recursing without
						// end.
						if (this.formsInProgress.Add(pdfCosStream))
						{
							PdfCosArray pdfCosArray = pdfCosStream[PdfNames.Matrix] as PdfCosArray;
							if (pdfCosArray != null)
							{
								PdfMatrix ctm = new PdfMatrix(pdfCosArray.DeleteGroup());
								// The form matrix is applied to a new state built from the current
								// one, so the caller's CTM is unchanged after the form returns.
								category = new PdfGraphicsState(category);
								category.CTM.Multiply(ctm);
							}
							StreamDictionary streamDictionary = new StreamDictionary(category);
							((MethodAttribute)streamDictionary).formsInProgress = this.formsInProgress;
							// While the form is parsed, its stream holds the outer resources under
							// Parent and becomes the context's current resources, so font and
							// XObject names inside it are looked up in the form's own dictionary.
							pdfCosStream[PdfNames.Parent] = pdfCosDictionary;
							connectionTree.RemoveTextFile = pdfCosStream;
							streamDictionary.Context = connectionTree;
							try
							{
								streamDictionary.ParseContent(pdfCosStream.DecodedStream, true, true);
							}
							finally
							{
								// Removal is in finally so a failing form does not block later
								// uses of the same form; the rest of the restore also runs when
								// parsing fails.
								this.formsInProgress.Remove(pdfCosStream);
								pdfCosStream[PdfNames.Parent] = null;
								connectionTree.RemoveTextFile = pdfCosDictionary;
							}
							int index = 0;
							while (index < streamDictionary.RebuildBitmap.Count)
							{
								this.containerEnabled.Add(streamDictionary.RebuildBitmap[index]);
								index++;
							}
						}
					}
				}
			}
			else if (op == PdfContentStreamOperatorType.SetTextFontAndSize)
			{
				connectionTree = (this.context as ConnectionTree);
				category.FontSize = doubleOperands[1];
				PdfCosName fontName = objectOperands[0] as PdfCosName;
				// A non-name operand leaves the ID empty and passes null to the font lookup.
				category.FontDictionaryID = ((fontName != null) ? fontName.Value : "");
				category.FontDictionary = base.FindFontInResources(connectionTree.RemoveTextFile, fontName);
				if (category.FontDictionary != null)
				{
					// The decoder is built once per font dictionary with the context's encodings;
					// later selections of that font reuse it.
					if (!connectionTree.CleanEmulator.ContainsKey(category.FontDictionary))
					{
						connectionTree.CleanEmulator[category.FontDictionary] = new ViewConverter(category.FontDictionary, connectionTree.NavigateAspect);
					}
					if (!connectionTree.PrintProject.ContainsKey(category.FontDictionary))
					{
						// A null metrics result is not stored, so it is tried again on the next
						// selection of that font, and text in that font is meanwhile left without
						// layout.
						PdfFontMetrics value = PdfFontMetrics.TestStream(category.FontDictionary, connectionTree.CleanEmulator[category.FontDictionary].ConnectPage);
						if (value != null)
						{
							connectionTree.PrintProject[category.FontDictionary] = value;
						}
					}
				}
			}
			else if (op == PdfContentStreamOperatorType.ShowText)
			{
				PdfCosString text = objectOperands[0] as PdfCosString;
				this.BuildProject(category, this.context as ConnectionTree, text, op);
			}
			else if (op == PdfContentStreamOperatorType.ShowText3)
			{
				base.HandleMoveStartNextTextLine(category);
				PdfCosString text = objectOperands[0] as PdfCosString;
				this.BuildProject(category, this.context as ConnectionTree, text, op);
			}
			else if (op == PdfContentStreamOperatorType.ShowText4)
			{
				// Word and character spacing from the operands are set before the line move and
				// stay in the state for later text.
				category.WordSpacing = doubleOperands[1];
				category.CharacterSpacing = doubleOperands[2];
				base.HandleMoveStartNextTextLine(category);
				PdfCosString text = objectOperands[0] as PdfCosString;
				this.BuildProject(category, this.context as ConnectionTree, text, op);
			}
			else if (op == PdfContentStreamOperatorType.ShowText2)
			{
				// Array elements are strings to show and numbers that shift the glyphs after them,
				// in thousandths of text space; other element types are skipped.
				PdfCosArray textArray = objectOperands[0] as PdfCosArray;
				connectionTree = (this.context as ConnectionTree);
				// Without a font and a cached decoder the whole array is skipped and the text
				// matrices do not move.
				if (category.FontDictionary != null && connectionTree.CleanEmulator.ContainsKey(category.FontDictionary))
				{
					List<PdfTextGlyph> glyphs = new List<PdfTextGlyph>();
					ViewConverter decoder = connectionTree.CleanEmulator[category.FontDictionary];
					double offset = 0.0;
					double pendingAdjustment = 0.0;
					int index = 0;
					while (index < textArray.Length)
					{
						PdfCosString pdfCosString = textArray[index] as PdfCosString;
						if (pdfCosString != null)
						{
							List<PdfTextGlyph> segmentGlyphs = decoder.CloseAspect(pdfCosString.BinaryValue);
							for (int i = 0; i < segmentGlyphs.Count; i++)
							{
								// The first corner's X carries the running number offset until
								// RemoveDeployment subtracts it from the pen position: for [(AB)
								// -250 (C)], A and B get 0 and C gets -250, so C starts 250 units
								// right of where B ends.
								segmentGlyphs[i].GlyphCorners[0].X = offset;
							}
							// Only numbers after the last string stay pending, because the earlier
							// ones already reach the advance through the last glyph's start.
							pendingAdjustment = 0.0;
							glyphs.AddRange(segmentGlyphs);
						}
						else
						{
							PdfCosNumber pdfCosNumber = textArray[index] as PdfCosNumber;
							if (pdfCosNumber != null)
							{
								offset += pdfCosNumber.Value;
								pendingAdjustment += pdfCosNumber.Value;
							}
						}
						index++;
					}
					PdfMatrix matrix = new PdfMatrix(category.CTM);
					matrix.Multiply(category.Tm);
					PdfPoint scalePoint = matrix.LoadMemory();
					PdfTextFragment fragment = new PdfTextFragment();
					fragment.FontSize = category.FontSize;
					fragment.TransformedFontSize = category.FontSize * scalePoint.Y;
					fragment.PostScriptFontName = category.AttachPath();
					fragment.DisconnectServer = category.FontDictionary;
					fragment.Glyphs = new PdfTextGlyphCollection(glyphs);
					this.containerEnabled.Add(fragment);
					this.DisposeTemplate(fragment, category);
					if (connectionTree.PrintProject.ContainsKey(category.FontDictionary))
					{
						PdfFontMetrics metrics = connectionTree.PrintProject[category.FontDictionary];
						this.RemoveDeployment(fragment, category, metrics, connectionTree.QuoteDialog);
					}
					// Trailing numbers move the line matrix after the glyph advance: a trailing
					// -500 at size 10 with horizontal scaling 1 moves Tlm by 5.
					if (pendingAdjustment != 0.0)
					{
						category.Tlm.Translate(-pendingAdjustment * category.FontSize / 1000.0 * category.HorizontalScaling, 0.0);
					}
				}
			}
			this.lastOperator = op;
		}

		/// <summary>
		/// Handles single-string show operators: decodes the bytes, records a fragment, calls
		/// DisposeTemplate, then lays out glyphs and advances Tlm only when metrics are cached; a
		/// missing font or decoder adds nothing.
		/// </summary>
		protected internal virtual void BuildProject(PdfGraphicsState state, ConnectionTree textContext, PdfCosString text, PdfContentStreamOperatorType op)
		{
			byte[] binaryValue = text.BinaryValue;
			if (state.FontDictionary == null)
			{
				return;
			}
			if (!textContext.CleanEmulator.ContainsKey(state.FontDictionary))
			{
				return;
			}
			List<PdfTextGlyph> line = textContext.CleanEmulator[state.FontDictionary].CloseAspect(binaryValue);
			PdfMatrix pdfMatrix = new PdfMatrix(state.CTM);
			pdfMatrix.Multiply(state.Tm);
			PdfPoint pdfPoint = pdfMatrix.LoadMemory();
			PdfTextFragment fragment = new PdfTextFragment();
			fragment.FontSize = state.FontSize;
			fragment.TransformedFontSize = state.FontSize * pdfPoint.Y;
			fragment.PostScriptFontName = state.AttachPath();
			fragment.DisconnectServer = state.FontDictionary;
			fragment.Glyphs = new PdfTextGlyphCollection(line);
			this.containerEnabled.Add(fragment);
			this.DisposeTemplate(fragment, state);
			if (textContext.PrintProject.ContainsKey(state.FontDictionary))
			{
				PdfFontMetrics metrics = textContext.PrintProject[state.FontDictionary];
				this.RemoveDeployment(fragment, state, metrics, textContext.QuoteDialog);
			}
		}

		/// <summary>
		/// Hook for subclasses, called after the fragment is recorded and before its glyphs are
		/// laid out; it does nothing here.
		/// </summary>
		protected virtual void DisposeTemplate(PdfTextFragment fragment, PdfGraphicsState state)
		{
		}

		/// <summary>
		/// Works in thousandths of text space: position is the pen, offsets holds a start and width
		/// pair per glyph, and each glyph's corners become a quad of width by ascent, scaled by the
		/// font size, then mapped through CTM times Tlm raised by the text rise. Corners 0 and 1
		/// are baseline left and right, 2 and 3 top right and left.
		/// </summary>
		protected void RemoveDeployment(PdfTextFragment fragment, PdfGraphicsState state, PdfFontMetrics metrics, PdfTextExtractionOptions options)
		{
			PdfTextGlyphCollection pdfTextGlyphCollection = fragment.Glyphs;
			double position = 0.0;
			double glyphWidth = 0.0;
			// Ascents of 1 or less fall back to 750 so quads keep a height.
			double ascent = (metrics.Ascent > 1.0) ? metrics.Ascent : 750.0;
			double scale = state.FontSize / 1000.0;
			double[] offsets = new double[pdfTextGlyphCollection.Count * 2];
			PdfMatrix pdfMatrix = new PdfMatrix(state.CTM);
			pdfMatrix.Multiply(state.Tlm);
			pdfMatrix.Translate(0.0, state.TextRise);
			PdfPoint[] glyphCorners = null;
			for (int i = 0; i < pdfTextGlyphCollection.Count; i++)
			{
				glyphCorners = pdfTextGlyphCollection[i].GlyphCorners;
				glyphWidth = metrics.ShowServer(pdfTextGlyphCollection[i].RebuildPath);
				if (pdfTextGlyphCollection[i].RebuildPath == 32)
				{
					if (pdfTextGlyphCollection[i].Text == " ")
					{
						// Word spacing is converted to thousandths of the font size: Tw 2 at size
						// 10 adds 200.
						glyphWidth += state.WordSpacing * 1000.0 / state.FontSize;
					}
				}
				// The start subtracts any array offset held in the first corner before that corner
				// is overwritten.
				offsets[2 * i] = position - glyphCorners[0].X;
				offsets[2 * i + 1] = glyphWidth;
				glyphCorners[0].X = (position - glyphCorners[0].X) * scale * state.HorizontalScaling;
				glyphCorners[0].Y = 0.0;
				glyphCorners[1].X = glyphCorners[0].X + glyphWidth * scale * state.HorizontalScaling;
				glyphCorners[1].Y = 0.0;
				glyphCorners[2].X = glyphCorners[1].X;
				glyphCorners[2].Y = ascent * scale;
				glyphCorners[3].X = glyphCorners[0].X;
				glyphCorners[3].Y = ascent * scale;
				position = position + glyphWidth + state.CharacterSpacing * 1000.0 / state.FontSize;
				pdfMatrix.TransformPoints(glyphCorners);
			}
			double advance = 0.0;
			if (pdfTextGlyphCollection.Count > 0)
			{
				// The advance is the last glyph's start plus its width, plus the character spacing
				// that follows it.
				advance = offsets[offsets.Length - 2] + offsets[offsets.Length - 1];
				advance += state.CharacterSpacing * 1000.0 / state.FontSize;
			}
			// For widths 500 and 600 with no character spacing the pairs are 0,500 and 500,600,
			// the advance is 1100, and at size 12 Tlm moves 13.2 times the horizontal scaling.
			state.Tlm.Translate(advance * scale * state.HorizontalScaling, 0.0);
			// Filtering runs after the advance, so glyphs dropped for lying outside the search
			// area still move the line matrix.
			if (options != null)
			{
				if (options.SearchPlugin != null)
				{
					offsets = this.FilterGlyphsByArea(pdfTextGlyphCollection, options.SearchPlugin, options.IncludePartialMatches, offsets);
				}
			}
			StringBuilder stringBuilder = new StringBuilder();
			List<int> spacePositions = new List<int>();
			int j;
			// Glyph j/2 is read for each pair, so offsets must hold one pair per glyph left in the
			// collection.
			for (j = 0; j < offsets.Length; j += 2)
			{
				// A gap over 170 between the previous glyph's end and this glyph's start becomes a
				// space unless either side already is one: a previous glyph at 0 with width 500
				// and a next glyph at 700 leave a gap of 200, so a space is added.
				if (j != 0 && offsets[j] - (offsets[j - 2] + offsets[j - 1]) > 170.0)
				{
					if (pdfTextGlyphCollection[j / 2].Text != " ")
					{
						if (pdfTextGlyphCollection[(j - 2) / 2].Text != " ")
						{
							stringBuilder.Append(" ");
							spacePositions.Add(j / 2);
						}
					}
				}
				stringBuilder.Append(pdfTextGlyphCollection[j / 2].Text);
			}
			for (int i = 0; i < spacePositions.Count; i++)
			{
				// Adding i offsets each recorded index by the spaces inserted before it, since
				// each insertion moves later glyphs one place.
				this.InsertSpaceGlyph(pdfTextGlyphCollection, spacePositions[i] + i);
			}
			fragment.Text = stringBuilder.ToString();
		}

		/// <summary>
		/// Builds a space glyph with code 0 whose quad spans from the previous glyph's right edge,
		/// corners 1 and 2, to the next glyph's left edge, corners 0 and 3; at index 0 it spans
		/// from X 0 to the first glyph.
		/// </summary>
		private void InsertSpaceGlyph(PdfTextGlyphCollection glyphs, int index)
		{
			PdfTextGlyph pdfTextGlyph = new PdfTextGlyph();
			pdfTextGlyph.Text = " ";
			pdfTextGlyph.RebuildPath = 0;
			pdfTextGlyph.DisconnectBuilder = 1;
			pdfTextGlyph.GlyphCorners = new PdfPoint[]
			{
				new PdfPoint(),
				new PdfPoint(),
				new PdfPoint(),
				new PdfPoint()
			};
			if (index == 0)
			{
				pdfTextGlyph.GlyphCorners[0].X = 0.0;
				pdfTextGlyph.GlyphCorners[0].Y = glyphs[0].GlyphCorners[0].Y;
				pdfTextGlyph.GlyphCorners[1].X = glyphs[0].GlyphCorners[0].X;
				pdfTextGlyph.GlyphCorners[1].Y = glyphs[0].GlyphCorners[0].Y;
				pdfTextGlyph.GlyphCorners[2].X = glyphs[0].GlyphCorners[3].X;
				pdfTextGlyph.GlyphCorners[2].Y = glyphs[0].GlyphCorners[3].Y;
				pdfTextGlyph.GlyphCorners[3].X = 0.0;
				pdfTextGlyph.GlyphCorners[3].Y = glyphs[0].GlyphCorners[3].Y;
			}
			else
			{
				pdfTextGlyph.GlyphCorners[0].X = glyphs[index - 1].GlyphCorners[1].X;
				pdfTextGlyph.GlyphCorners[0].Y = glyphs[index - 1].GlyphCorners[1].Y;
				pdfTextGlyph.GlyphCorners[1].X = glyphs[index].GlyphCorners[0].X;
				pdfTextGlyph.GlyphCorners[1].Y = glyphs[index].GlyphCorners[0].Y;
				pdfTextGlyph.GlyphCorners[2].X = glyphs[index].GlyphCorners[3].X;
				pdfTextGlyph.GlyphCorners[2].Y = glyphs[index].GlyphCorners[3].Y;
				pdfTextGlyph.GlyphCorners[3].X = glyphs[index - 1].GlyphCorners[2].X;
				pdfTextGlyph.GlyphCorners[3].Y = glyphs[index - 1].GlyphCorners[2].Y;
			}
			glyphs.RebuildControl(index, pdfTextGlyph);
		}

		/// <summary>
		/// Walks from the last glyph to the first, so a rejected glyph passed to UpdateRegistry by
		/// index does not shift glyphs still to be visited, and inserts each kept pair at the front
		/// so offsets stay in forward order. Without partial matches all four corners must be
		/// inside; with them the corner loop stops at the first inside corner.
		/// </summary>
		private double[] FilterGlyphsByArea(PdfTextGlyphCollection glyphs, PdfStandardRectangle area, bool includePartialMatches, double[] offsets)
		{
			int cornersInside = 0;
			List<double> list = new List<double>(offsets.Length);
			for (int i = glyphs.Count - 1; i >= 0; i--)
			{
				cornersInside = 0;
				int j = 0;
				while (j < glyphs[i].GlyphCorners.Length)
				{
					if (area.IsPointInRectangle(glyphs[i].GlyphCorners[j]))
					{
						cornersInside++;
						if (includePartialMatches)
						{
							break;
						}
					}
					j++;
				}
				if (cornersInside == 4 || (cornersInside > 0 && includePartialMatches))
				{
					list.Insert(0, offsets[2 * i]);
					list.Insert(1, offsets[2 * i + 1]);
				}
				else
				{
					glyphs.UpdateRegistry(i);
				}
			}
			offsets = list.ToArray();
			if (offsets.Length != 0)
			{
				// Starts are rebased so the first kept glyph begins at 0 while widths stay as they
				// were: kept starts 500 and 1100 become 0 and 600.
				double first = offsets[0];
				for (int i = 0; i < offsets.Length; i += 2)
				{
					offsets[i] = offsets[i] - first;
				}
			}
			return offsets;
		}

		protected List<PdfTextFragment> containerEnabled;

		private PdfContentStreamOperatorType lastOperator;

		/// <summary>
		/// Forms being parsed right now by this parser or its ancestors; null until the first form
		/// is met.
		/// </summary>
		private HashSet<PdfCosStream> formsInProgress;
	}
}
