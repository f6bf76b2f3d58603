using System;
using System.Collections.ObjectModel;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.LogicalStructure
{
	/// <summary>
	/// Represents collection of structure elements content items.
	/// </summary>
	public class PdfStructureElementContentCollection : Collection<IPdfStructureElementContent>, IPdfStructureElement, IPdfStructureElementContent
	{

		#region FIELDS

		/// <summary>
		/// Stores cos value to return.
		/// </summary>
		PdfCosArray cosArr;

		/// <summary>
		/// Stores parent structure element reference.
		/// </summary>
		PdfStructureElement parentStructureElement;

		#endregion
		
		#region CONSTRUCTORS

		/// <summary>
		/// Initializes new instance of PdfStructureElementContentCollection class.
		/// </summary>
		public PdfStructureElementContentCollection()
		{
			// A new collection owns a fresh, empty COS array, and every change made through the
			// collection is mirrored into it.
			cosArr = new PdfCosArray();
		}

		/// <summary>
		/// Initializes new instance of PdfStructureElementContentCollection class.
		/// For internal use only.
		/// </summary>
		/// <param name="parentStructureElement">Parent structure element reference.</param>
		/// <param name="cosArray">COS array of the content item.</param>
		/// <param name="document">Document.</param>
		internal PdfStructureElementContentCollection(PdfStructureElement parentStructureElement, PdfCosArray cosArray, PdfFixedDocument document)
		{
			// The parent is stored before any items are allocated, so each item can be created
			// with the right parent reference.
			this.parentStructureElement = parentStructureElement;
			cosArr = cosArray;

			
			for (int i = 0; i < cosArray.Length; i++)
			{
				// Entries that cannot be turned into content come back null and are skipped. The
				// wrapper list can then be shorter than the COS array, and later indexes no longer
				// match between the two.
				IPdfStructureElementContent svc = PdfStructureElement.AllocateAspect(parentStructureElement, cosArray[i], document);
				if (svc != null)
					base.InsertItem(Count, svc);
			}
		}

		#endregion

		#region INTERNAL PROPERTIES

		/// <summary>
		/// Gets or sets parent structure element reference.
		/// </summary>
		internal PdfStructureElement ParentStructureElement
		{
			get
			{
				return parentStructureElement;
			}
			set
			{
				parentStructureElement = value;
			}
		}

		#endregion

		#region INTERNAL METHODS

		/// <summary>
		/// Index-based edits go to both the wrapper list and the COS array at the same index, so
		/// the two stay in step only while their positions match.
		/// </summary>
		protected override void InsertItem(int index, IPdfStructureElementContent newItem)
		{
			// Nesting is refused because a collection's content is itself an array, which cannot
			// be a child item here.
			if (newItem is PdfStructureElementContentCollection)
				throw new ArgumentOutOfRangeException("A collection cannot be child of another collection.");

			base.InsertItem(index, newItem);
			cosArr.Insert(index, newItem.CosContent);

			PdfStructureElement structElem = newItem as PdfStructureElement;
			if (structElem != null)
			{
				// Only structure elements get a parent link, and other content kinds are stored as
				// they are.
				structElem.Parent = parentStructureElement;
			}
			
		}

		protected override void SetItem(int index, IPdfStructureElementContent newItem)
		{
			base.SetItem(index, newItem);
			// The replaced item's COS object is overwritten in place, and the new item is given
			// the same parent as in insert.
			cosArr[index] = newItem.CosContent;

			PdfStructureElement structElem = newItem as PdfStructureElement;
			if (structElem != null)
			{
				structElem.Parent = parentStructureElement;
			}
		}

		/// <summary>
		/// Removal leaves the removed element's parent link untouched.
		/// </summary>
		protected override void RemoveItem(int index)
		{
			base.RemoveItem(index);
			cosArr.RemoveAt(index);
		}

		protected override void ClearItems()
		{
			base.ClearItems();
			cosArr.Clear();
		}

		#endregion

		#region IPdfStructureElementContent Interface

		/// <summary>
		/// Gets underlaying COS object.
		/// </summary>
		public PdfCosObject CosContent
		{
			get
			{
				return cosArr;
			}
		}

		#endregion
	}
}
