/*
 * Lays out and draws a linear barcode on top of the shared state in PdfBarcode. A subclass's
 * Initialize fills the symbol table, start and stop symbols and allowed data characters. A
 * subclass's GetCheckSumSymbols may add check characters. GetBarcodeSymbols builds the full symbol
 * string. GetBarcodeWidth sums that string in X-dimension units to size the barcode. Render draws
 * the background, each symbol's bars through ReplaceContext, and the readable text through the
 * painter. Data must be set after Initialize, because validation reads allowedSymbols and
 * requiredLength.
 */
using System;
using System.Collections.Generic;
using Mivoza.Pdf.NetStandard;

namespace Mivoza.Pdf.Graphics
{
	/// <summary>
	/// Represents linear PDF barcode render surface.
	/// </summary>
	public abstract class Pdf1DBarcode : PdfBarcode
	{
		/// <summary>
		/// Absolute amount in drawing units, not X-dimension multiples, trimmed from every bar by
		/// ReplaceContext. Half comes off each side, so bars stay centred, and a bar it would
		/// shrink to zero or less is skipped.
		/// </summary>
		protected double barWidthReduction;
		protected bool enableCheckSum;
		protected PdfFont font;
		protected PdfBarcodeTextPosition barcodeTextPosition;
		protected bool showCheckSum;
		protected bool showStartStopCharacters;
		/// <summary>
		/// Allowed data lengths for ValidateData; null accepts any length.
		/// </summary>
		protected int[] requiredLength;
		/// <summary>
		/// '\0' in startSymbol or stopSymbol means that symbol is left out of GetBarcodeSymbols.
		/// </summary>
		protected char startSymbol;
		protected char stopSymbol;
		/// <summary>
		/// Gap between symbols in X-dimension units.
		/// </summary>
		protected double intercharacterGapSize;
		/// <summary>
		/// Characters ValidateData accepts in Data; start and stop symbols are never checked
		/// against it.
		/// </summary>
		protected string allowedSymbols;
		/// <summary>
		/// Maps each symbol to its pattern. Every character GetBarcodeSymbols can emit needs an
		/// entry, because ReplaceContext reads it with the indexer, which throws on a missing key.
		/// </summary>
		internal Dictionary<char, BarcodeCharacter> managerCount;

		/// <summary>
		/// Constructs new linear barcode render surface.
		/// </summary>
		public Pdf1DBarcode()
		{
			enableCheckSum = false;
			xDimension = 0.8640000224113464;
			font = new PdfStandardFont(PdfStandardFontFace.Helvetica, 10);
			barcodeTextPosition = PdfBarcodeTextPosition.Bottom;
			showCheckSum = false;
			showStartStopCharacters = true;
			intercharacterGapSize = 1;
			// Only the side zones change; top and bottom keep the 3 set by PdfBarcode.
			QuietZones.Left = QuietZones.Right = 2;
			requiredLength = null;
			startSymbol = '\0';
			stopSymbol = '\0';
			allowedSymbols = "";
			managerCount = new Dictionary<char, BarcodeCharacter>();
			barWidthReduction = 0;
			// Runs last so subclasses fill an already created table; their overrides run before
			// their own constructor bodies.
			Initialize();
		}

		/// <summary>
		/// Data is assigned after this(), so ValidateData already sees the subclass's allowed
		/// symbols.
		/// </summary>
		public Pdf1DBarcode(string data) : this()
		{
			Data = data;
		}

		public double BarWidthReduction { get { return barWidthReduction; } set { barWidthReduction = value; } }
		public bool EnableCheckSum { get { return enableCheckSum; } set { enableCheckSum = value; } }
		public PdfFont Font { get { return font; } set { font = value; } }
		public PdfBarcodeTextPosition BarcodeTextPosition { get { return barcodeTextPosition; } set { barcodeTextPosition = value; } }
		public bool ShowCheckSum { get { return showCheckSum; } set { showCheckSum = value; } }


		/// <summary>
		/// Internal accessors for the protected fields above; the setters store values without any
		/// check.
		/// </summary>
		internal int[] ShowEditor { get { return requiredLength; } set { requiredLength = value; } }
		internal char categoryDisposed { get { return startSymbol; } set { startSymbol = value; } }
		internal char parentColor { get { return stopSymbol; } set { stopSymbol = value; } }
		internal double EnableActivator { get { return intercharacterGapSize; } set { intercharacterGapSize = value; } }
		internal string DisconnectReference { get { return allowedSymbols; } set { allowedSymbols = value; } }
		internal Dictionary<char, BarcodeCharacter> SplitAspect { get { return managerCount; } set { managerCount = value; } }

		protected override void Initialize() { }

		protected override double GetActualWidth()
		{
			return GetBarcodeWidth() * xDimension;
		}

		protected override double GetActualHeight()
		{
			// With defaults: 50 + (3 + 3) * 0.864 = 55.184, plus 10 for the default font when text
			// is at Top or Bottom; embedded text adds nothing.
			double height = yDimension + (CleanDrive + DeleteAssembly) * xDimension;
			if (barcodeTextPosition == PdfBarcodeTextPosition.Top || barcodeTextPosition == PdfBarcodeTextPosition.Bottom)
			{
				if (font != null)
					height += font.Size;
			}
			return height;
		}

		protected internal override bool ValidateData(string rawData)
		{
			// Null or empty data passes, whatever requiredLength holds.
			if (rawData == null || rawData.Length == 0)
				return true;
			 
			for (int i = 0; i < rawData.Length; i++)
			{
				if (allowedSymbols.IndexOf(rawData[i]) == -1)
				{
					return false;
				}
			}

			if (requiredLength != null)
			{
				for (int i = 0; i < requiredLength.Length; i++)
				{
					if (rawData.Length == requiredLength[i])
						return true;
				}
				return false;
			}

			return true;
		}

		protected internal override void Render()
		{
			string str = GetBarcodeSymbols();
			double barcodeWidth = GetBarcodeWidth() * xDimension;
			// When the width is zero nothing is drawn, not even the background.
			if (barcodeWidth == 0)
				return;

			double textWidth = 0, textHeight = 0;
			double height = Height;
			double width = Width;
			// Bars start below the top quiet zone, measured from the vertical origin lockToken.
			double top = lockToken + CleanDrive * xDimension;
			string barcodeText = GetBarcodeText();

			if (barcodeTextPosition != PdfBarcodeTextPosition.None)
			{
				textWidth = font.DeployClient(barcodeText);
				textHeight = font.Size;
			}

			if (backgroundColor != null)
				currentName.FillRectangle(left, lockToken, width, height, backgroundColor);

			// Quiet zones come off the height. For Top or Bottom text, the text height plus 1 is
			// also reserved, and bars move down under Top text. Embedded text keeps the full bar
			// height and is drawn over the bars.
			height -= (CleanDrive + DeleteAssembly) * xDimension;
			double barHeight = height;
			if (barcodeTextPosition != PdfBarcodeTextPosition.None)
			{
				if (barcodeTextPosition == PdfBarcodeTextPosition.Top || barcodeTextPosition == PdfBarcodeTextPosition.Bottom)
				{
					barHeight = height - textHeight - 1;
					if (barcodeTextPosition == PdfBarcodeTextPosition.Top)
						top += (textHeight + 1);
				}
			}

			// position is relative, since ReplaceContext adds left; each symbol advances by its
			// drawn width plus one gap.
			double position = AddImage * xDimension;
			for (int i = 0; i < str.Length; i++)
			{
				double symbolWidth = ReplaceContext(str[i], position, top, barHeight, xDimension);
				position += (symbolWidth + intercharacterGapSize * xDimension);
			}

			if (barcodeTextPosition != PdfBarcodeTextPosition.None)
			{
				PdfStringVerticalAlign align = (barcodeTextPosition == PdfBarcodeTextPosition.Top || barcodeTextPosition == PdfBarcodeTextPosition.TopEmbedded) ? PdfStringVerticalAlign.Top : PdfStringVerticalAlign.Bottom;
				// Text gets the bar area's width and the height without quiet zones, aligned to
				// the top for Top and TopEmbedded and to the bottom otherwise.
				currentName.DrawText(barcodeText, font, left, lockToken + CleanDrive * xDimension, barcodeWidth, height, textWidth, align, textColor, backgroundColor);
			}
		}
		 
		internal override double ReplaceContext(char symbol, double position, double top, double barHeight, double barWidth)
		{
			BarcodeCharacter pattern = managerCount[symbol];
			double start = position;
			position += left;
			if (pattern != null)
			{
				for (int i = 0; i < pattern.Pattern.Length; i++)
				{
					// Even pattern entries are bars and odd ones spaces, each a multiple of
					// barWidth.
					if ((i % 2) == 0)
					{
						if ((pattern.Pattern[i] * barWidth - barWidthReduction) > 0)
							currentName.FillRectangle(position + barWidthReduction / 2, top, pattern.Pattern[i] * barWidth - barWidthReduction, barHeight, barColor);
					}
					position += pattern.Pattern[i] * barWidth;
				}
			}
			// Returns the full pattern width, unaffected by barWidthReduction; Codabar '0'
			// {1,1,1,1,1,2,2} at 0.864 gives 9 * 0.864 ≈ 7.776.
			return position - left - start;
		}

		/// <summary>
		/// Symbol width in X-dimension units from the entry's GetWidth(1). Unknown symbols count as
		/// zero here, while ReplaceContext throws for them.
		/// </summary>
		internal virtual double InsertAction(char symbol)
		{
			double width = 0;
			if (managerCount.ContainsKey(symbol))
				width = managerCount[symbol].GetWidth(1);
			return width;
		}

		/// <summary>
		/// Left quiet zone, each symbol, one gap between neighbours, right quiet zone. Three
		/// symbols of width 10 with defaults give 2 + 30 + 2 + 2 = 36.
		/// </summary>
		protected internal virtual double GetBarcodeWidth()
		{
			double width = AddImage;
			string barcodeSymbols = GetBarcodeSymbols();
			for (int i = 0; i < barcodeSymbols.Length; i++)
			{
				width += InsertAction(barcodeSymbols[i]);
				if (i != (barcodeSymbols.Length - 1))
					width += intercharacterGapSize;
			}
			return (width + AttachDrive);
		}

		/// <summary>
		/// Linear scan where the first entry enumerated with that value wins; '\0' means no match.
		/// </summary>
		protected char GetSymbolByValue(int checkValue)
		{
			foreach (KeyValuePair<char, BarcodeCharacter> pair in managerCount)
			{
				if (pair.Value.Value == checkValue)
				{
					return pair.Value.Character;
				}
			}
			return '\0';
		}

		protected internal virtual char[] GetCheckSumSymbols() { return null; }
		 
		/// <summary>
		/// Order is start, encoded data, check characters, stop. Start and stop are dropped when
		/// unset or when showStartStopCharacters is false. Check characters are recomputed on every
		/// call.
		/// </summary>
		protected virtual string GetBarcodeSymbols()
		{
			char[] chArray = null;
			string str2 = "";
			chArray = GetCheckSumSymbols();
			if (chArray != null)
			{
				for (int i = 0; i < chArray.Length; i++)
				{
					str2 = str2 + chArray[i];
				}
			}
			string str = (startSymbol == '\0' || !showStartStopCharacters) ? "" : new string(startSymbol, 1);
			string str3 = (stopSymbol == '\0' || !showStartStopCharacters) ? "" : new string(stopSymbol, 1);
			return (str + GetDataToEncode(data) + str2 + str3);
		}

		/// <summary>
		/// Readable text is the raw data plus check characters only when showCheckSum is set; start
		/// and stop symbols never appear.
		/// </summary>
		protected virtual string GetBarcodeText()
		{
			string str = data;
			char[] checkSumSymbols = GetCheckSumSymbols();
			if (showCheckSum && (checkSumSymbols != null))
			{
				for (int i = 0; i < checkSumSymbols.Length; i++)
				{
					str = str + checkSumSymbols[i];
				}
			}
			return str;
		}
		 
		/// <summary>
		/// Lets subclasses transform data before encoding; the displayed text still uses the raw
		/// data.
		/// </summary>
		protected virtual string GetDataToEncode(string originalData) { return originalData; }
	}
}
