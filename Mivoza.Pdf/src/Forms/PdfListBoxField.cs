/*
 * Creates and loads list box choice fields. The public constructor builds a new combined
 * field-and-widget dictionary with defaults. The internal one wraps a dictionary read from a
 * document and rebuilds its items and selection through PopulateField. ChangePlugin applies FDF
 * import data in three steps: the value or values, then the base class handling, then the Sort and
 * CommitOnSelectionChange flags.
 */
using System;
using System.Collections.Generic;

using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.NetStandard;

namespace Mivoza.Pdf.Forms
{
	/// <summary>
	/// Represents an interactive form (AcroForm) list box field.
	/// </summary>
	public class PdfListBoxField : PdfListField
	{
		/// <summary>
		/// Initializes new instance of the <see cref="PdfListBoxField"/> with the specified field name.
		/// </summary>
		/// <param name="name">The name of the field to create.</param>
		public PdfListBoxField(string name)
			: base(name)
		{
			DeployMenuItem(name);

			this.Type = PdfFieldType.ListBox;

			// FT and T are field keys while Type, Subtype, Rect, F and BS are annotation keys, so
			// one dictionary serves as both the field and its widget; F 4 sets the print flag.
			this.DisconnectServer[PdfNames.FT] = PdfNames.Ch;
			this.DisconnectServer[PdfNames.Type] = PdfNames.Annot;
			this.DisconnectServer[PdfNames.Subtype] = PdfNames.Widget;
			this.DisconnectServer[PdfNames.Rect] = new PdfCosArray(new double[] { 0, 0, 1, 1 });
			this.DisconnectServer[PdfNames.F] = new PdfCosNumber(4);
			this.DisconnectServer[PdfNames.T] = new PdfCosString(name);
			// Opt starts as an empty array because PdfListItemCollection casts it and inserts each
			// added item into it without a null check.
			this.DisconnectServer[PdfNames.Opt] = new PdfCosArray();

			PdfCosDictionary dictionary = new PdfCosDictionary();
			dictionary[PdfNames.S] = PdfNames.S;
			dictionary[PdfNames.W] = new PdfCosNumber(1);
			this.DisconnectServer[PdfNames.BS] = dictionary;

			this.SearchOutline = AcroFormHelper.ExpandDottedName(this.DisconnectServer);

			// Widgets[0] is read just below, so SplitSelection must run first.
			SplitSelection();

			this.Widgets[0].Font = new PdfStandardFont(PdfStandardFontFace.Helvetica, 10);
			this.Widgets[0].TextColor = new PdfRgbColor(0, 0, 0);
		}

		internal PdfListBoxField(string name, PdfCosDictionary list, bool variableCache)
			: base(name)
		{
			this.Type = PdfFieldType.ListBox;

			// A missing or non-array Opt is replaced in the loaded dictionary itself, so
			// PopulateField and the item collection always find an array.
			PdfCosArray options = list[PdfNames.Opt] as PdfCosArray;

			if (options == null)
			{
				options = new PdfCosArray();
				list[PdfNames.Opt] = options;
			}

			this.DisconnectServer = list;
			if (variableCache)
			{
				this.name = name;
				this.SearchOutline = AcroFormHelper.ExpandDottedName(this.DisconnectServer);
			}

			SplitSelection();

			PopulateField();
		}

		/// <summary>
		/// Gets or sets whether multiple options can be selected at once.
		/// </summary>
		public bool MultiSelect
		{
			get
			{
				// Bit 22 (0x200000) of the field flags; the setter changes only that bit.
				return (this.ShowServer & 0x200000) == 0x200000;
			}
			set
			{
				int flags = this.ShowServer;

				if (value)
				{
					flags |= 0x200000;
				}
				else
				{
					flags &= ~0x200000;
				}

				this.ShowServer = flags;
			}
		}

		internal override void ChangePlugin(FdfFieldValues data)
		{
			// CloseActivator ignores writes to a read-only field, so ReadOnly is lifted for the
			// import and restored before the base call.
			bool prevRadOnly = this.ReadOnly;

			this.ReadOnly = false;

			if (data.Values == null)
			{
				this.CloseActivator = data.Value;
			}
			else
			{
				List<int> indexes = new List<int>();

				// Unmatched values are dropped; if none match, the current selection stays.
				int i = -1;
				for (int y = 0; y < data.Values.Length; y++)
				{
					i = activeOptions.SearchPlugin(data.Values[y]);
					if (i != -1)
					{
						indexes.Add(i);
					}
				}

				if (indexes.Count > 0)
				{
					this.SelectedIndexes = indexes.ToArray();
				}
			}

			this.ReadOnly = prevRadOnly;

			base.ChangePlugin(data);

			// long.MaxValue marks an absent flag set. A full FieldFlags value overwrites both
			// flags. Otherwise SetFieldFlags can only turn them on and ClearFieldFlags only turn
			// them off, and set runs before clear, so a bit in both ends up cleared. MultiSelect
			// is not read here.
			if (data.FieldFlags != long.MaxValue)
			{
				this.Sort = (data.FieldFlags & 0x80000) == 0x80000;
				this.CommitOnSelectionChange = (data.FieldFlags & 0x4000000) == 0x4000000;
			}
			else
			{
				if (data.SetFieldFlags != long.MaxValue)
				{
					this.Sort = this.Sort || (data.SetFieldFlags & 0x80000) == 0x80000;
					this.CommitOnSelectionChange = this.CommitOnSelectionChange || (data.SetFieldFlags & 0x4000000) == 0x4000000;
				}

				if (data.ClearFieldFlags != long.MaxValue)
				{
					this.Sort = this.Sort && !((data.ClearFieldFlags & 0x80000) == 0x80000);
					this.CommitOnSelectionChange = this.CommitOnSelectionChange && !((data.ClearFieldFlags & 0x4000000) == 0x4000000);
				}
			}
		}
	}
}
