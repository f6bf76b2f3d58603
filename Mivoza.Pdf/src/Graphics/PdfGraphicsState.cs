/*
 * Tracks the graphics and text state of a content stream as it is written, and turns pens and
 * brushes into the fewest PDF operators that bring that state up to date. The two ListResource
 * overloads compare a pen's or brush's values with the fields held here. Through PdfOperatorWriter
 * they write an operator only for each value that differs, then store the new value, so the fields
 * hold what these methods last wrote. Color spaces and patterns are registered in the supplied
 * resource container, and the names it returns are what gets written. The copy constructor gives a
 * snapshot whose arrays and matrices are separate from the source, and AttachPath derives a plain
 * font name from the current font dictionary.
 */
using System;
using System.ComponentModel;
using Mivoza.Pdf.Content;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Graphics.Text;
using Mivoza.Pdf.NetStandard;

namespace Mivoza.Pdf.Graphics
{
	[EditorBrowsable(EditorBrowsableState.Never)]
	public class PdfGraphicsState
	{
		private PdfPathVisualObject pathVisualObject;
		private string extractDeployment;
		private double[] strokeColor;
		private PdfColorSpace strokeColorSpace;
		private string strokePatternColorID;
		private string strokeColorSpaceID;
		private double[] fillColor;
		private PdfColorSpace fillColorSpace;
		private string fillPatternColorID;
		private string fillColorSpaceID;
		private double lineWidth;
		private double miterLimit;
		private PdfLineCap lineCap;
		private PdfLineJoin lineJoin;
		private PdfBlendMode blendMode;
		private double strokeAlpha;
		private double fillAlpha;
		private double dashPhase;
		private double[] dashPattern;
		private PdfMatrix ctm;
		private PdfCosDictionary fontDictionary;
		private double fontSize;
		private string fontDictionaryID;
		private PdfMatrix tm;
		private PdfMatrix tlm;
		private double characterSpacing;
		private double wordSpacing;
		private double horizontalScaling;
		private double textLeading;
		private PdfTextRenderingMode textRenderingMode;
		private double textRise;
		private int clipDepth;

		#region - Construction -

		/// <summary>
		/// Starts from the PDF initial state: black in DeviceGray, opaque stroke and fill, a line
		/// width of 1, miter limit 10, an empty dash array for solid lines, and fresh matrices.
		/// fontSize, fontDictionary and fontDictionaryID keep their defaults, so no font is
		/// selected until one is set.
		/// </summary>
		public PdfGraphicsState()
		{
			strokeColorSpace = new PdfGrayColorSpace();
			strokeColorSpaceID = "/DeviceGray";
			strokePatternColorID = "";
			// One element matches the single component of DeviceGray, and its 0 is black.
			strokeColor = new double[1];
			fillColorSpace = new PdfGrayColorSpace();
			fillColorSpaceID = "/DeviceGray";
			fillPatternColorID = "";
			fillColor = new double[1];
			strokeAlpha = 1;
			fillAlpha = 1;
			lineWidth = 1;
			lineCap = PdfLineCap.Flat;
			lineJoin = PdfLineJoin.Miter;
			dashPhase = 0;
			dashPattern = new double[0];
			miterLimit = 10;
			ctm = new PdfMatrix();
			tm = new PdfMatrix();
			tlm = new PdfMatrix();
			characterSpacing = 0;
			wordSpacing = 0;
			horizontalScaling = 1;
			textLeading = 0;
			textRenderingMode = PdfTextRenderingMode.FillText;
			textRise = 0;
			clipDepth = 0;
			blendMode = PdfBlendMode.Normal;
			extractDeployment = "";
			pathVisualObject = null;
		}

		/// <summary>
		/// Color and dash arrays are cloned and the three matrices are rebuilt with new
		/// PdfMatrix(...), so editing them on this state does not reach the source. Color spaces,
		/// the font dictionary and the path visual object are shared by reference. A null array in
		/// the source leaves the matching field null.
		/// </summary>
		public PdfGraphicsState(PdfGraphicsState source)
		{
			strokeColorSpace = source.StrokeColorSpace;
			strokeColorSpaceID = source.StrokeColorSpaceID;
			strokePatternColorID = source.StrokePatternColorID;
			if (source.StrokeColor != null)
			{
				strokeColor = (double[])source.StrokeColor.Clone();
			}
			fillColorSpace = source.FillColorSpace;
			fillColorSpaceID = source.FillColorSpaceID;
			fillPatternColorID = source.FillPatternColorID;
			if (source.FillColor != null)
			{
				fillColor = (double[])source.FillColor.Clone();
			}
			strokeAlpha = source.StrokeAlpha;
			fillAlpha = source.FillAlpha;
			lineWidth = source.LineWidth;
			lineCap = source.LineCap;
			lineJoin = source.LineJoin;
			dashPhase = source.DashPhase;
			if (source.DashPattern != null)
			{
				dashPattern = (double[])source.DashPattern.Clone();
			}
			miterLimit = source.MiterLimit;
			ctm = new PdfMatrix(source.CTM);
			tm = new PdfMatrix(source.Tm);
			tlm = new PdfMatrix(source.Tlm);
			characterSpacing = source.CharacterSpacing;
			wordSpacing = source.WordSpacing;
			horizontalScaling = source.HorizontalScaling;
			textLeading = source.TextLeading;
			textRenderingMode = source.TextRenderingMode;
			textRise = source.TextRise;
			fontSize = source.FontSize;
			fontDictionaryID = source.FontDictionaryID;
			fontDictionary = source.FontDictionary;
			clipDepth = source.ClipDepth;
			blendMode = source.BlendMode;
			extractDeployment = source.ExtractDeployment;
			pathVisualObject = source.pathVisualObject;
		}

		#endregion

		#region - Identification -

		internal PdfPathVisualObject ToggleSelection
		{
			get { return pathVisualObject; }
			set { pathVisualObject = value; }
		}

		internal string ExtractDeployment
		{
			get { return extractDeployment; }
			set { extractDeployment = value; }
		}

		#endregion

		#region - General graphics state 4.3 -

		public virtual double[] StrokeColor
		{
			get { return strokeColor; }
			set { strokeColor = value; }
		}

		public PdfColorSpace StrokeColorSpace
		{
			get { return strokeColorSpace; }
			set { strokeColorSpace = value; }
		}

		public string StrokePatternColorID
		{
			get { return strokePatternColorID; }
			set { strokePatternColorID = value; }
		}

		public string StrokeColorSpaceID
		{
			get { return strokeColorSpaceID; }
			set { strokeColorSpaceID = value; }
		}

		public virtual double[] FillColor
		{
			get { return fillColor; }
			set { fillColor = value; }
		}

		public PdfColorSpace FillColorSpace
		{
			get { return fillColorSpace; }
			set { fillColorSpace = value; }
		}

		public string FillPatternColorID
		{
			get { return fillPatternColorID; }
			set { fillPatternColorID = value; }
		}

		public string FillColorSpaceID
		{
			get { return fillColorSpaceID; }
			set { fillColorSpaceID = value; }
		}

		public double LineWidth
		{
			get { return lineWidth; }
			set { lineWidth = value; }
		}

		public double MiterLimit
		{
			get { return miterLimit; }
			set { miterLimit = value; }
		}

		public PdfLineCap LineCap
		{
			get { return lineCap; }
			set { lineCap = value; }
		}

		public PdfLineJoin LineJoin
		{
			get { return lineJoin; }
			set { lineJoin = value; }
		}

		public PdfBlendMode BlendMode
		{
			get { return blendMode; }
			set { blendMode = value; }
		}

		public double StrokeAlpha
		{
			get { return strokeAlpha; }
			set { strokeAlpha = value; }
		}

		public double FillAlpha
		{
			get { return fillAlpha; }
			set { fillAlpha = value; }
		}

		public double DashPhase
		{
			get { return dashPhase; }
			set { dashPhase = value; }
		}

		public double[] DashPattern
		{
			get { return dashPattern; }
			set { dashPattern = value; }
		}

		public PdfMatrix CTM
		{
			get { return ctm; }
			set { ctm = value; }
		}

		public PdfCosDictionary FontDictionary
		{
			get { return fontDictionary; }
			set { fontDictionary = value; }
		}

		public double FontSize
		{
			get { return fontSize; }
			set { fontSize = value; }
		}

		public string FontDictionaryID
		{
			get { return fontDictionaryID; }
			set { fontDictionaryID = value; }
		}

		#endregion

		#region - Text state 5.2 -

		public PdfMatrix Tm
		{
			get { return tm; }
			set { tm = value; }
		}

		public PdfMatrix Tlm
		{
			get { return tlm; }
			set { tlm = value; }
		}

		public double CharacterSpacing
		{
			get { return characterSpacing; }
			set { characterSpacing = value; }
		}

		public double WordSpacing
		{
			get { return wordSpacing; }
			set { wordSpacing = value; }
		}

		public double HorizontalScaling
		{
			get { return horizontalScaling; }
			set { horizontalScaling = value; }
		}

		public double TextLeading
		{
			get { return textLeading; }
			set { textLeading = value; }
		}

		public PdfTextRenderingMode TextRenderingMode
		{
			get { return textRenderingMode; }
			set { textRenderingMode = value; }
		}

		public double TextRise
		{
			get { return textRise; }
			set { textRise = value; }
		}
		#endregion

		public int ClipDepth
		{
			get { return clipDepth; }
			set { clipDepth = value; }
		}

		/// <summary>
		/// Brings the stroke side of the state in line with the pen. Each field is updated as its
		/// operator is written, so a second call with an unchanged pen writes nothing for width,
		/// cap and join. A null pen writes nothing. A pen with a null color skips the color step
		/// but still updates the line settings.
		/// </summary>
		internal void ListResource(System.IO.Stream stream, PdfPen pen, PdfContentStreamContainer resources)
		{
			if (pen == null)
			{
				return;
			}

			if (pen.Color != null)
			{
				string colorSpaceID = "";
				string patternID = null;
				double[] paintColor = null;

				// A pattern color needs a pattern resource name as well as a color space name. For
				// an uncolored tiling pattern the pen must carry a paint color, whose components
				// are written after the pattern name. Other patterns use the bare /Pattern space
				// with no components.
				if (pen.Color.ColorSpace.Type == PdfColorSpaceType.Pattern)
				{
					PdfPattern pattern = (pen.Color.ColorSpace as PdfPatternColorSpace).Pattern;

					if (pattern is PdfUncoloredTilingPattern)
					{
						PdfPatternPen patternPen = pen as PdfPatternPen;

						if (patternPen.UncoloredPatternPaintColor == null)
						{
							throw new ArgumentException("The pattern pen uses an uncolored pattern but it does not specify a color for painting the pattern.");
						}

						paintColor = patternPen.UncoloredPatternPaintColor.ShowServer;

						// The paint color's space is registered to get its resource name, which is
						// stored as element 1 of the pattern color space's array, the underlying
						// space PDF requires for an uncolored pattern.
						string paintColorSpaceID = resources.AttachPath(patternPen.UncoloredPatternPaintColor.ColorSpace);
						colorSpaceID = resources.AttachPath(pen.Color.ColorSpace);
						(pen.Color.ColorSpace as PdfPatternColorSpace).Array[1] = new PdfCosName(paintColorSpaceID);
					}
					else
					{
						colorSpaceID = "/Pattern";						
					}
					
					patternID = resources.SortPath(pattern);
				}
				else
				{
					colorSpaceID = resources.AttachPath(pen.Color.ColorSpace);					
				}

				// The space operator goes out only when the space changes, and it comes before the
				// color because color operands are read in the current stroke space.
				if (!pen.Color.CopyCondition(strokeColor))
				{
					if (!pen.Color.ColorSpace.Equals(this.strokeColorSpace))
					{
						PdfOperatorWriter.WriteStrokeColorSpace(stream, colorSpaceID);
					}

					strokeColor = pen.Color.ShowServer;
					strokeColorSpace = pen.Color.ColorSpace;
					
					// Without a pattern the color components are written directly. With a pattern,
					// the pattern name is written with the paint components for an uncolored
					// pattern, or with none.
					if (patternID == null)
					{
						PdfOperatorWriter.WriteStrokeColor(stream, strokeColorSpace, strokeColor, 0, strokeColor.Length);						
					}
					else
					{
						if (paintColor == null)
						{
							PdfOperatorWriter.WriteStrokePatternColor(stream, strokeColorSpace, patternID, null, 0, 0);
						}
						else
						{
							PdfOperatorWriter.WriteStrokePatternColor(stream, strokeColorSpace, patternID, paintColor, 0, paintColor.Length);
						}
					}					
				}
			}

			// Width, cap and join are each compared and written separately, so changing only the
			// width writes a single operator.
			if (pen.Width != lineWidth)
			{
				lineWidth = pen.Width;
				PdfOperatorWriter.WriteLineWidth(stream, lineWidth);
			}

			if (pen.LineCap != lineCap)
			{
				lineCap = pen.LineCap;
				PdfOperatorWriter.WriteLineCap(stream, (int)lineCap);
			}

			if (pen.LineJoin != lineJoin)
			{
				lineJoin = pen.LineJoin;
				PdfOperatorWriter.WriteLineJoin(stream, (int)lineJoin);
			}

			// The stored dash pattern is a clone, so later edits to the pen's array do not alter
			// the recorded state, and a null pen pattern is stored as null.
			if (pen.DashOffset != dashPhase || pen.DashPattern != dashPattern)
			{
			    dashPhase = pen.DashOffset;
			    dashPattern = (pen.DashPattern != null) ? (double[])pen.DashPattern.Clone() : null;
                PdfOperatorWriter.WriteDashPattern(stream, dashPattern, dashPhase);
			}
		}

		/// <summary>
		/// Follows the same steps as the pen overload, but only for the fill color, since a brush
		/// carries no line settings. A null brush or a null brush color writes nothing.
		/// </summary>
		internal void ListResource(System.IO.Stream stream, PdfBrush brush, PdfContentStreamContainer resources)
		{
			if (brush == null || brush.Color == null)
			{
				return;
			}

			string colorSpaceID = "";
			string patternID = null;
			double[] paintColor = null;

			if (brush.Color.ColorSpace.Type == PdfColorSpaceType.Pattern)
			{
				PdfPattern pattern = (brush.Color.ColorSpace as PdfPatternColorSpace).Pattern;

				if (pattern is PdfUncoloredTilingPattern)
				{
					PdfPatternBrush patternBrush = brush as PdfPatternBrush;

					if (patternBrush.UncoloredPatternPaintColor == null)
					{
						throw new ArgumentException("The pattern brush uses an uncolored pattern but it does not specify a color for painting the pattern.");
					}

					paintColor = patternBrush.UncoloredPatternPaintColor.ShowServer;

					string paintColorSpaceID = resources.AttachPath(patternBrush.UncoloredPatternPaintColor.ColorSpace);
					colorSpaceID = resources.AttachPath(brush.Color.ColorSpace);
					(brush.Color.ColorSpace as PdfPatternColorSpace).Array[1] = new PdfCosName(paintColorSpaceID);
				}
				else
				{
					colorSpaceID = "/Pattern";
				}

				patternID = resources.SortPath(pattern);
			}
			else
			{
				colorSpaceID = resources.AttachPath(brush.Color.ColorSpace);
			}

			// The fill space and color are stored before writing, so WriteFillColor receives the
			// new space along with its components.
			if (!brush.Color.CopyCondition(this.fillColor))
			{
				if (!brush.Color.ColorSpace.Equals(this.fillColorSpace))
				{
					PdfOperatorWriter.WriteFillColorSpace(stream, colorSpaceID);
				}

				this.fillColor = brush.Color.ShowServer;
				this.fillColorSpace = brush.Color.ColorSpace;
                
                if (patternID == null)
				{
					PdfOperatorWriter.WriteFillColor(stream, fillColorSpace, fillColor, 0, fillColor.Length);
				}
				else
				{
					if (paintColor == null)
					{
						PdfOperatorWriter.WriteFillPatternColor(stream, fillColorSpace, patternID, null, 0, 0);
					}
					else
					{
						PdfOperatorWriter.WriteFillPatternColor(stream, fillColorSpace, patternID, paintColor, 0, paintColor.Length);
					}
				}
			}
		}

		/// <summary>
		/// Returns the /BaseFont name without its leading slash or a subset tag ending in '+'. For
		/// example, "/ABCDEF+Helvetica" gives "Helvetica" because the slash is dropped with the
		/// tag, and "/Helvetica" also gives "Helvetica". With no font dictionary the result is
		/// empty.
		/// </summary>
		internal string AttachPath()
		{
			string baseFont = "";
			if (fontDictionary != null)
			{
				baseFont = fontDictionary.SelectSolution("/BaseFont", "");
				int index = baseFont.IndexOf("+");
				if (index >= 0)
				{
					baseFont = baseFont.Substring(index + 1);
				}
				else
				{
					if (baseFont.StartsWith("/"))
					{
						baseFont = baseFont.Substring(1);
					}
				}
			}
			return baseFont;
		}
	}
}
