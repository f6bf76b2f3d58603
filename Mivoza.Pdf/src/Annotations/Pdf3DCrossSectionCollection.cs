/*
 * Keeps a list of cross sections in step with the /SA array of an owning dictionary, each item
 * sitting at the same position as its dictionary in the array. Inserts, replacements and removals
 * go through the overridden hooks. These create /SA on first use and drop it once it becomes empty
 * or the list is cleared.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
namespace Mivoza.Pdf.Annotations
{
	public class Pdf3DCrossSectionCollection : Collection<Pdf3DCrossSection>
	{
		private PdfCosDictionary dictionary;
		protected override void InsertItem(int index, Pdf3DCrossSection newItem)
		{
			PdfCosArray pdfCosArray = this.dictionary.ListCommand("/SA", null);
			if (pdfCosArray == null)
			{
				pdfCosArray = new PdfCosArray();
				this.dictionary[PdfNames.SA] = pdfCosArray;
			}
			// An item whose dictionary is already in /SA is ignored, leaving both the list and the
			// array unchanged.
			if (pdfCosArray.IndexOf(newItem.UpdateRegistry) == -1)
			{
				base.InsertItem(index, newItem);
				pdfCosArray.Insert(index, newItem.UpdateRegistry);
			}
		}
		protected override void SetItem(int index, Pdf3DCrossSection newItem)
		{
			PdfCosArray pdfCosArray = this.dictionary.ListCommand("/SA", null);
			if (pdfCosArray == null)
			{
				pdfCosArray = new PdfCosArray();
				this.dictionary[PdfNames.SA] = pdfCosArray;
			}
			base.SetItem(index, newItem);
			pdfCosArray[index] = newItem.UpdateRegistry;
		}
		protected override void RemoveItem(int index)
		{
			Pdf3DCrossSection item = base[index];
			base.RemoveItem(index);
			PdfCosArray pdfCosArray = this.dictionary[PdfNames.SA] as PdfCosArray;
			if (pdfCosArray != null)
			{
				pdfCosArray.Remove(item.UpdateRegistry);
				if (pdfCosArray.Length == 0)
				{
					this.dictionary[PdfNames.SA] = null;
				}
			}
		}
		protected override void ClearItems()
		{
			base.ClearItems();
			this.dictionary[PdfNames.SA] = null;
		}
		internal Pdf3DCrossSectionCollection(PdfCosDictionary dictionary)
		{
			this.dictionary = dictionary;
			// Loading adds through Items directly, bypassing InsertItem, so /SA is not rewritten.
			// Entries that are not dictionaries are skipped, so positions match /SA only when
			// every entry is a dictionary.
			PdfCosArray pdfCosArray = dictionary.ListCommand("/SA", null);
			if (pdfCosArray != null)
			{
				int i = 0;
				while (i < pdfCosArray.Length)
				{
					PdfCosDictionary pdfCosDictionary = pdfCosArray[i] as PdfCosDictionary;
					if (pdfCosDictionary != null)
					{
						Pdf3DCrossSection item = new Pdf3DCrossSection(pdfCosDictionary);
						this.Items.Add(item);
					}
					i++;
				}
			}
		}
	}
}
