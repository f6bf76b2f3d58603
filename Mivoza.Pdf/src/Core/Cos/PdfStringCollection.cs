using Mivoza.Pdf.NetStandard;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace Mivoza.Pdf.Core.Cos
{
	/// <summary>
	/// Represents a collection of strings.
	/// </summary>
	public class PdfStringCollection : Collection<string>
	{
		private PdfCosArray lastVariable;

		/// <summary>
		/// Initializes a new instance of the PdfStringCollection class.
		/// </summary>
		public PdfStringCollection ()
		{
			lastVariable = new PdfCosArray ();
		}

		/// <summary>
		/// Entries that are not PDF strings show up as null, which keeps indexes aligned with the
		/// array.
		/// </summary>
		internal PdfStringCollection (PdfCosArray lastVariable)
		{
			this.lastVariable = lastVariable;
			for (int i = 0; i < lastVariable.Length; i++)
			{
				if (lastVariable[i] is PdfCosString)
				{
					PdfCosString stringObject = (PdfCosString)lastVariable[i];
					base.InsertItem (i, stringObject.Value);
				}
				else
				{
					base.InsertItem (i, null);
				}
			}
		}

		internal PdfCosObject UpdateRegistry
		{
			get
			{
				return lastVariable;
			}
		}

		/// <summary>
		/// Inserts a string into the collection at the specified index.
		/// </summary>
		/// <param name="index">
		/// Position in the collection where to insert the string.
		/// </param>
		/// <param name="newItem">
		/// String to insert.
		/// </param>
		protected override void InsertItem (int index, string newItem)
		{
			// Null strings are stored as the PDF null object.
			base.InsertItem (index, newItem);
			PdfCosObject asPdfCosObject = newItem != null ? new PdfCosString (newItem) : (PdfCosObject)PdfCosNull.FormatNode;
			lastVariable.Insert (index, asPdfCosObject);
		}

		/// <summary>
		/// Overwrites a string into the collection at the specified index.
		/// </summary>
		/// <param name="index">
		/// Position in the collection where to save the string.
		/// </param>
		/// <param name="newItem">
		/// String to insert.
		/// </param>
		protected override void SetItem (int index, string newItem)
		{
			base.SetItem (index, newItem);
			PdfCosObject asPdfCosObject = newItem != null ? new PdfCosString (newItem) : (PdfCosObject)PdfCosNull.FormatNode;
			lastVariable[index] = asPdfCosObject;
		}

		/// <summary>
		/// Remove a string at the specified index.
		/// </summary>
		/// <param name="index">
		/// Position in the collection where to remove a string.
		/// </param>
		protected override void RemoveItem (int index)
		{
			base.RemoveItem (index);
			lastVariable.RemoveAt (index);
		}

		/// <summary>
		/// Removes all strings from the collection.
		/// </summary>
		protected override void ClearItems ()
		{
			base.ClearItems ();
			lastVariable.Clear ();
		}
	}
}
