/*
 * Measures, wraps and fits text for a given font with static helpers. MeasureString gives a
 * single-line size, while WrapString, GetStringHeight and GetStringInBox pass the text through
 * TextLayoutHelper.SearchPartition and work on the lines it returns. GetStringHeight builds on
 * WrapString and turns the line count into a height using font.DeployMenuItem plus line spacing.
 * GetStringInBox keeps the raw partition lines and cuts them off at the box height. The shorter
 * overloads only pack their arguments into PdfStringLayoutOptions and forward them.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Text;
using Mivoza.Pdf.NetStandard;

namespace Mivoza.Pdf.Graphics.Text
{
	public class PdfTextEngine
	{
		/// <summary>
		/// With an internal constructor, code outside the assembly reaches this type only through
		/// its static members.
		/// </summary>
		internal PdfTextEngine()
		{
		
		}

		public static PdfSize MeasureString(string s, PdfFont font)
		{
			if (s == null)
			{
				throw new ArgumentNullException("s cannot be null.");
			}
			if (font == null)
			{
				throw new ArgumentNullException("font cannot be null.");
			}

			// The width comes from font.DeployClient over the whole string, and the height is one
			// font.DeployMenuItem value however many lines s holds.
			PdfSize size = new PdfSize()
			{
				Width = font.DeployClient(s),
				Height = font.DeployMenuItem
			};
			return size;
		}

		public static PdfTextLineCollection WrapString(string s, PdfFont font, double width)
		{
			return PdfTextEngine.WrapString(s, font, width, false);
		}

		public static PdfTextLineCollection WrapString(string s, PdfFont font, double width, bool forceLongWordsWrap)
		{
			if (s == null)
			{
				throw new ArgumentNullException("s cannot be null.");
			}
			if (font == null)
			{
				throw new ArgumentNullException("font cannot be null.");
			}
			if (width <= 0)
			{
				throw new ArgumentOutOfRangeException("width cannot be less than or equal to 0.");
			}
			
			List<PdfTextLine> lines = new List<PdfTextLine>();
			
			// Only Width and ForceLongWordsWrap are set here, so every other option keeps its
			// default during partitioning.
			PdfStringLayoutOptions stringLayoutOptions = new PdfStringLayoutOptions()
			{
				Width = width,
				ForceLongWordsWrap = forceLongWordsWrap
			};
			
			List<string> textLines = TextLayoutHelper.SearchPartition(s, font, stringLayoutOptions);
			
			for (int i = 0; i < textLines.Count; i++)
			{
				// need to trim trailing to account for CR, LF, TAB and spaces in case wrapped on word break or long word wrap
				string text = textLines[i].TrimEnd(new char[] { ' ', '\r', '\n', '\t' });

				// Each rectangle starts at 0,0; callers place the lines themselves.
				PdfTextLine line = new PdfTextLine(text, new PdfVisualRectangle(0, 0, font.DeployClient(text), font.DeployMenuItem));
				lines.Add(line);
			}

			return new PdfTextLineCollection(lines);
		}

		public static double GetStringHeight(string s, PdfFont font, double width)
		{
			return PdfTextEngine.GetStringHeight(s, font, width, false);
		}

		/// <summary>
		/// Height and LineSpacingAdjustment stay at their defaults in the options built here.
		/// </summary>
		public static double GetStringHeight(string s, PdfFont font, double width, bool forceLongWordsWrap)
		{
			PdfStringLayoutOptions slo = new PdfStringLayoutOptions()
			{
				Width = width,
				ForceLongWordsWrap = forceLongWordsWrap
			};

			return PdfTextEngine.GetStringHeight(s, font, slo);
		}

		public static double GetStringHeight(string s, PdfFont font, PdfStringLayoutOptions slo)
		{
			if (s == null)
			{
				throw new ArgumentNullException("s cannot be null.");
			}
			if (font == null)
			{
				throw new ArgumentNullException("font cannot be null.");
			}
			if (slo == null)
			{
				throw new ArgumentNullException("slo cannot be null.");
			}

			// Reusing WrapString means a slo.Width of zero or less is rejected there with
			// ArgumentOutOfRangeException.
			PdfTextLineCollection lineCollection = PdfTextEngine.WrapString(s, font, slo.Width, slo.ForceLongWordsWrap);
			// Spacing is added only between lines: three lines of height 12 with an adjustment of
			// 2 give 3*12 + 2*2 = 40.
			double textHeight = lineCollection.Count * font.DeployMenuItem + (lineCollection.Count - 1) * slo.LineSpacingAdjustment;
			return textHeight;
		}


		public static string GetStringInBox(string s, PdfFont font, double width, double height)
		{
			return PdfTextEngine.GetStringInBox(s, font, width, height, false);
		}

		public static string GetStringInBox(string s, PdfFont font, double width, double height, bool forceLongWordsWrap)
		{
			PdfStringLayoutOptions slo = new PdfStringLayoutOptions()
			{
				Width = width,
				Height = height,
				ForceLongWordsWrap = forceLongWordsWrap
			};

			return PdfTextEngine.GetStringInBox(s, font, slo);
		}

		public static string GetStringInBox(string s, PdfFont font, PdfStringLayoutOptions slo)
		{
			if (s == null)
			{
				throw new ArgumentNullException("s cannot be null.");
			}
			if (font == null)
			{
				throw new ArgumentNullException("font cannot be null.");
			}
			if (slo == null)
			{
				throw new ArgumentNullException("slo cannot be null.");
			}
			// Height is not checked; with a height below one line and non-negative spacing, the
			// else branch below gives zero lines and an empty string.
			if (slo.Width <= 0)
			{
				throw new ArgumentOutOfRangeException("width cannot be less than or equal to 0.");
			}

			// n lines fit when n*h + (n-1)*a <= Height, so n = (Height + a) / (h + a), truncated.
			// With Height 40, h 12, a 2 and five lines, 5*12 + 4*2 = 68 exceeds 40, and 42 / 14
			// gives 3 lines.
			int numOfLinesToUse = 0;
			// Unlike WrapString, the whole slo goes to the partition, and its lines are used
			// without trimming.
			List<string> lines = TextLayoutHelper.SearchPartition(s, font, slo);

			// check if can use all lines
			if (lines.Count * font.DeployMenuItem + (lines.Count - 1) * slo.LineSpacingAdjustment <= slo.Height)
			{
				numOfLinesToUse = lines.Count;
			}
			else
			{
				// only use available space from top to height
				numOfLinesToUse = Math.Min((int) ((slo.Height + slo.LineSpacingAdjustment) / (font.DeployMenuItem + slo.LineSpacingAdjustment)), lines.Count);
			}

			StringBuilder builder = new StringBuilder();

			// The lines are joined with nothing between them, so any separators must already be in
			// the partition output.
			for (int i = 0; i < numOfLinesToUse; ++i)
			{
				// Lines are taken in order from the first, so the result is a prefix of the
				// concatenated partition output.
				builder.Append(lines[i]);
			}
			return builder.ToString();
		}
	}
}
