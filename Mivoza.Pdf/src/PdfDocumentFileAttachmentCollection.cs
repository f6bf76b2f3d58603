/*
 * Keeps a list of attachments in step with a flat PdfCosArray of alternating key strings and file
 * specification dictionaries, where item i sits at positions 2i and 2i + 1. The constructor
 * flattens the catalog's EmbeddedFiles name tree into that array. When the catalog has an /AF
 * array, that array is updated as attachments are added, replaced or removed. The Collection
 * overrides apply every edit to both the list and the array. UpdateAspect normalizes and sorts the
 * keys, reordering through those same overrides.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.NetStandard;

namespace Mivoza.Pdf
{
	public class PdfDocumentFileAttachmentCollection : Collection<PdfDocumentFileAttachment>
	{
		internal PdfDocumentFileAttachmentCollection(PdfCosDictionary catalog)
		{
			PdfCosDictionary pdfCosDictionary = catalog[PdfNames.Names] as PdfCosDictionary;
			if (pdfCosDictionary != null)
			{
				PdfCosDictionary pdfCosDictionary2 = pdfCosDictionary[PdfNames.EmbeddedFiles] as PdfCosDictionary;
				if (pdfCosDictionary2 != null)
				{
					this._names = this.CollectNames(pdfCosDictionary2);
				}
			}
			if (this._names == null)
			{
				this._names = new PdfCosArray();
			}
			this._associatedFiles = (catalog["/AF"] as PdfCosArray);
			// Calls base.InsertItem so that pairs already in _names are not inserted a second time
			// by the override.
			for (int i = 0; i < this._names.Length; i += 2)
			{
				PdfDocumentFileAttachment pdfDocumentFileAttachment = new PdfDocumentFileAttachment(this._names[i + 1] as PdfCosDictionary);
				pdfDocumentFileAttachment.SearchPlugin = (this._names[i] as PdfCosString);
				base.InsertItem(i / 2, pdfDocumentFileAttachment);
			}
		}

		/// <summary>
		/// Linear search by key; returns the first match, or null if none matches.
		/// </summary>
		public PdfDocumentFileAttachment this[string name]
		{
			get
			{
				PdfDocumentFileAttachment result = null;
				for (int i = 0; i < base.Count; i++)
				{
					if (base[i].SearchPlugin.Value == name)
					{
						result = base[i];
						break;
					}
				}
				return result;
			}
		}

		internal PdfCosArray BuildBuilder
		{
			get
			{
				return this._names;
			}
		}

		private PdfCosArray CollectNames(PdfCosDictionary nameTree)
		{
			PdfCosArray result = new PdfCosArray();
			this.CollectNames(result, nameTree);
			return result;
		}

		/// <summary>
		/// Walks the tree depth-first, appending each node's key/value pairs in order while
		/// skipping pairs whose value is not a dictionary, then recurses into Kids.
		/// </summary>
		private void CollectNames(PdfCosArray names, PdfCosDictionary node)
		{
			PdfCosArray pdfCosArray = node[PdfNames.Names] as PdfCosArray;
			if (pdfCosArray != null)
			{
				int i = 0;
				while (i < pdfCosArray.Length)
				{
					PdfCosString pdfCosString = pdfCosArray[i] as PdfCosString;
					PdfCosDictionary pdfCosDictionary = pdfCosArray[i + 1] as PdfCosDictionary;
					if (pdfCosDictionary != null)
					{
						names.Add(pdfCosString);
						names.Add(pdfCosDictionary);
					}
					i += 2;
				}
			}
			PdfCosArray pdfCosArray2 = node[PdfNames.Kids] as PdfCosArray;
			if (pdfCosArray2 != null)
			{
				for (int j = 0; j < pdfCosArray2.Length; j++)
				{
					PdfCosDictionary kid = pdfCosArray2[j] as PdfCosDictionary;
					this.CollectNames(names, kid);
				}
			}
		}

		protected override void InsertItem(int index, PdfDocumentFileAttachment newItem)
		{
			// An attachment already in the list is ignored, so one attachment never occupies two
			// pairs.
			if (this.IndexOf(newItem) == -1)
			{
				base.InsertItem(index, newItem);
				if (string.IsNullOrEmpty(newItem.SearchPlugin.Value))
				{
					// An empty key is replaced with the current tick count followed by the new
					// Count; for example, ticks 6380 and Count 3 give "63803".
					newItem.SearchPlugin.Value = DateTime.Now.Ticks.ToString() + base.Count.ToString();
				}
				this._names.Insert(index * 2, newItem.SearchPlugin);
				this._names.Insert(index * 2 + 1, newItem.BuildBuilder.CosObject);
				if (this._associatedFiles != null && this._associatedFiles.IndexOf(newItem.BuildBuilder.CosObject) == -1)
				{
					this._associatedFiles.Add(newItem.BuildBuilder.CosObject);
				}
			}
		}

		protected override void SetItem(int index, PdfDocumentFileAttachment newItem)
		{
			// Overwrites the pair in place and adds the new specification to /AF if it is not
			// already there.
			base.SetItem(index, newItem);
			this._names[index * 2] = newItem.SearchPlugin;
			this._names[index * 2 + 1] = newItem.BuildBuilder.CosObject;
			if (this._associatedFiles != null && this._associatedFiles.IndexOf(newItem.BuildBuilder.CosObject) == -1)
			{
				this._associatedFiles.Add(newItem.BuildBuilder.CosObject);
			}
		}

		protected override void RemoveItem(int index)
		{
			PdfDocumentFileAttachment pdfDocumentFileAttachment = base[index];
			base.RemoveItem(index);
			// The value at 2i + 1 is removed before the key at 2i, so the first removal does not
			// shift the second.
			this._names.RemoveAt(index * 2 + 1);
			this._names.RemoveAt(index * 2);
			if (this._associatedFiles != null && this._associatedFiles.IndexOf(pdfDocumentFileAttachment.BuildBuilder.CosObject) != -1)
			{
				this._associatedFiles.Remove(pdfDocumentFileAttachment.BuildBuilder.CosObject);
			}
		}

		protected override void ClearItems()
		{
			this._names.Clear();
			if (this._associatedFiles != null)
			{
				this._associatedFiles.Clear();
			}
			base.ClearItems();
		}

		internal void UpdateAspect()
		{
			bool flag = false;
			WinAnsiEncoding deployMenuItem = WinAnsiEncoding.DeployMenuItem;
			for (int i = 0; i < base.Count; i++)
			{
				// Each key is round-tripped through WinAnsiEncoding's SortConnection and
				// DisconnectServer before sorting.
				base[i].SearchPlugin.Value = deployMenuItem.DisconnectServer(deployMenuItem.SortConnection(base[i].SearchPlugin.Value));
			}
			// Bubble sort by ordinal comparison; each swap goes through SetItem, which keeps
			// _names in the same order. For keys "b" and "a", the first pass swaps them and the
			// second pass finds nothing out of order.
			while (!flag)
			{
				flag = true;
				for (int i = 0; i < base.Count - 1; i++)
				{
					if (string.CompareOrdinal(base[i].SearchPlugin.Value, base[i + 1].SearchPlugin.Value) > 0)
					{
						PdfDocumentFileAttachment item = base[i];
						base[i] = base[i + 1];
						base[i + 1] = item;
						flag = false;
					}
				}
			}
		}

		private PdfCosArray _associatedFiles;

		private PdfCosArray _names;
	}
}
