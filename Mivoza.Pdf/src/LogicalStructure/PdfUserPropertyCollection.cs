using System.Collections.ObjectModel;

using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.LogicalStructure
{
	/// <summary>
	/// Represents collection of user properties.
	/// </summary>
	public class PdfUserPropertyCollection : Collection<PdfUserProperty>
	{
		#region FIELDS

		/// <summary>
		/// Stores underlaying object.
		/// </summary>
		private PdfCosArray cosArray;

		#endregion

		#region CONSTRUCTORS

		/// <summary>
		/// Initializes new instanceof PdfUserPropertyCollection class.
		/// </summary>
		public PdfUserPropertyCollection()
		{
			// The wrapper list and the COS array change together at the same index. The loaded
			// constructor adds no wrappers for entries already in the array, so they do not appear
			// in the list.
			cosArray = new PdfCosArray();
		}

		/// <summary>
		/// Initializes new instanceof PdfUserPropertyCollection class.
		/// For internal use only.
		/// </summary>
		/// <param name="cosArray">Corresponding COS array.</param>
		internal PdfUserPropertyCollection(PdfCosArray cosArray)
		{
			// The list starts empty even when the given array already holds entries, so list
			// indexes no longer match array indexes until they are brought in line.
			this.cosArray = cosArray;
		}

		#endregion
        
		#region INTERNAL PROPERTIES

		/// <summary>
		/// Gets corresponding COS object.
		/// </summary>
		internal PdfCosObject CosObject
		{
			get
			{
				return cosArray;
			}
		}

		#endregion

		#region INTERNAL METHODS

		protected override void InsertItem(int index, PdfUserProperty newItem)
		{
			base.InsertItem(index, newItem);
			cosArray.Insert(index, newItem.CosDictionary);
		}

		protected override void SetItem(int index, PdfUserProperty newItem)
		{
			base.SetItem(index, newItem);
			cosArray[index] = newItem.CosDictionary;
		}

		protected override void RemoveItem(int index)
		{
			base.RemoveItem(index);
			cosArray.RemoveAt(index);
		}

		protected override void ClearItems()
		{
			base.ClearItems();
			cosArray.Clear();
		}

		#endregion
	}
}
