using System.Collections.ObjectModel;

using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.NetStandard;

namespace Mivoza.Pdf.Forms
{
	/// <summary>
	/// Represents a collection of list items of an interactive form (AcroForm) list field.
	/// </summary>
	public class PdfListItemCollection : Collection<PdfListItem>
	{
		PdfListField ownerField;
		bool isLoading;

		internal PdfListItemCollection(PdfListField ownerField)
		{
			this.ownerField = ownerField;
		}

		internal bool BuildBuilder
		{
			get
			{
				return this.isLoading;
			}
			set
			{
				this.isLoading = value;
			}
		}

		/// <summary>
		/// Inserts a new item at the specified index.
		/// </summary>
		/// <param name="index">The zero-based index of the item to insert.</param>
		/// <param name="newItem">The item to insert.</param>
		protected override void InsertItem(int index, PdfListItem newItem)
		{
			if (!this.isLoading)
			{
				// Each edit is mirrored into Opt as a [value, name] pair at the same index, so Opt
				// and the items stay aligned.
				PdfCosArray field = this.ownerField.DisconnectServer[PdfNames.Opt] as PdfCosArray;
				PdfCosArray option = new PdfCosArray();
				option.Add(new PdfCosString(newItem.Value));
				option.Add(new PdfCosString(newItem.Name));
				field.Insert(index, option);
			}

			base.InsertItem(index, newItem);
		}

		/// <summary>
		/// Replaces the item at the specified index with a new item.
		/// </summary>
		/// <param name="index">The zero-based index of the item to replace.</param>
		/// <param name="newItem">The item to replace.</param>
		protected override void SetItem(int index, PdfListItem newItem)
		{
			if (!this.isLoading)
			{
				PdfCosArray field = this.ownerField.DisconnectServer[PdfNames.Opt] as PdfCosArray;
				PdfCosArray option = new PdfCosArray();
				option.Add(new PdfCosString(newItem.Value));
				option.Add(new PdfCosString(newItem.Name));
				field[index] = option;
			}

			base.SetItem(index, newItem);
		}

		/// <summary>
		/// Removes the item at the specified index.
		/// </summary>
		/// <param name="index">The zero-based index of the item to remove.</param>
		protected override void RemoveItem(int index)
		{
			if (!this.isLoading)
			{
				(this.ownerField.DisconnectServer[PdfNames.Opt] as PdfCosArray).RemoveAt(index);
			}

			base.RemoveItem(index);
		}

		/// <summary>
		/// Removes all items from the list.
		/// </summary>
		protected override void ClearItems()
		{
			(this.ownerField.DisconnectServer[PdfNames.Opt] as PdfCosArray).Clear();

			base.ClearItems();
		}

		/// <summary>
		/// Returns the index of the first option whose export value equals the text, or -1.
		/// </summary>
		internal int SearchPlugin(string set)
		{
			for (int i = 0; i < Count; i++)
			{
				if (this[i].Value == set)
				{
					return i;
				}
			}
			return -1;
		}
	}
}
