/*
 * Keeps a list of page objects in step with the document's page tree of Kids arrays, Count entries
 * and Parent links. The constructor wraps each page dictionary found at load time and adds it
 * through the base insert, leaving the tree as it is. After that, every insert, replace, remove or
 * clear is mirrored in the tree. Inserting a page also merges its form fields and optional content
 * groups into the document. Removing a page clears outline destinations that point at it, and
 * private helpers walk Parent links to adjust Count values.
 */
using System;
using System.Collections.ObjectModel;
using Mivoza.Pdf.Actions;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Destinations;
using Mivoza.Pdf.Forms;
using Mivoza.Pdf.Graphics.OptionalContent;

namespace Mivoza.Pdf
{
	/// <summary>
	///     Represents all PDFPage in a Pdf document (Pdf Fixed Document : PDF 1.4 / 1.5).
	/// </summary>
	/// <example>
	///     The following example shows how to create a PdfFixedDocument and modify in
	///     PdfPageCollection
	///     <code>
	/// PdfFixedDocument fixedDoc = new PdfFixedDocument();
	/// fixedDoc.Pages.Insert(0, new PdfPage(100, 50));
	/// Console.WriteLine("Count : " + fixedDoc.Pages.Count);
	/// Console.WriteLine("Index of the inserted page : " + fixedDoc.Pages.IndexOf(fixedDoc.Pages[0])); 
	/// </code>
	/// </example>
	/// <example>
	///     The following example shows how to modify a PdfFixedDocument moving (delete and add) its
	///     first page to the third page
	///     <code>
	/// PdfPage page = fixedDoc.Pages[0];
	/// fixedDoc.Pages.RemoveAt(0);
	/// fixedDoc.Pages.Insert(3, page);
	/// </code>
	/// </example>
	public class PdfPageCollection : Collection<PdfPage>
	{
		#region Fields

		private readonly PdfFixedDocument _document;
		/// <summary>
		/// Root Pages dictionary; while its Kids array is empty, new pages are placed directly
		/// under it.
		/// </summary>
		private readonly PdfCosDictionaryContainer pageKidsValues;

		#endregion

		#region Constructors

		internal PdfPageCollection(PdfFixedDocument document, bool splitPage, bool allowRealContentFlow,
			bool valuesMapping)
		{
			_document = document;
			pageKidsValues = document.ExtractDeployment.SortConnection[PdfNames.Pages] as PdfCosDictionaryContainer;
			var cKidsCount = pageKidsValues.InsertDrive("/Count", 0);
			var kids = pageKidsValues[PdfNames.Kids] as PdfCosArray;
			// Without a Kids array, later inserts would have nowhere to place page dictionaries,
			// so an empty array and a zero Count are created.
			if (kids == null)
			{
				kids = new PdfCosArray();
				pageKidsValues[PdfNames.Kids] = kids;
				pageKidsValues[PdfNames.Count] = new PdfCosNumber(0);
			}
			var requiredNodes = cKidsCount;
			// When loaded page dictionaries are present, their number takes precedence over the
			// root's Count value.
			if (document.ExtractDeployment.AllocateAspect != null)
				requiredNodes = document.ExtractDeployment.AllocateAspect.PageDictionaries.Count;

			for (var i = 0; i < requiredNodes; i++)
			{
				var page = new PdfPage(document.ExtractDeployment.AllocateAspect.PageDictionaries[i],
					(int)(splitPage ? PdfPageFlags.AnalyzeTokens | PdfPageFlags.ApplyToolbarValues : PdfPageFlags.None),
					allowRealContentFlow, valuesMapping);
				page.Document = document;
				page.ContentStreamContainer.HideActivator = false;
				page.UncheckProcess();
				// The base insert is used because the Document was set just above, which would
				// make the override throw, and the dictionary is already in the tree.
				base.InsertItem(i, page);
			}
		}

		#endregion

		#region Methods

		/// <inheritdoc />
		protected override void InsertItem(int index, PdfPage newItem)
		{
			// Document is set only at the end of a successful insert, so adding the same page
			// twice throws here.
			if (newItem.Document != null)
				throw new InvalidOperationException("Page already belongs to a document.");

			var kids = pageKidsValues[PdfNames.Kids] as PdfCosArray;
			// If the page dictionary is already in the root Kids array, the insert does nothing
			// and the list is left unchanged.
			if (kids.IndexOf(newItem.ContentStreamContainer) == -1)
			{
				base.InsertItem(index, newItem);
				// In an empty tree the page goes straight under the root, and Count becomes the
				// Kids length, 1. Otherwise it is placed beside a neighbouring page.
				if (kids.Length == 0)
				{
					kids.Insert(index, newItem.ContentStreamContainer);
					newItem.ContentStreamContainer[PdfNames.Parent] = pageKidsValues;
					pageKidsValues[PdfNames.Count] = new PdfCosNumber(kids.Length);
				}
				else
				{
					SearchPlugin(index, newItem.CosDictionary);
				}
				newItem.Document = _document;

				#region PDF Forms

				for (var i = 0; i < newItem.Fields.Count; i++)
				{
					// The lookup runs before UpdateAspect registers the page's field, so it finds
					// only same-named fields that were already in the document.
					var findField = _document.Form.Fields[newItem.Fields[i].Name];
					_document.Form.Fields.UpdateAspect(newItem.Fields[i]);
					if (findField != null)
					{
						newItem.Fields.CopyStream(newItem.Fields[i]);
						newItem.Fields.SplitControl(i, findField);
					}
				}

				#endregion

				#region Optional Content

				if (newItem.OptionalContentGroups.Count > 0)
				{
					if (_document.OptionalContentProperties == null)
						_document.OptionalContentProperties = new PdfOptionalContentProperties();
					for (var i = 0; i < newItem.OptionalContentGroups.Count; i++)
					{
						var optionalContentGroup =
							_document.OptionalContentProperties.CopyAction
								.GetOptionalContentGroupForCosObject(
									newItem.OptionalContentGroups[i].SearchPartition);
						if (optionalContentGroup == null)
						{
							_document.OptionalContentProperties.CopyAction.Add(newItem.OptionalContentGroups[i]);
						}
						else
						{
							// The page's group is replaced by the document's existing group for
							// the same object, so both share one instance.
							newItem.OptionalContentGroups.BuildBuilder = true;
							newItem.OptionalContentGroups[i] = optionalContentGroup;
							newItem.OptionalContentGroups.BuildBuilder = false;
						}
					}
				}

				#endregion
			}
		}

		/// <inheritdoc />
		protected override void SetItem(int index, PdfPage newItem)
		{
			if (newItem.Document != null)
				throw new InvalidOperationException("Page already belongs to a document.");
			var oldDictionary = this[index].ContentStreamContainer;
			// The new dictionary takes the old one's slot in the same Kids array, so no Count
			// value changes.
			var parent = oldDictionary[PdfNames.Parent] as PdfCosDictionary ?? pageKidsValues;
			base.SetItem(index, newItem);
			var kids = parent[PdfNames.Kids] as PdfCosArray;
			kids[kids.IndexOf(oldDictionary)] = newItem.ContentStreamContainer;
			newItem.ContentStreamContainer[PdfNames.Parent] = parent;
			newItem.Document = _document;
		}

		/// <inheritdoc />
		protected override void RemoveItem(int index)
		{
			// A null Graphics marks a page that has already been saved, and such pages are
			// refused.
			if (this[index].Graphics == null)
				throw new InvalidOperationException("Page cannot be removed because it has been saved.");

			this[index].Fields.Clear();
			this[index].Document = null;

			var page = this[index];
			base.RemoveItem(index);
			SearchPartition(page);
			UpdateAspect(_document.Outline, page);
		}

		/// <inheritdoc />
		protected override void ClearItems()
		{
			foreach (var page in this)
				page.Document = null;
			base.ClearItems();
			(pageKidsValues[PdfNames.Kids] as PdfCosArray).Clear();
			pageKidsValues[PdfNames.Count] = new PdfCosNumber(0);
		}

		internal int IndexOf(PdfCosDictionary dictionary)
		{
			for (var i = 0; i < Count; i++)
				if ((object)this[i].ContentStreamContainer == dictionary)
					return i;
			return -1;
		}

		/// <summary>
		///     Adds a new empty page to the document page collection and return it.
		/// </summary>
		public PdfPage Add()
		{
			var page = new PdfPage();
			Add(page);
			return page;
		}

		/// <summary>
		/// Because the base insert has already run, the neighbour is the previous page, with the
		/// new page going after it. At index 0 the neighbour is the former first page at this[1],
		/// with the new page going before it. For example, a neighbour at Kids position 2 with
		/// index 3 gives an insert at position 3. A neighbour at position 0 with index 0 gives i =
		/// 0 and an insert at position 0.
		/// </summary>
		private void SearchPlugin(int index, PdfCosDictionary dictionary)
		{
			PdfPage tPage = null;
			var i = 1;
			if (index > 0)
			{
				tPage = this[index - 1];
				i = 1;
			}
			else
			{
				tPage = this[index + 1];
				i = -1;
			}
			var parent = tPage.CosDictionary[PdfNames.Parent] as PdfCosDictionary;
			while (parent != null)
			{
				var kids = parent[PdfNames.Kids] as PdfCosArray;
				if (kids == null)
					break;

				var tIndex = kids.IndexOf(tPage.CosDictionary);
				if (tIndex == 0 && i == -1)
					i = 0;

				kids.Insert(tIndex + i, dictionary);
				dictionary[PdfNames.Parent] = parent;

				break;
			}
			// Every ancestor's Count grows by one; in a two-level tree, both the intermediate node
			// and the root are incremented.
			while (parent != null)
			{
				var pageCount = parent[PdfNames.Count] as PdfCosNumber;
				if (pageCount != null)
					parent[PdfNames.Count] = new PdfCosNumber(pageCount.Value + 1);

				parent = parent[PdfNames.Parent] as PdfCosDictionary;
			}
		}

		private void SearchPartition(PdfPage page)
		{
			PdfCosDictionary pdfDictionary = null;
			var toCheck = page.CosDictionary;
			var parent = toCheck[PdfNames.Parent] as PdfCosDictionary;
			// Every ancestor's Count drops by one. A node whose Count reaches 0 is removed from
			// its own parent on the next pass; otherwise toCheck becomes null and no higher Kids
			// array changes. For example, if a page is the only child of a node with Count 1, that
			// node reaches 0 and is removed from the root's Kids.
			while (parent != null)
			{
				pdfDictionary = null;
				var pageCount = parent[PdfNames.Count] as PdfCosNumber;
				if (pageCount != null)
				{
					var requiredCount = pageCount.Value - 1;
					parent[PdfNames.Count] = new PdfCosNumber(requiredCount);
					pdfDictionary = requiredCount == 0 ? parent : null;
				}

				var pageKids = parent[PdfNames.Kids] as PdfCosArray;
				if (pageKids != null && toCheck != null)
				{
					pageKids.Remove(toCheck);
					toCheck[PdfNames.Parent] = null;
				}

				toCheck = pdfDictionary;
				parent = parent[PdfNames.Parent] as PdfCosDictionary;
			}
		}

		private void UpdateAspect(PdfOutlineItemCollection itemCollection, PdfPage page)
		{
			// Only items directly in this collection are checked. A GoTo action's destination
			// takes precedence over the item's own destination.
			for (var i = 0; i < itemCollection.Count; i++)
			{
				PdfPageDirectDestination pageDestination = null;
				var goToAction = itemCollection[i].Action as PdfGoToAction;
				if (goToAction != null)
					pageDestination = goToAction.Destination as PdfPageDirectDestination;
				else
					pageDestination = itemCollection[i].Destination as PdfPageDirectDestination;
				if (pageDestination != null) //comparer ref
					if (pageDestination.Page == page)
						pageDestination.Page = null;
			}
		}

		#endregion
	}
}
