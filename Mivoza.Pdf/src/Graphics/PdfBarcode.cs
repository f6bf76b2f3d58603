/*
 * Holds what every barcode shares: colors, data, X and Y dimensions, quiet zones, drawing origin
 * and the BarcodePainter that draws. Width and Height delegate to subclass overrides. Assigning
 * Data runs ValidateData first. RenderBars and GetBarsArray turn bit codes into run widths and
 * draw alternating bars and spaces.
 */
using System;
using Mivoza.Pdf.NetStandard;

namespace Mivoza.Pdf.Graphics
{
	/// <summary>
	/// Represents a base abstract class for surface PDF barcodes. 
	/// </summary>
	public abstract class PdfBarcode
	{ 
		/// <summary>
		/// Drawing target; the FreeStream property reads and writes its Graphics.
		/// </summary>
		internal BarcodePainter currentName;
		/// <summary>
		/// Drawing origin: left is the x offset ReplaceContext adds to every bar, and lockToken is
		/// the top edge's y. Internal code sets them through ProcessDrive and ReplaceDisk.
		/// </summary>
		protected double left;
		internal double lockToken;
		protected PdfColor backgroundColor;
		protected PdfColor barColor;
		protected PdfColor textColor;
		protected string data;
		private PdfBarcodeQuietZones quietZones;
		/// <summary>
		/// xDimension is one module's width in drawing units and scales quiet zones and gaps.
		/// yDimension is the bar height in drawing units and is not scaled.
		/// </summary>
		protected double xDimension;
		protected double yDimension;

		public PdfBarcode()
		{
			backgroundColor = new PdfRgbColor(255, 255, 255);
			barColor = new PdfRgbColor(0, 0, 0);
			textColor = new PdfRgbColor(0, 0, 0);
			currentName = new BarcodePainter();
			xDimension = 0.864;
			yDimension = 50;
			quietZones = new PdfBarcodeQuietZones();
			quietZones.Left = quietZones.Right = quietZones.Top = quietZones.Bottom = 3;
		}

		internal PdfGraphics FreeStream { get { return currentName.Graphics; } set { currentName.Graphics = value; } }
		/// <summary>
		/// Quiet zones in X-dimension units, read by the layout code of Pdf1DBarcode.
		/// </summary>
		internal double AddImage { get { return quietZones.Left; } }
		internal double AttachDrive { get { return quietZones.Right; } }
		internal double CleanDrive { get { return quietZones.Top; } }
		internal double DeleteAssembly { get { return quietZones.Bottom; } }
		internal double ProcessDrive { get { return left; } set { left = value; } }
		internal double ReplaceDisk { get { return lockToken; } set { lockToken = value; } }

		public double Width { get { return GetActualWidth(); } }
		public double Height { get { return GetActualHeight(); } }

		public PdfColor BackgroundColor { get { return backgroundColor; } set { backgroundColor = value; } }
		public PdfColor BarColor { get { return barColor; } set { barColor = value; } }
		public PdfColor TextColor { get { return textColor; } set { textColor = value; } }
		public string Data
		{
			get { return data; }
			set
			{
				// Throws before assignment, so rejected data leaves the previous value; the base
				// ValidateData accepts everything.
				if (!ValidateData(value))
					throw new ArgumentOutOfRangeException("Data", "Unsupported characters in barcode data or invalid data length.");
				data = value;
			}
		}

		public PdfBarcodeQuietZones QuietZones { get { return quietZones; } }

		public double XDimension
		{
			get { return xDimension; }
			set
			{
				if (value <= 0)
					throw new ArgumentOutOfRangeException("XDimension", "XDimension cannot be less than or equal to zero.");
				xDimension = value;
			}
		}

		public virtual double YDimension
		{
			get { return yDimension; }
			set
			{
				if (value <= 0)
					throw new ArgumentOutOfRangeException("YDimension", "YDimension cannot be less than or equal to zero.");
				yDimension = value;
			}
		}

		protected virtual void Initialize() { }

		protected virtual double GetActualWidth() { return 0; }
		protected virtual double GetActualHeight() { return 0; }

		protected internal virtual bool ValidateData(string rawData) { return true; }

		protected internal virtual void Render() { }

		internal virtual double ReplaceContext(char symbol, double position, double top, double barHeight, double barWidth) { return 0; }

		/// <summary>
		/// Alternates bars and spaces, starting with a bar when evenIsBar is set; the left
		/// parameter hides the field. Example: {2,1,3} at 0.5 draws a 1.0 bar at left and a 1.5 bar
		/// at left + 1.5, returning 3.0.
		/// </summary>
		protected internal double RenderBars(byte[] bars, double left, double top, double barWidth, double barHeight, bool evenIsBar)
		{
			double start = left;
            
			bool isBar = evenIsBar;
			for (int i = 0; i < bars.Length; i++)
			{
				if (isBar)
				{
					currentName.FillRectangle(left, top, bars[i] * barWidth, barHeight, barColor);
				}
				left += bars[i] * barWidth;
				isBar = !isBar;
			}
			return left - start;
		}

		/// <summary>
		/// Run-length encodes the low bitCount bits of bitCode from the least significant bit,
		/// filling the array backwards after an optional stop bar. Example: 13 (1101), 4 bits, 3
		/// bars, no stop gives {2,1,1}. Unused leading slots stay 0, and more runs than barCount
		/// overrun the array.
		/// </summary>
		protected internal byte[] GetBarsArray(int bitCode, byte bitCount, int barCount, byte stopBarWidth)
		{
			byte[] array = new byte[(stopBarWidth > 0) ? (barCount + 1) : barCount];
			int index = array.Length - 1;
			if (stopBarWidth > 0)
			{
				array[index] = stopBarWidth;
				index--;
			}
			byte length = 0;
			int previousBit = bitCode & 1;
			for (int i = 0; i < bitCount; i++)
			{
				int bit = (bitCode >> i) & 1;
				if (bit == previousBit)
				{
					length++;
				}
				else
				{
					array[index] = length;
					index--;
					length = 1;
				}
				previousBit = bit;
			}
			array[index] = length;
			return array;
		}
	}
}
