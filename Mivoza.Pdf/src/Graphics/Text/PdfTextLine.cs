/*
 * Pairs a line of text with its PdfVisualRectangle and exposes such lines as a read-only list;
 * only code in this assembly can change them or build the list.
 */
using System.Collections.Generic;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Core;

namespace Mivoza.Pdf.Graphics.Text
{
	public class PdfTextLine
	{
		string text;
		PdfVisualRectangle rect;

		internal PdfTextLine(string text, PdfVisualRectangle rect)
		{
			this.text = text;
			this.rect = rect;
		}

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

		public PdfVisualRectangle Rectangle
		{
			get
			{
				return this.rect;
			}
			internal set
			{
				rect = value;
			}
		}
	}

	public class PdfTextLineCollection : System.Collections.ObjectModel.ReadOnlyCollection<PdfTextLine>
	{
		/// <summary>
		/// ReadOnlyCollection wraps the given list without copying it, so later changes to that
		/// list show through.
		/// </summary>
		internal PdfTextLineCollection(IList<PdfTextLine> list)
			: base(list)
		{
		}
	}
	
}
