/*
 * Holds the state that a text-extraction parse and its nested form parses share through Context.
 * It keeps the resource dictionary used for name lookups, which form parsing swaps and restores,
 * and per-font caches of decoders and metrics filled when a font is selected. It also carries the
 * encodings and extraction options read when decoders are built and glyphs are laid out.
 */
using System.Collections.Generic;
using Mivoza.Pdf;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Fonts;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Graphics.Text;
using Mivoza.Pdf.Content;
using Mivoza.Pdf.Core.Encodings;

namespace Mivoza.Pdf.NetStandard
{
	internal class ConnectionTree
	{
		internal ConnectionTree(PdfCosDictionary resources)
		{
			this.resources = resources;
			// Both caches are keyed by the font dictionary, so one decoder and one metrics entry
			// serve every use of that font in the parse.
			this.fontDecoders = new Dictionary<PdfCosDictionary, ViewConverter>();
			this.fontMetrics = new Dictionary<PdfCosDictionary, PdfFontMetrics>();
		}

		internal PdfCosDictionary RemoveTextFile
		{
			get
			{
				return this.resources;
			}
			set
			{
				this.resources = value;
			}
		}

		internal Dictionary<PdfCosDictionary, ViewConverter> CleanEmulator
		{
			get
			{
				return this.fontDecoders;
			}
		}

		internal Dictionary<PdfCosDictionary, PdfFontMetrics> PrintProject
		{
			get
			{
				return this.fontMetrics;
			}
		}

		internal PdfEncodingCollection NavigateAspect
		{
			get
			{
				return this.encodings;
			}
			set
			{
				this.encodings = value;
			}
		}

		internal PdfTextExtractionOptions QuoteDialog
		{
			get
			{
				return this.extractionOptions;
			}
			set
			{
				this.extractionOptions = value;
			}
		}

		private PdfCosDictionary resources;

		private Dictionary<PdfCosDictionary, ViewConverter> fontDecoders;

		private Dictionary<PdfCosDictionary, PdfFontMetrics> fontMetrics;

		private PdfEncodingCollection encodings;

		private PdfTextExtractionOptions extractionOptions;
	}
}
