/*
 * Represents one laid-out line of formatted blocks within a paragraph. It keeps the blocks, three
 * flags, the owning paragraph and two stored numbers. The computed properties take the maximum or
 * sum over the blocks on demand, so they always reflect the current block list. ExitComponent uses
 * the summed value and the paragraph's indents, bullet and alignment to find the line's horizontal
 * start. CleanPlugin merges adjacent compatible blocks in place.
 */
using System;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Graphics.FormattedContent;

namespace Mivoza.Pdf.NetStandard
{
	internal class ReferenceFactory
	{
		private PdfFormattedBlockCollection lastNames;

		private bool childUrl;

		private bool queryToken;

		private bool lineSet;

		private PdfFormattedParagraph reasonDisposed;

		private double variableInitialized;

		private double pathEnabled;

		internal PdfFormattedBlockCollection IncreaseTreeNode => lastNames;

		/// <summary>
		/// Recomputed on every read as the maximum over the blocks; it returns 0 for an empty line.
		/// </summary>
		internal double CloseSolution
		{
			get
			{
				double num = 0.0;
				for (int i = 0; i < lastNames.Count; i++)
				{
					num = Math.Max(num, lastNames[i].FormatAddin);
				}
				return num;
			}
		}

		internal double RemovePath
		{
			get
			{
				double num = 0.0;
				for (int i = 0; i < lastNames.Count; i++)
				{
					num = Math.Max(num, lastNames[i].GenerateActivator);
				}
				return num;
			}
		}

		/// <summary>
		/// The sum of the blocks' SaveAction values, which ExitComponent treats as the line's total
		/// width when aligning.
		/// </summary>
		internal double FormatAddin
		{
			get
			{
				double num = 0.0;
				for (int i = 0; i < lastNames.Count; i++)
				{
					num += lastNames[i].SaveAction;
				}
				return num;
			}
		}

		internal bool GenerateActivator
		{
			get
			{
				return childUrl;
			}
			set
			{
				childUrl = value;
			}
		}

		internal bool SaveAction
		{
			get
			{
				return queryToken;
			}
			set
			{
				queryToken = value;
			}
		}

		internal bool ListPackage
		{
			get
			{
				return lineSet;
			}
			set
			{
				lineSet = value;
			}
		}

		internal PdfFormattedParagraph CloseStream
		{
			get
			{
				return reasonDisposed;
			}
			set
			{
				reasonDisposed = value;
			}
		}

		internal double ToggleDatabase
		{
			get
			{
				return variableInitialized;
			}
			set
			{
				variableInitialized = value;
			}
		}

		internal double ClearTreeNode
		{
			get
			{
				return pathEnabled;
			}
			set
			{
				pathEnabled = value;
			}
		}

		internal ReferenceFactory()
		{
			lastNames = new PdfFormattedBlockCollection();
		}

		/// <summary>
		/// Returns the x offset where the line starts within the available width childUrl. For
		/// example, width 500, indents 20 and 10, bullet 15, flag false, FirstLineIndent -15,
		/// centered, line width 300 gives num2=455, start 35, then 50, then 50+(455-300)/2=127.5.
		/// </summary>
		internal static double ExitComponent(ReferenceFactory lastNames, double childUrl)
		{
			// No bullet space is reserved when the paragraph has no bullet or the SaveAction flag
			// is set.
			double num = ((lastNames.CloseStream.Bullet == null || lastNames.SaveAction) ? 0.0 : lastNames.CloseStream.Bullet.SaveAction);
			double num2 = childUrl - lastNames.CloseStream.LeftIndentation - lastNames.CloseStream.RightIndentation - num;
			double num3 = lastNames.CloseStream.LeftIndentation + num;
			// When the flag is set, only a non-negative first-line indent shifts the start.
			if (lastNames.SaveAction && lastNames.CloseStream.FirstLineIndent >= 0.0)
			{
				num3 += lastNames.CloseStream.FirstLineIndent;
			}
			// When the flag is clear, a negative first-line indent is subtracted, which moves the
			// start to the right.
			if (!lastNames.SaveAction && lastNames.CloseStream.FirstLineIndent < 0.0)
			{
				num3 -= lastNames.CloseStream.FirstLineIndent;
			}
			// Left alignment and any other value keep the indented start unchanged.
			if (lastNames.CloseStream.HorizontalAlign == PdfStringHorizontalAlign.Center)
			{
				num3 += (num2 - lastNames.FormatAddin) / 2.0;
			}
			else if (lastNames.CloseStream.HorizontalAlign == PdfStringHorizontalAlign.Right)
			{
				num3 = num3 + num2 - lastNames.FormatAddin;
			}
			return num3;
		}

		/// <summary>
		/// Compares each block with its right neighbour. When they are compatible, the neighbour is
		/// merged into the left block and removed, and the same pair is tested again. As a result,
		/// a run of compatible blocks A, B, C collapses into A.
		/// </summary>
		internal void CleanPlugin()
		{
			int num = 0;
			int num2 = 1;
			while (num2 < lastNames.Count)
			{
				if (lastNames[num].ToggleDatabase(lastNames[num2]))
				{
					lastNames[num].ClearTreeNode(lastNames[num2]);
					lastNames.RemoveAt(num2);
					continue;
				}
				num++;
				num2 = num + 1;
			}
		}
	}
}
