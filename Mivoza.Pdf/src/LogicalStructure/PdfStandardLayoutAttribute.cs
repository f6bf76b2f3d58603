using System;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.NetStandard;

namespace Mivoza.Pdf.LogicalStructure
{
	/// <summary>
	/// Layout PdfStandardLayoutAttribute (ISO 32000-1:2008, Section 14.8.5.3).
	/// </summary>
	public class PdfStandardLayoutAttribute : PdfStructureElementAttribute
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="PdfStandardLayoutAttribute"/> class.
		/// </summary>
		public PdfStandardLayoutAttribute()
		{
			// Every attribute object written by this class identifies itself as the Layout owner,
			// so it is set before any property can add keys.
			CosDictionary[PdfNames.O] = PdfNames.Layout; //required
		}

		/// <summary>
		/// Gets or sets the placement.
		/// </summary>
		/// <value>
		/// The placement.
		/// </value>
		public PdfStandardLayoutPlacement Placement
		{
			get
			{
				// An absent key or a name that does not parse as a member falls back to Block, so
				// a dictionary without Placement reads as block placement.
				return EnumHelper.ParseEnum(CosDictionary.GetKeyValueAsString(PdfNames.Placement, String.Empty), PdfStandardLayoutPlacement.Block);
			}
			set
			{
				// The enum member name is written as the PDF name, so renaming a member changes
				// the value stored in the file.
				CosDictionary[PdfNames.Placement] = new PdfCosName("/" + value.ToString());
			}
		}

		/// <summary>
		/// Gets or sets the writing mode.
		/// </summary>
		/// <value>
		/// The writing mode.
		/// </value>
		public PdfStandardLayoutWritingMode WritingMode
		{
			get
			{
				// Unknown or absent values leave the default, so reading never throws on an
				// unexpected name.
				var result = PdfStandardLayoutWritingMode.LeftToRightTopToBottom;
				var valueToParse = CosDictionary.GetKeyValueAsString(PdfNames.WritingMode, String.Empty);

				// These names are matched exactly, including the leading slash and case, because
				// member names differ from the stored abbreviations and ParseEnum cannot be used.
				switch (valueToParse)
				{
					case "/LrTb":
						result = PdfStandardLayoutWritingMode.LeftToRightTopToBottom;
						break;
					case "/RlTb":
						result = PdfStandardLayoutWritingMode.RightToLeftTopToBottom;
						break;
					case "/TbRl":
						result = PdfStandardLayoutWritingMode.TopToBottomRightToLeft;
						break;
					case "/TbLr":
						result = PdfStandardLayoutWritingMode.TopToBottomLeftToRight;
						break;
					case "/LrBt":
						result = PdfStandardLayoutWritingMode.LeftToRightBottomToTop;
						break;
					case "/RlBt":
						result = PdfStandardLayoutWritingMode.RightToLeftBottomToTop;
						break;
					case "/BtRl":
						result = PdfStandardLayoutWritingMode.BottomToTopRightToLeft;
						break;
					case "/BtLr":
						result = PdfStandardLayoutWritingMode.BottomToTopLeftToRight;
						break;
				}

				return result;
			}
			set
			{
				// A value outside the listed members is written as LrTb rather than failing.
				var valueToWrite = "/LrTb";

				switch (value)
				{
					case PdfStandardLayoutWritingMode.LeftToRightTopToBottom:
						valueToWrite = "/LrTb";
						break;
					case PdfStandardLayoutWritingMode.RightToLeftTopToBottom:
						valueToWrite = "/RlTb";
						break;
					case PdfStandardLayoutWritingMode.TopToBottomRightToLeft:
						valueToWrite = "/TbRl";
						break;
					case PdfStandardLayoutWritingMode.TopToBottomLeftToRight:
						valueToWrite = "/TbLr";
						break;
					case PdfStandardLayoutWritingMode.LeftToRightBottomToTop:
						valueToWrite = "/LrBt";
						break;
					case PdfStandardLayoutWritingMode.RightToLeftBottomToTop:
						valueToWrite = "/RlBt";
						break;
					case PdfStandardLayoutWritingMode.BottomToTopRightToLeft:
						valueToWrite = "/BtRl";
						break;
					case PdfStandardLayoutWritingMode.BottomToTopLeftToRight:
						valueToWrite = "/BtLr";
						break;
				}

				CosDictionary[PdfNames.WritingMode] = new PdfCosName(valueToWrite);
			}
		}

		/// <summary>
		/// Gets or sets the background color.
		/// </summary>
		/// <value>
		/// The background color.
		/// </value>
		public PdfRgbColor BackgroundColor
		{
			get
			{
				PdfRgbColor result = null;
				var background = CosDictionary[PdfNames.BackgroundColor] as PdfCosArray;

				if (background != null)
				{
					// Only a three-component array is read as RGB; any other length returns null
					// as if the key were absent.
					if (background.Length == 3)
					{
						var componets = background.ReplaceContext();
						// Components are in the 0 to 1 range and are rounded to the nearest byte,
						// e.g. 0.5 gives 255 * 0.5 + 0.5 = 128.
						result = new PdfRgbColor((byte)(255 * componets[0] + 0.5), (byte)(255 * componets[1] + 0.5), (byte)(255 * componets[2] + 0.5));
					}
				}

				return result;
			}
			set
			{
				// Assigning null stores null under the key rather than writing an empty array.
				CosDictionary[PdfNames.BackgroundColor] = value != null ? new PdfCosArray(value.NormalizedComponents) : null;
			}
		}

		/// <summary>
		/// Gets or sets the color of the border.
		/// </summary>
		/// <value>
		/// The color of the border.
		/// </value>
		public PdfRgbColor BorderColor
		{
			get
			{
				PdfRgbColor result = null;
				var border = CosDictionary[PdfNames.BorderColor] as PdfCosArray;

				if (border != null)
				{
					if (border.Length == 3)
					{
						var componets = border.ReplaceContext();
						result = new PdfRgbColor((byte)(255 * componets[0] + 0.5), (byte)(255 * componets[1] + 0.5), (byte)(255 * componets[2] + 0.5));
					}
				}

				return result;
			}
			set
			{
				CosDictionary[PdfNames.BorderColor] = value != null ? new PdfCosArray(value.NormalizedComponents) : null;
			}
		}

		/// <summary>
		/// Gets or sets the border style.
		/// </summary>
		/// <value>
		/// The border style.
		/// </value>
		public PdfStandardLayoutBorderStyle BorderStyle
		{
			get
			{
				return EnumHelper.ParseEnum(CosDictionary.GetKeyValueAsString(PdfNames.BorderStyle, String.Empty), PdfStandardLayoutBorderStyle.None);
			}
			set
			{
				CosDictionary[PdfNames.BorderStyle] = new PdfCosName("/" + value.ToString());
			}
		}

		/// <summary>
		/// Gets or sets the border thickness.
		/// </summary>
		/// <value>
		/// The border thickness.
		/// </value>
		public double BorderThickness
		{
			get
			{
				// An absent or non-numeric value reads as 0.
				double result = 0;
				var valueReceived = CosDictionary[PdfNames.BorderThickness] as PdfCosNumber;

				if (valueReceived != null)
				{
					result = valueReceived.Value;
				}

				return result;
			}
			set
			{
				CosDictionary[PdfNames.BorderThickness] =  new PdfCosNumber(value);
			}
		}

		/// <summary>
		/// Gets or sets the padding.
		/// </summary>
		/// <value>
		/// The padding.
		/// </value>
		public double Padding
		{
			get
			{
				double result = 0;
				var valueReceived = CosDictionary[PdfNames.Padding] as PdfCosNumber;

				if (valueReceived != null)
				{
					result = valueReceived.Value;
				}

				return result;
			}
			set
			{
				CosDictionary[PdfNames.Padding] = new PdfCosNumber(value);
			}
		}

		/// <summary>
		/// Gets or sets the color of the color.
		/// </summary>
		/// <value>
		/// The color of the color.
		/// </value>
		public PdfRgbColor Color
		{
			get
			{
				PdfRgbColor result = null;
				var valueReceived = CosDictionary[PdfNames.Color] as PdfCosArray;

				if (valueReceived != null)
				{
					if (valueReceived.Length == 3)
					{
						var componets = valueReceived.ReplaceContext();
						result = new PdfRgbColor((byte)(255 * componets[0] + 0.5), (byte)(255 * componets[1] + 0.5), (byte)(255 * componets[2] + 0.5));
					}
				}

				return result;
			}
			set
			{
				CosDictionary[PdfNames.Color] = value != null ? new PdfCosArray(value.NormalizedComponents) : null;
			}
		}

		/// <summary>
		/// Gets or sets the space before.
		/// </summary>
		/// <value>
		/// The space before.
		/// </value>
		public double SpaceBefore
		{
			get
			{
				double result = 0;
				var valueReceived = CosDictionary[PdfNames.SpaceBefore] as PdfCosNumber;

				if (valueReceived != null)
				{
					result = valueReceived.Value;
				}

				return result;
			}
			set
			{
				CosDictionary[PdfNames.SpaceBefore] = new PdfCosNumber(value);
			}
		}

		/// <summary>
		/// Gets or sets the space after.
		/// </summary>
		/// <value>
		/// The space after.
		/// </value>
		public double SpaceAfter
		{
			get
			{
				double result = 0;
				var valueReceived = CosDictionary[PdfNames.SpaceAfter] as PdfCosNumber;

				if (valueReceived != null)
				{
					result = valueReceived.Value;
				}

				return result;
			}
			set
			{
				CosDictionary[PdfNames.SpaceAfter] = new PdfCosNumber(value);
			}
		}

		/// <summary>
		/// Gets or sets the start indent.
		/// </summary>
		/// <value>
		/// The start indent.
		/// </value>
		public double StartIndent
		{
			get
			{
				double result = 0;
				var valueReceived = CosDictionary[PdfNames.StartIndent] as PdfCosNumber;

				if (valueReceived != null)
				{
					result = valueReceived.Value;
				}

				return result;
			}
			set
			{
				CosDictionary[PdfNames.StartIndent] = new PdfCosNumber(value);
			}
		}

		/// <summary>
		/// Gets or sets the end indent.
		/// </summary>
		/// <value>
		/// The end indent.
		/// </value>
		public double EndIndent
		{
			get
			{
				double result = 0;
				var valueReceived = CosDictionary[PdfNames.EndIndent] as PdfCosNumber;

				if (valueReceived != null)
				{
					result = valueReceived.Value;
				}

				return result;
			}
			set
			{
				CosDictionary[PdfNames.EndIndent] = new PdfCosNumber(value);
			}
		}

		/// <summary>
		/// Gets or sets the text indent.
		/// </summary>
		/// <value>
		/// The text indent.
		/// </value>
		public double TextIndent
		{
			get
			{
				double result = 0;
				var valueReceived = CosDictionary[PdfNames.TextIndent] as PdfCosNumber;

				if (valueReceived != null)
				{
					result = valueReceived.Value;
				}

				return result;
			}
			set
			{
				CosDictionary[PdfNames.TextIndent] = new PdfCosNumber(value);
			}
		}

		/// <summary>
		/// Gets or sets the text align.
		/// </summary>
		/// <value>
		/// The text align.
		/// </value>
		public PdfStandardLayoutTextAlign TextAlign
		{
			get
			{
				return EnumHelper.ParseEnum(CosDictionary.GetKeyValueAsString(PdfNames.TextAlign, String.Empty), PdfStandardLayoutTextAlign.Start);
			}
			set
			{
				CosDictionary[PdfNames.TextAlign] = new PdfCosName("/" + value.ToString());
			}
		}

		/// <summary>
		/// Gets or sets the bounding box.
		/// </summary>
		/// <value>
		/// The bounding box.
		/// </value>
		public PdfStandardRectangle BoundingBox
		{
			get
			{
				PdfStandardRectangle result = null;
				var bBox = CosDictionary[PdfNames.BBox] as PdfCosArray;

				if (bBox != null)
				{
					// A bounding box is only read when it has exactly four numbers; otherwise null
					// is returned.
					if (bBox.Length == 4)
					{
						bBox.ReplaceContext();
						result = new PdfStandardRectangle(bBox.ReplaceContext());
					}
				}

				return result;
			}
			set
			{
				// The rectangle's own array object is stored in the dictionary, not a new array
				// built here.
				CosDictionary[PdfNames.BBox] = value != null ? value.Array : null;
			}
		}

		/// <summary>
		/// Gets or sets the width.
		/// </summary>
		/// <value>
		/// The width.
		/// </value>
		public double Width
		{
			get
			{
				// -1 is returned when the key is absent or holds a name such as Auto, so a
				// negative result means "not a number".
				double result = -1;
				var valueReceived = CosDictionary[PdfNames.Width] as PdfCosNumber;

				if (valueReceived != null)
				{
					result = valueReceived.Value;
				}

				return result;
			}
			set
			{
				// Any negative value is stored as the name Auto, the inverse of the getter
				// returning -1.
				if (value < 0)
				{
					CosDictionary[PdfNames.Width] = new PdfCosName("/Auto");
				}
				else
				{
					CosDictionary[PdfNames.Width] = new PdfCosNumber(value);
				}
			}
		}

		/// <summary>
		/// Gets or sets the height.
		/// </summary>
		/// <value>
		/// The height.
		/// </value>
		public double Height
		{
			get
			{
				double result = -1;
				var valueReceived = CosDictionary[PdfNames.Height] as PdfCosNumber;

				if (valueReceived != null)
				{
					result = valueReceived.Value;
				}

				return result;
			}
			set
			{
				if (value < 0)
				{
					CosDictionary[PdfNames.Height] = new PdfCosName("/Auto");
				}
				else
				{
					CosDictionary[PdfNames.Height] = new PdfCosNumber(value);
				}
			}
		}

		/// <summary>
		/// Gets or sets the block align.
		/// </summary>
		/// <value>
		/// The block align.
		/// </value>
		public PdfStandardLayoutBlockAlign BlockAlign
		{
			get
			{
				return EnumHelper.ParseEnum(CosDictionary.GetKeyValueAsString(PdfNames.BlockAlign, String.Empty), PdfStandardLayoutBlockAlign.Before);
			}
			set
			{
				CosDictionary[PdfNames.BlockAlign] = new PdfCosName("/" + value.ToString());
			}
		}

		/// <summary>
		/// Gets or sets the inline align.
		/// </summary>
		/// <value>
		/// The inline align.
		/// </value>
		public PdfStandardLayoutInlineAlign InlineAlign
		{
			get
			{
				return EnumHelper.ParseEnum(CosDictionary.GetKeyValueAsString(PdfNames.InlineAlign, String.Empty), PdfStandardLayoutInlineAlign.Start);
			}
			set
			{
				CosDictionary[PdfNames.InlineAlign] = new PdfCosName("/" + value.ToString());
			}
		}

		/// <summary>
		/// Gets or sets the table cell border style.
		/// </summary>
		/// <value>
		/// The table cell border style.
		/// </value>
		public PdfStandardLayoutBorderStyle TableCellBorderStyle
		{
			get
			{
				return EnumHelper.ParseEnum(CosDictionary.GetKeyValueAsString(PdfNames.TBorderStyle, String.Empty), PdfStandardLayoutBorderStyle.None);
			}
			set
			{
				CosDictionary[PdfNames.TBorderStyle] = new PdfCosName("/" + value.ToString());
			}
		}

		/// <summary>
		/// Gets or sets the table cell padding.
		/// </summary>
		/// <value>
		/// The table cell padding.
		/// </value>
		public double TableCellPadding
		{
			get
			{
				double result = 0;
				var valueReceived = CosDictionary[PdfNames.TPadding] as PdfCosNumber;

				if (valueReceived != null)
				{
					result = valueReceived.Value;
				}

				return result;
			}
			set
			{
				CosDictionary[PdfNames.TPadding] = new PdfCosNumber(value);
			}
		}

		/// <summary>
		/// Gets or sets the baseline shift.
		/// </summary>
		/// <value>
		/// The baseline shift.
		/// </value>
		public double BaselineShift
		{
			get
			{
				double result = 0;
				var valueReceived = CosDictionary[PdfNames.BaselineShift] as PdfCosNumber;

				if (valueReceived != null)
				{
					result = valueReceived.Value;
				}

				return result;
			}
			set
			{
				CosDictionary[PdfNames.BaselineShift] = new PdfCosNumber(value);
			}
		}

		/// <summary>
		/// Gets or sets the height of the line.
		/// </summary>
		/// <value>
		/// The height of the line.
		/// </value>
		public double LineHeight
		{
			get
			{
				// -1 is returned for an absent key and also for the Normal and Auto names, so the
				// getter cannot tell those three apart.
				double result = -1;
				var valueReceived = CosDictionary[PdfNames.LineHeight] as PdfCosNumber;

				if (valueReceived != null)
				{
					result = valueReceived.Value;
				}

				return result;
			}
			set
			{
				// The setter maps ranges to names: -2 or less stores Normal, above -2 up to 0
				// stores Auto, and only positive values are stored as numbers. For example -1
				// stores Auto and -3 stores Normal.
				if (value <= -2)
				{
					CosDictionary[PdfNames.LineHeight] = new PdfCosName("/Normal");
				}
				else
				{
					if (value <= 0)
					{
						CosDictionary[PdfNames.LineHeight] = new PdfCosName("/Auto");
					}
					else
					{
						CosDictionary[PdfNames.LineHeight] = new PdfCosNumber(value);
					}
				}
			}
		}

		/// <summary>
		/// Gets or sets the text position.
		/// </summary>
		/// <value>
		/// The text position.
		/// </value>
		public PdfStandardLayoutTextPosition TextPosition
		{
			get
			{
				var result = PdfStandardLayoutTextPosition.Normal;
				var valueToParse = CosDictionary.GetKeyValueAsString(PdfNames.TextPosition, String.Empty);

				// Sub and Sup are abbreviations that differ from the member names, so the mapping
				// is explicit in both directions.
				switch (valueToParse)
				{
					case "/Sub":
						result = PdfStandardLayoutTextPosition.Subscript;
						break;
					case "/Sup":
						result = PdfStandardLayoutTextPosition.Superscript;
						break;
					case "/Normal":
						result = PdfStandardLayoutTextPosition.Normal;
						break;
				}

				return result;
			}
			set
			{
				var valueToWrite = "/Normal";

				switch (value)
				{
					case PdfStandardLayoutTextPosition.Normal:
						valueToWrite = "/Normal";
						break;
					case PdfStandardLayoutTextPosition.Subscript:
						valueToWrite = "/Sub";
						break;
					case PdfStandardLayoutTextPosition.Superscript:
						valueToWrite = "/Sup";
						break;
				}

				CosDictionary[PdfNames.TextPosition] = new PdfCosName(valueToWrite);
			}
		}

		/// <summary>
		/// Gets or sets the color of the text decoration.
		/// </summary>
		/// <value>
		/// The color of the text decoration.
		/// </value>
		public PdfRgbColor TextDecorationColor
		{
			get
			{
				PdfRgbColor result = null;
				var valueReceived = CosDictionary[PdfNames.TextDecorationColor] as PdfCosArray;

				if (valueReceived != null)
				{
					if (valueReceived.Length == 3)
					{
						var componets = valueReceived.ReplaceContext();
						result = new PdfRgbColor((byte)(255 * componets[0] + 0.5), (byte)(255 * componets[1] + 0.5), (byte)(255 * componets[2] + 0.5));
					}
				}

				return result;
			}
			set
			{
				CosDictionary[PdfNames.TextDecorationColor] = value != null ? new PdfCosArray(value.NormalizedComponents) : null;
			}
		}

		/// <summary>
		/// Gets or sets the text decoration thickness.
		/// </summary>
		/// <value>
		/// The text decoration thickness.
		/// </value>
		public double TextDecorationThickness
		{
			get
			{
				double result = 0;
				var valueReceived = CosDictionary[PdfNames.TextDecorationThickness] as PdfCosNumber;

				if (valueReceived != null)
				{
					result = valueReceived.Value;
				}

				return result;
			}
			set
			{
				// Negative thickness is clamped to 0 before storing.
				if (value < 0)
				{
					value = 0;
				}

				CosDictionary[PdfNames.TextDecorationThickness] = new PdfCosNumber(value);
			}
		}

		/// <summary>
		/// Gets or sets the type of the text decoration.
		/// </summary>
		/// <value>
		/// The type of the text decoration.
		/// </value>
		public PdfStandardLayoutTextDecorationType TextDecorationType
		{
			get
			{
				return EnumHelper.ParseEnum(CosDictionary.GetKeyValueAsString(PdfNames.TextDecorationType, String.Empty), PdfStandardLayoutTextDecorationType.None);
			}
			set
			{
				CosDictionary[PdfNames.TextDecorationType] = new PdfCosName("/" + value.ToString());
			}
		}

		/// <summary>
		/// Gets or sets the ruby align.
		/// </summary>
		/// <value>
		/// The ruby align.
		/// </value>
		public PdfStandardLayoutRubyAlign RubyAlign
		{
			get
			{
				return EnumHelper.ParseEnum(CosDictionary.GetKeyValueAsString(PdfNames.RubyAlign, String.Empty), PdfStandardLayoutRubyAlign.Distribute);
			}
			set
			{
				CosDictionary[PdfNames.RubyAlign] = new PdfCosName("/" + value.ToString());
			}
		}

		/// <summary>
		/// Gets or sets the ruby position.
		/// </summary>
		/// <value>
		/// The ruby position.
		/// </value>
		public PdfStandardLayoutRubyPosition RubyPosition
		{
			get
			{
				return EnumHelper.ParseEnum(CosDictionary.GetKeyValueAsString(PdfNames.RubyPosition, String.Empty), PdfStandardLayoutRubyPosition.Before);
			}
			set
			{
				CosDictionary[PdfNames.RubyPosition] = new PdfCosName("/" + value.ToString());
			}
		}

		/// <summary>
		/// Gets or sets the glyph orientation vertical.
		/// </summary>
		/// <value>
		/// The glyth orientation vertical.
		/// </value>
		public int GlyphOrientationVertical
		{
			get
			{
				var result = -1;
				var valueReceived = CosDictionary[PdfNames.GlyphOrientationVertical] as PdfCosNumber;

				if (valueReceived != null)
				{
					// A fractional stored number is truncated toward zero, e.g. 90.7 reads as 90.
					result = (int)valueReceived.Value;
				}

				return result;
			}
			set
			{
				// Negative values store Auto, and the getter then returns -1.
				if (value < 0)
				{
					CosDictionary[PdfNames.GlyphOrientationVertical] = new PdfCosName("/Auto");
				}
				else
				{
					CosDictionary[PdfNames.GlyphOrientationVertical] = new PdfCosNumber(value);
				}
			}
		}

		/// <summary>
		/// Gets or sets the column count.
		/// </summary>
		/// <value>
		/// The column count.
		/// </value>
		public int ColumnCount
		{
			get
			{
				// An absent count reads as one column.
				var result = 1;
				var valueReceived = CosDictionary[PdfNames.ColumnCount] as PdfCosNumber;

				if (valueReceived != null)
				{
					result = (int)valueReceived.Value;
				}

				return result;
			}
			set
			{
				// Counts below 1 remove the key by storing null, and the getter then reads 1.
				CosDictionary[PdfNames.ColumnCount] = value >= 1 ? new PdfCosNumber(value) : null;
			}
		}

		/// <summary>
		/// Gets or sets the column gap.
		/// </summary>
		/// <value>
		/// The column gap.
		/// </value>
		public double ColumnGap
		{
			get
			{
				// An absent gap reads as 1, not 0.
				double result = 1;
				var valueReceived = CosDictionary[PdfNames.ColumnGap] as PdfCosNumber;

				if (valueReceived != null)
				{
					result = valueReceived.Value;
				}

				return result;
			}
			set
			{
				CosDictionary[PdfNames.ColumnGap] = new PdfCosNumber(value);
			}
		}

		/// <summary>
		/// Gets or sets the column widths.
		/// </summary>
		/// <value>
		/// The column widths.
		/// </value>
		public double[] ColumnWidths
		{
			get
			{
				double[] result = null;
				// Column widths may be stored either as a single number or as an array; a single
				// number is returned as a one-element array.
				var valueSingle = CosDictionary[PdfNames.ColumnWidths] as PdfCosNumber;

				if (valueSingle != null)
				{
					result = new[] {valueSingle.Value};
				}
				else
				{
					var valueMultiple = CosDictionary[PdfNames.ColumnWidths] as PdfCosArray;

					if (valueMultiple != null)
					{
						result = valueMultiple.ReplaceContext();
					}
				}

				return result;
			}
			set
			{
				// Null and empty arrays both clear the key, so the getter then returns null rather
				// than an empty array.
				if ((value == null) || (value.Length == 0))
				{
					CosDictionary[PdfNames.ColumnWidths] = null;
				}
				else
				{
					// One width is written as a bare number, matching the single-number form the
					// getter accepts.
					if (value.Length == 1)
					{
						CosDictionary[PdfNames.ColumnWidths] = new PdfCosNumber(value[0]);
					}
					else
					{
						CosDictionary[PdfNames.ColumnWidths] = new PdfCosArray(value);
					}
				}
			}
		}
	}
}
