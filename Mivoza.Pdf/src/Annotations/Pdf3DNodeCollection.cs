using System.Collections.ObjectModel;

namespace Mivoza.Pdf.Annotations
{
	/// <summary>
	/// 3D Node collection.
	/// </summary>
	public class Pdf3DNodeCollection : Collection<Pdf3DNode>
	{
		private Core.Cos.PdfCosDictionary dictionary;

		/// <summary>
		/// Loads the nodes already listed under /NA; entries that are not dictionaries are skipped,
		/// so Count can be lower than the array length.
		/// </summary>
		internal Pdf3DNodeCollection(Core.Cos.PdfCosDictionary dictionary)
		{
			this.dictionary = dictionary;

			// try get arry
			Core.Cos.PdfCosArray array = dictionary.ListCommand("/NA", null);
			if (array != null)
			{
				for (int i = 0; i < array.Length; i++)
				{
					var item = array[i] as Core.Cos.PdfCosDictionary;
					if (item != null)
					{
						Pdf3DNode node = new Pdf3DNode(item);
						this.Items.Add(node);
					}
				}
			}
		}

		/// <summary>
		/// The wrapper list and the /NA array are kept in the same order, so an index here must
		/// match the same position in the array.
		/// </summary>
		protected override void InsertItem(int index, Pdf3DNode newItem)
		{
			// ensure NA array exists
			Core.Cos.PdfCosArray array = dictionary.ListCommand("/NA", null);
			if(array == null)
			{
				// create array
				array = new Core.Cos.PdfCosArray();
				dictionary[Core.PdfNames.NA] = array;
			}

			// insert node only if not already exixt
			if(array.IndexOf(newItem.UpdateRegistry) == -1)
			{
				// A node whose dictionary is already in /NA is silently ignored, so Add of a
				// duplicate leaves Count unchanged.
				base.InsertItem(index, newItem);
				array.Insert(index, newItem.UpdateRegistry);
			}
		}

		protected override void SetItem(int index, Pdf3DNode newItem)
		{
			// ensure NA array exists
			Core.Cos.PdfCosArray array = dictionary.ListCommand("/NA", null);
			if (array == null)
			{
				// create array
				array = new Core.Cos.PdfCosArray();
				dictionary[Core.PdfNames.NA] = array;
			}

			// insert node
			base.SetItem(index, newItem);
			// Overwrites the array slot at the same index as the wrapper list.
			array[index] = newItem.UpdateRegistry;
		}

		protected override void RemoveItem(int index)
		{
			// Read before removal, since the base call drops it from the list.
			Pdf3DNode removedNode = this[index];

			// remove node
			base.RemoveItem(index);

			// ensure array exists
			Core.Cos.PdfCosArray array = dictionary.ListCommand("/NA", null);
			if(array != null)
			{
				array.Remove(removedNode.UpdateRegistry);

				// if array become empty remove NA
				if(array.Length == 0)
				{
					// An empty /NA is dropped from the dictionary rather than written as an empty
					// array.
					dictionary[Core.PdfNames.NA] = null;
				}
			}
		}

		/// <summary>
		/// Removing /NA entirely keeps the dictionary and the empty list in step.
		/// </summary>
		protected override void ClearItems()
		{
			// remove all items
			base.ClearItems();

			// remove NA
			dictionary[Core.PdfNames.NA] = null;
		}
	}
}
