/*
 * Represents a run of text drawn with one font, size, pen and brush, built from a list of glyphs.
 * Setting Glyphs rebuilds Text from the glyphs' own text, and ShowServer then derives the
 * fragment's drawn and typographic corners from the first and last glyph; AllocateAspect performs
 * these two steps in that order. Bounding rectangles are computed from the corners on each read.
 * The structure element is looked up lazily through the page's document, and the embedded font
 * program is read from the font dictionary held behind DisconnectServer.
 */
namespace Mivoza.Pdf.Content
{
	public sealed class PdfTextFragment
	{
		/// <summary>
		/// Container the fragment was read from. The structure lookup starts here, and fragments
		/// split off by AllocateAspect receive the same container.
		/// </summary>
		private PdfContentStreamContainer container;

		private string text;

		private string postScriptFontName;

		private double fontSize;

		private double transformedFontSize;

		/// <summary>
		/// Four corners of the drawn text, filled by ShowServer from the first and last glyphs.
		/// </summary>
		private Mivoza.Pdf.Graphics.PdfPoint[] fragmentCorners;

		private Mivoza.Pdf.Graphics.PdfPoint[] typographicFragmentCorners;

		private PdfTextGlyphCollection glyphs;

		private Mivoza.Pdf.Graphics.PdfPen pen;

		private Mivoza.Pdf.Graphics.PdfBrush brush;

		private Mivoza.Pdf.Graphics.PdfFontMetrics fontMetrics;

		/// <summary>
		/// -1 means no marked-content identifier; StructureElement indexes a parent-tree array only
		/// with values of 0 or more.
		/// </summary>
		private int markedContentIdentifier;

		private Mivoza.Pdf.LogicalStructure.PdfStructureElement structureElement;

		private Mivoza.Pdf.Core.Cos.PdfCosDictionary fontDictionary;

		/// <summary>
		/// Exposed as SearchOutline; it changes which glyph ShowServer reads each corner from.
		/// </summary>
		private bool isReversed;

		public string Text
		{
			get
			{
				return this.text;
			}
			internal set
			{
				this.text = value;
			}
		}

		public string PostScriptFontName
		{
			get
			{
				return this.postScriptFontName;
			}
			internal set
			{
				this.postScriptFontName = value;
			}
		}

		/// <summary>
		/// Turns a PostScript name into a family name plus style flags. Oblique becomes Italic; a
		/// trailing -BoldItalic, -Bold, -SemiBold or -Italic is cut off and recorded; MT and PS
		/// endings and an MT- infix are dropped; the styles are appended as /Bold, /SemiBold and
		/// /Italic, in that order. -BoldOblique is replaced first because it does not contain
		/// -Oblique with its dash. Example: Helvetica-BoldOblique becomes Helvetica-BoldItalic,
		/// then Helvetica, giving Helvetica/Bold/Italic.
		/// </summary>
		public string FriendlyFontName
		{
			get
			{
				string text = this.postScriptFontName;
				bool isBold = false;
				bool isItalic = false;
				bool isSemiBold = false;
				if (text.IndexOf("-BoldOblique") != -1)
				{
					text = text.Replace("-BoldOblique", "-BoldItalic");
				}
				if (text.IndexOf("-Oblique") != -1)
				{
					text = text.Replace("-Oblique", "-Italic");
				}
				if (text.EndsWith("-BoldItalic"))
				{
					isBold = true;
					isItalic = true;
					text = text.Remove(text.Length - 11, 11);
				}
				if (text.EndsWith("-Bold"))
				{
					isBold = true;
					text = text.Remove(text.Length - 5, 5);
				}
				if (text.EndsWith("-SemiBold"))
				{
					isSemiBold = true;
					text = text.Remove(text.Length - 9, 9);
				}
				if (text.EndsWith("-Italic"))
				{
					isItalic = true;
					text = text.Remove(text.Length - 7, 7);
				}
				// Endings are removed after the style suffixes, so ArialMT-Italic first becomes
				// ArialMT and then Arial.
				if (text.EndsWith("MT"))
				{
					text = text.Remove(text.Length - 2, 2);
				}
				if (text.EndsWith("PS"))
				{
					text = text.Remove(text.Length - 2, 2);
				}
				int index = text.IndexOf("MT-");
				if (index != -1)
				{
					text = text.Remove(index, 3);
				}
				if (isBold)
				{
					text += "/Bold";
				}
				if (isSemiBold)
				{
					text += "/SemiBold";
				}
				if (isItalic)
				{
					text += "/Italic";
				}
				return text;
			}
		}

		public double FontSize
		{
			get
			{
				return this.fontSize;
			}
			// Setting FontSize also resets TransformedFontSize to the same value, so any
			// transformed size must be set after it.
			internal set
			{
				this.fontSize = value;
				this.transformedFontSize = this.fontSize;
			}
		}

		public double TransformedFontSize
		{
			get
			{
				return this.transformedFontSize;
			}
			internal set
			{
				this.transformedFontSize = value;
			}
		}

		public Mivoza.Pdf.Graphics.PdfPoint[] FragmentCorners
		{
			get
			{
				return this.fragmentCorners;
			}
			internal set
			{
				this.fragmentCorners = value;
			}
		}

		public Mivoza.Pdf.Graphics.PdfPoint[] TypographicFragmentCorners
		{
			get
			{
				return this.typographicFragmentCorners;
			}
			internal set
			{
				this.typographicFragmentCorners = value;
			}
		}

		/// <summary>
		/// Returns an axis-aligned box around the four corners. For a fragment rotated 90 degrees
		/// with corners (0,0), (0,10), (-5,10) and (-5,0), it gives x -5, y 0, width 5, height 10.
		/// </summary>
		public Mivoza.Pdf.Graphics.PdfVisualRectangle VisualBounds
		{
			get
			{
				Mivoza.Pdf.Graphics.PdfPoint corner0 = this.fragmentCorners[0];
				Mivoza.Pdf.Graphics.PdfPoint corner3 = this.fragmentCorners[3];
				Mivoza.Pdf.Graphics.PdfPoint corner1 = this.fragmentCorners[1];
				Mivoza.Pdf.Graphics.PdfPoint corner2 = this.fragmentCorners[2];
				double minX = System.Math.Min(System.Math.Min(corner0.X, corner1.X), System.Math.Min(corner2.X, corner3.X));
				double minY = System.Math.Min(System.Math.Min(corner0.Y, corner1.Y), System.Math.Min(corner2.Y, corner3.Y));
				double maxX = System.Math.Max(System.Math.Max(corner0.X, corner1.X), System.Math.Max(corner2.X, corner3.X));
				double maxY = System.Math.Max(System.Math.Max(corner0.Y, corner1.Y), System.Math.Max(corner2.Y, corner3.Y));
				return new Mivoza.Pdf.Graphics.PdfVisualRectangle(minX, minY, maxX - minX, maxY - minY);
			}
		}

		/// <summary>
		/// Same box as VisualBounds, computed over the typographic corners.
		/// </summary>
		public Mivoza.Pdf.Graphics.PdfVisualRectangle TypographicVisualBounds
		{
			get
			{
				Mivoza.Pdf.Graphics.PdfPoint corner0 = this.typographicFragmentCorners[0];
				Mivoza.Pdf.Graphics.PdfPoint corner3 = this.typographicFragmentCorners[3];
				Mivoza.Pdf.Graphics.PdfPoint corner1 = this.typographicFragmentCorners[1];
				Mivoza.Pdf.Graphics.PdfPoint corner2 = this.typographicFragmentCorners[2];
				double minX = System.Math.Min(System.Math.Min(corner0.X, corner1.X), System.Math.Min(corner2.X, corner3.X));
				double minY = System.Math.Min(System.Math.Min(corner0.Y, corner1.Y), System.Math.Min(corner2.Y, corner3.Y));
				double maxX = System.Math.Max(System.Math.Max(corner0.X, corner1.X), System.Math.Max(corner2.X, corner3.X));
				double maxY = System.Math.Max(System.Math.Max(corner0.Y, corner1.Y), System.Math.Max(corner2.Y, corner3.Y));
				return new Mivoza.Pdf.Graphics.PdfVisualRectangle(minX, minY, maxX - minX, maxY - minY);
			}
		}

		public PdfTextGlyphCollection Glyphs
		{
			get
			{
				return this.glyphs;
			}
			// Replacing the glyph list also overwrites Text with the glyphs' texts joined without
			// separators. The corners are not updated here; ShowServer does that.
			internal set
			{
				this.glyphs = value;
				System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
				for (int i = 0; i < this.glyphs.Count; i++)
				{
					stringBuilder.Append(this.glyphs[i].Text);
				}
				this.text = stringBuilder.ToString();
			}
		}

		public Mivoza.Pdf.Graphics.PdfPen Pen
		{
			get
			{
				return this.pen;
			}
			internal set
			{
				this.pen = value;
			}
		}

		public Mivoza.Pdf.Graphics.PdfBrush Brush
		{
			get
			{
				return this.brush;
			}
			internal set
			{
				this.brush = value;
			}
		}

		public Mivoza.Pdf.Graphics.PdfFontMetrics FontMetrics
		{
			get
			{
				return this.fontMetrics;
			}
			internal set
			{
				this.fontMetrics = value;
			}
		}

		public int MarkedContentIdentifier
		{
			get
			{
				return this.markedContentIdentifier;
			}
			internal set
			{
				this.markedContentIdentifier = value;
			}
		}

		public Mivoza.Pdf.LogicalStructure.PdfStructureElement StructureElement
		{
			// The element is cached only after a successful lookup; a null result is not kept, so
			// later reads try again.
			get
			{
				if (this.structureElement == null)
				{
					// Follow ToggleSelection up to the outermost container, then cast it to
					// PdfPage to reach the document.
					PdfContentStreamContainer pdfContentStreamContainer = this.container;
					while (pdfContentStreamContainer.ToggleSelection != null)
					{
						pdfContentStreamContainer = pdfContentStreamContainer.ToggleSelection;
					}
					PdfPage pdfPage = pdfContentStreamContainer as PdfPage;
					Mivoza.Pdf.LogicalStructure.PdfStructureTree structureTree = pdfPage.Document.StructureTree;
					if (structureTree != null)
					{
						// The index comes from the fragment's own container, not the outer page,
						// and -1 skips the lookup.
						int extractDeployment = this.container.ExtractDeployment;
						Mivoza.Pdf.LogicalStructure.PdfTreeResourceRegistry splitQueue = structureTree.ParentTree;
						if (splitQueue != null && extractDeployment != -1)
						{
							// The parent-tree entry is either one dictionary, used as is, or an
							// array indexed by the marked-content identifier. A negative or
							// out-of-range identifier leaves the dictionary null.
							Mivoza.Pdf.Core.Cos.PdfCosObject pdfCosObject = splitQueue.GetTreeResource(extractDeployment);
							Mivoza.Pdf.Core.Cos.PdfCosDictionary pdfCosDictionary = pdfCosObject as Mivoza.Pdf.Core.Cos.PdfCosDictionary;
							Mivoza.Pdf.Core.Cos.PdfCosArray pdfCosArray = pdfCosObject as Mivoza.Pdf.Core.Cos.PdfCosArray;
							if (pdfCosArray != null && this.markedContentIdentifier >= 0)
							{
								if (this.markedContentIdentifier < pdfCosArray.Length)
								{
									pdfCosDictionary = (pdfCosArray[this.markedContentIdentifier] as Mivoza.Pdf.Core.Cos.PdfCosDictionary);
								}
							}
							if (pdfCosDictionary != null)
							{
								// Maps the dictionary to its structure element object; when no
								// entry exists, the field stays null.
								pdfPage.Document.SortPath.TryGetValue(pdfCosDictionary, out this.structureElement);
							}
						}
					}
				}
				return this.structureElement;
			}
		}

		internal Mivoza.Pdf.Core.Cos.PdfCosDictionary DisconnectServer
		{
			get
			{
				return this.fontDictionary;
			}
			set
			{
				this.fontDictionary = value;
			}
		}

		internal bool SearchOutline
		{
			get
			{
				return this.isReversed;
			}
			set
			{
				this.isReversed = value;
			}
		}

		/// <summary>
		/// Starts with four default corners in each set and no marked-content identifier, so the
		/// bounds properties can be read before ShowServer runs.
		/// </summary>
		internal PdfTextFragment(PdfContentStreamContainer container)
		{
			this.fragmentCorners = new Mivoza.Pdf.Graphics.PdfPoint[]
			{
				new Mivoza.Pdf.Graphics.PdfPoint(),
				new Mivoza.Pdf.Graphics.PdfPoint(),
				new Mivoza.Pdf.Graphics.PdfPoint(),
				new Mivoza.Pdf.Graphics.PdfPoint()
			};
			this.typographicFragmentCorners = new Mivoza.Pdf.Graphics.PdfPoint[]
			{
				new Mivoza.Pdf.Graphics.PdfPoint(),
				new Mivoza.Pdf.Graphics.PdfPoint(),
				new Mivoza.Pdf.Graphics.PdfPoint(),
				new Mivoza.Pdf.Graphics.PdfPoint()
			};
			this.isReversed = false;
			this.markedContentIdentifier = -1;
			this.container = container;
		}

		public override string ToString()
		{
			return this.text;
		}

		/// <summary>
		/// Returns the raw bytes of the embedded font program, or null. For a composite font it
		/// follows the first DescendantFonts entry, then looks in that font's FontDescriptor for
		/// FontFile, FontFile2 and FontFile3, in that order, and uses the first stream found.
		/// </summary>
		public byte[] GetEmbeddedFontData()
		{
			byte[] array = null;
			Mivoza.Pdf.Core.Cos.PdfCosDictionary pdfCosDictionary = this.fontDictionary;
			Mivoza.Pdf.Core.Cos.PdfCosArray pdfCosArray = pdfCosDictionary[Mivoza.Pdf.Core.PdfNames.DescendantFonts] as Mivoza.Pdf.Core.Cos.PdfCosArray;
			if (pdfCosArray != null)
			{
				if (pdfCosArray.Length > 0)
				{
					pdfCosDictionary = (pdfCosArray[0] as Mivoza.Pdf.Core.Cos.PdfCosDictionary);
				}
			}
			if (pdfCosDictionary != null)
			{
				Mivoza.Pdf.Core.Cos.PdfCosDictionary fontDescriptor = pdfCosDictionary[Mivoza.Pdf.Core.PdfNames.FontDescriptor] as Mivoza.Pdf.Core.Cos.PdfCosDictionary;
				if (fontDescriptor != null)
				{
					Mivoza.Pdf.Core.Cos.PdfCosStream pdfCosStream = fontDescriptor[Mivoza.Pdf.Core.PdfNames.FontFile] as Mivoza.Pdf.Core.Cos.PdfCosStream;
					if (pdfCosStream == null)
					{
						pdfCosStream = (fontDescriptor[Mivoza.Pdf.Core.PdfNames.FontFile2] as Mivoza.Pdf.Core.Cos.PdfCosStream);
						if (pdfCosStream == null)
						{
							pdfCosStream = (fontDescriptor[Mivoza.Pdf.Core.PdfNames.FontFile3] as Mivoza.Pdf.Core.Cos.PdfCosStream);
						}
					}
					if (pdfCosStream != null)
					{
						// The whole decoded stream is read into one array, and its position is
						// reset to zero afterwards so later readers of the same stream start at
						// the beginning.
						Mivoza.Pdf.Core.PdfStream decodedStream = pdfCosStream.DecodedStream;
						array = new byte[decodedStream.Length];
						decodedStream.Read(array, 0, array.Length);
						decodedStream.Position = 0L;
					}
				}
			}
			return array;
		}

		/// <summary>
		/// Returns glyphsCount glyphs starting at startIndex, as a fragment. A negative start
		/// becomes 0 and a count past the end is cut: with 5 glyphs, (3, 4) yields glyphs 3 and 4.
		/// Asking for the whole run returns this same object, not a copy.
		/// </summary>
		internal PdfTextFragment AllocateAspect(int startIndex, int glyphsCount)
		{
			if (startIndex < 0)
			{
				startIndex = 0;
			}
			if (startIndex + glyphsCount > this.glyphs.Count)
			{
				glyphsCount = this.glyphs.Count - startIndex;
			}
			if (startIndex == 0)
			{
				if (glyphsCount == this.glyphs.Count)
				{
					return this;
				}
			}
			// The new fragment shares the container, font name, sizes, pen, brush and glyph
			// objects. Its font dictionary, metrics, reversed flag and marked-content identifier
			// keep their defaults.
			PdfTextFragment pdfTextFragment = new PdfTextFragment(this.container);
			pdfTextFragment.PostScriptFontName = this.postScriptFontName;
			// FontSize is set before TransformedFontSize because the FontSize setter overwrites
			// the transformed size.
			pdfTextFragment.FontSize = this.fontSize;
			pdfTextFragment.TransformedFontSize = this.transformedFontSize;
			pdfTextFragment.Pen = this.pen;
			pdfTextFragment.Brush = this.brush;
			System.Collections.Generic.List<PdfTextGlyph> list = new System.Collections.Generic.List<PdfTextGlyph>();
			for (int i = startIndex; i < startIndex + glyphsCount; i++)
			{
				list.Add(this.glyphs[i]);
			}
			// Corners are computed only after the new glyph list is in place.
			pdfTextFragment.Glyphs = new PdfTextGlyphCollection(list);
			pdfTextFragment.ShowServer();
			return pdfTextFragment;
		}

		/// <summary>
		/// Takes corners 0 and 3 from one end glyph and corners 1 and 2 from the other, for both
		/// the drawn and the typographic sets. With no glyphs, every corner is reset to (0, 0).
		/// </summary>
		internal void ShowServer()
		{
			if (this.glyphs.Count > 0)
			{
				// In reversed runs the last glyph comes first on the page, so corners 0 and 3 come
				// from it and corners 1 and 2 from the first glyph.
				if (this.isReversed)
				{
					this.fragmentCorners[0] = this.glyphs[this.glyphs.Count - 1].GlyphCorners[0];
					this.fragmentCorners[1] = this.glyphs[0].GlyphCorners[1];
					this.fragmentCorners[2] = this.glyphs[0].GlyphCorners[2];
					this.fragmentCorners[3] = this.glyphs[this.glyphs.Count - 1].GlyphCorners[3];
					this.typographicFragmentCorners[0] = this.glyphs[this.glyphs.Count - 1].TypographicGlyphCorners[0];
					this.typographicFragmentCorners[1] = this.glyphs[0].TypographicGlyphCorners[1];
					this.typographicFragmentCorners[2] = this.glyphs[0].TypographicGlyphCorners[2];
					this.typographicFragmentCorners[3] = this.glyphs[this.glyphs.Count - 1].TypographicGlyphCorners[3];
					return;
				}
				this.fragmentCorners[0] = this.glyphs[0].GlyphCorners[0];
				this.fragmentCorners[1] = this.glyphs[this.glyphs.Count - 1].GlyphCorners[1];
				this.fragmentCorners[2] = this.glyphs[this.glyphs.Count - 1].GlyphCorners[2];
				this.fragmentCorners[3] = this.glyphs[0].GlyphCorners[3];
				this.typographicFragmentCorners[0] = this.glyphs[0].TypographicGlyphCorners[0];
				this.typographicFragmentCorners[1] = this.glyphs[this.glyphs.Count - 1].TypographicGlyphCorners[1];
				this.typographicFragmentCorners[2] = this.glyphs[this.glyphs.Count - 1].TypographicGlyphCorners[2];
				this.typographicFragmentCorners[3] = this.glyphs[0].TypographicGlyphCorners[3];
				return;
			}
			// An empty fragment collapses to a zero-sized box at the origin.
			this.fragmentCorners[0] = new Mivoza.Pdf.Graphics.PdfPoint(0.0, 0.0);
			this.fragmentCorners[1] = new Mivoza.Pdf.Graphics.PdfPoint(0.0, 0.0);
			this.fragmentCorners[2] = new Mivoza.Pdf.Graphics.PdfPoint(0.0, 0.0);
			this.fragmentCorners[3] = new Mivoza.Pdf.Graphics.PdfPoint(0.0, 0.0);
			this.typographicFragmentCorners[0] = new Mivoza.Pdf.Graphics.PdfPoint(0.0, 0.0);
			this.typographicFragmentCorners[1] = new Mivoza.Pdf.Graphics.PdfPoint(0.0, 0.0);
			this.typographicFragmentCorners[2] = new Mivoza.Pdf.Graphics.PdfPoint(0.0, 0.0);
			this.typographicFragmentCorners[3] = new Mivoza.Pdf.Graphics.PdfPoint(0.0, 0.0);
		}
	}
}
