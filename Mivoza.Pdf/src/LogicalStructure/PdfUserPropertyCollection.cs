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
			// The wrapper list and the COS array change together at the same index.
			cosArray = new PdfCosArray();
		}

		/// <summary>
		/// Initializes new instanceof PdfUserPropertyCollection class.
		/// For internal use only.
		/// </summary>
		/// <param name="cosArray">Corresponding COS array.</param>
		internal PdfUserPropertyCollection(PdfCosArray cosArray)
		{
			// The list is filled from the array through the base insert, so the array is not
			// written again; entries that are not dictionaries are kept as null items so that
			// list indexes match array indexes.
			this.cosArray = cosArray;
			for (int i = 0; i < cosArray.Length; i++)
			{
				PdfCosDictionary propertyDictionary = cosArray[i] as PdfCosDictionary;
				base.InsertItem(i, propertyDictionary != null ? new PdfUserProperty(propertyDictionary) : null);
			}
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
