/*
 * Maintains a PDF name tree stored as COS dictionaries: Names arrays hold alternating string keys
 * and values, Kids arrays hold child nodes, and Limits arrays hold a node's smallest and largest
 * key. Add, Remove and Find work directly on the root's Names array when it has one, and otherwise
 * walk Kids by comparing the key with Limits, using ordinal string comparison throughout.
 * BuildBalancedTree reads the root's Names array and takes each node's Limits from its first and
 * last keys, so the pairs need to be gathered with Flatten and ordered with Sort before it runs.
 */
using System;
using System.Collections.Generic;

using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.NetStandard
{
	internal class TextFileInfo
	{
		/// <summary>
		/// The tree's top node; the dictionary constructor stores the given dictionary as is, so
		/// edits change it or its descendants in place, while BuildBalancedTree replaces it with a
		/// new node.
		/// </summary>
		private PdfCosDictionary root;

		/// <summary>
		/// Starts with one empty leaf under Kids rather than a root Names array, so the first Add
		/// already goes through FindInsertPath and WidenLimits.
		/// </summary>
		internal TextFileInfo()
		{
			PdfCosDictionaryContainer pdfCosDictionaryContainer = new PdfCosDictionaryContainer();
			pdfCosDictionaryContainer[PdfNames.Names] = new PdfCosArray();
			pdfCosDictionaryContainer[PdfNames.Limits] = new PdfCosArray(new PdfCosObject[] { new PdfCosString(""), new PdfCosString("") });
			PdfCosArray pdfCosArray = new PdfCosArray();
			pdfCosArray.Add(pdfCosDictionaryContainer);
			root = new PdfCosDictionaryContainer();
			root[PdfNames.Kids] = pdfCosArray;
		}

		internal TextFileInfo(PdfCosDictionary categoryInstance)
		{
			this.root = categoryInstance;
		}

		internal PdfCosDictionary Root
		{
			get { return root; }
		}

		internal void Add(string categoryInstance, PdfCosObject fontEnabled)
		{
			// A root holding Names is treated as a single leaf, and any Kids it also holds are
			// ignored.
			if (this.root[PdfNames.Names] != null)
				InsertPair(this.root[PdfNames.Names] as PdfCosArray, categoryInstance, fontEnabled);
			else
			{
				PdfCosArray kidsArray = this.root[PdfNames.Kids] as PdfCosArray;
				// An empty Kids array yields an empty path, and indexing its last element then
				// throws.
				List<PdfCosDictionary> path = FindInsertPath(kidsArray, categoryInstance);
				// Limits are widened along the whole path because Find and Remove only descend
				// into nodes whose Limits enclose the key; without this the new pair could not be
				// found again.
				WidenLimits(path, categoryInstance);
				PdfCosDictionary proxy = path[path.Count - 1];
				PdfCosArray namesArray = proxy[PdfNames.Names] as PdfCosArray;
				// A leaf reached through Kids may lack a Names array, so one is created here.
				if (namesArray == null)
				{
					namesArray = new PdfCosArray();
					proxy[PdfNames.Names] = namesArray;
				}
				InsertPair(namesArray, categoryInstance, fontEnabled);
			}
		}

		internal void Remove(string categoryInstance)
		{
			if (this.root[PdfNames.Names] != null)
				RemovePair(this.root[PdfNames.Names] as PdfCosArray, categoryInstance);
			else
			{
				PdfCosArray kidsArray = this.root[PdfNames.Kids] as PdfCosArray;
				// FindPath ends the list with null when some level has no node whose Limits
				// enclose the key, so a null last entry means the key is absent and nothing is
				// removed.
				List<PdfCosDictionary> path = FindPath(kidsArray, categoryInstance);
				PdfCosDictionary proxy = path[path.Count - 1];
				if (proxy != null)
				{
					PdfCosArray namesArray = proxy[PdfNames.Names] as PdfCosArray;
					RemovePair(namesArray, categoryInstance);
				}
			}
		}

		internal PdfCosObject Find(string categoryInstance)
		{
			PdfCosObject result = null;
			if (this.root[PdfNames.Names] != null)
				result = FindValue(this.root[PdfNames.Names] as PdfCosArray, categoryInstance);
			else
			{
				PdfCosArray kidsArray = this.root[PdfNames.Kids] as PdfCosArray;
				// As in Remove, a null last entry means no leaf covers the key and the result
				// stays null.
				List<PdfCosDictionary> path = FindPath(kidsArray, categoryInstance);
				PdfCosDictionary proxy = path[path.Count - 1];
				if (proxy != null)
				{
					PdfCosArray namesArray = proxy[PdfNames.Names] as PdfCosArray;
					result = FindValue(namesArray, categoryInstance);
				}
			}
			return result;
		}

		internal void Merge(TextFileInfo categoryInstance)
		{
			PdfCosArray thisNames = this.root[PdfNames.Names] as PdfCosArray;
			// Only the other tree's top-level Names pairs are merged, appended unsorted, or added
			// through Kids when this tree holds no Names. A tree that holds only Kids contributes
			// nothing.
			PdfCosArray categoryInstanceNames = categoryInstance.Root[PdfNames.Names] as PdfCosArray;

			if (categoryInstanceNames != null)
			{
				if (thisNames == null && this.root[PdfNames.Kids] != null)
				{
					// Steps by pair and stops before an unpaired trailing key; each key must be a
					// PdfCosString. Going through Add keeps this tree's leaves ordered and their
					// Limits widened.
					for (int i = 0; i + 1 < categoryInstanceNames.Length; i += 2)
						Add((categoryInstanceNames[i] as PdfCosString).Value, categoryInstanceNames[i + 1]);
				}
				else if (thisNames == null)
				{
					// A new array is stored so that later inserts into this tree do not grow the
					// other tree's Names array.
					PdfCosArray copy = new PdfCosArray();
					copy.AddRange(categoryInstanceNames);
					this.root[PdfNames.Names] = copy;
				}
				else
				{
					thisNames.AddRange(categoryInstanceNames);
				}
			}
		}

		/// <summary>
		/// Inserts before the first key that is ordinally greater, which keeps a sorted array
		/// sorted and places a duplicate after the existing equal keys. Example: keys a, c and new
		/// key b stop the scan at index 2, so b lands at 2 and its value at 3.
		/// </summary>
		private void InsertPair(PdfCosArray categoryInstance, string fontEnabled, PdfCosObject userDataCollection)
		{
			int i;
			for (i = 0; i < categoryInstance.Length; i += 2)
			{
				if (string.CompareOrdinal((categoryInstance[i] as PdfCosString).Value, fontEnabled) > 0)
					break;
			}

			categoryInstance.Insert(i, new PdfCosString(fontEnabled));
			categoryInstance.Insert(i + 1, userDataCollection);
		}

		private void RemovePair(PdfCosArray categoryInstance, string fontEnabled)
		{
			for (int i = 0; i < categoryInstance.Length; i += 2)
			{
				if (string.CompareOrdinal((categoryInstance[i] as PdfCosString).Value, fontEnabled) == 0)
				{
					// The value is removed first so that index i still points at the key; removing
					// the key first would shift the value into i. Only the first matching pair is
					// removed.
					categoryInstance.RemoveAt(i + 1);
					categoryInstance.RemoveAt(i);
					break;
				}
			}
		}

		/// <summary>
		/// Returns the value of the first pair whose key matches exactly, or null when no key
		/// matches or the array is empty.
		/// </summary>
		private PdfCosObject FindValue(PdfCosArray categoryInstance, string fontEnabled)
		{
			PdfCosObject result = null;
			for (int i = 0; i < categoryInstance.Length; i += 2)
			{
				if (string.CompareOrdinal((categoryInstance[i] as PdfCosString).Value, fontEnabled) == 0)
				{
					result = categoryInstance[i + 1];
					break;
				}
			}

			return result;
		}

		private List<PdfCosDictionary> FindInsertPath(PdfCosArray categoryInstance, string fontEnabled)
		{
			List<PdfCosDictionary> result = new List<PdfCosDictionary>();
			FindInsertPath(categoryInstance, fontEnabled, result);
			return result;
		}

		/// <summary>
		/// At each level picks the first kid whose Limits maximum is at least the key, falling back
		/// to the last kid, and descends until a node without Kids. Example: kids with Limits a..c
		/// and e..g give e..g for key d, and also e..g for key z through the fallback.
		/// </summary>
		private void FindInsertPath(PdfCosArray categoryInstance, string fontEnabled, List<PdfCosDictionary> userDataCollection)
		{
			PdfCosDictionary node = null;
			for (int i = 0; i < categoryInstance.Length; i++)
			{
				node = null;
				PdfCosDictionary currNode = categoryInstance[i] as PdfCosDictionary;
				PdfCosArray limitsArray = currNode[PdfNames.Limits] as PdfCosArray;
				string minString = (limitsArray[0] as PdfCosString).Value;
				string maxString = (limitsArray[1] as PdfCosString).Value;
				if (string.CompareOrdinal(fontEnabled, maxString) <= 0)
					node = currNode;
				else if (i == categoryInstance.Length - 1)
					node = currNode;

				if (node != null)
				{
					userDataCollection.Add(node);
					PdfCosArray kidsArray = node[PdfNames.Kids] as PdfCosArray;
					if (kidsArray == null)
						break;
					else
					{
						FindInsertPath(kidsArray, fontEnabled, userDataCollection);
						break;
					}
				}
			}
		}

		/// <summary>
		/// Lowers the minimum or raises the maximum of each node on the path so it encloses the
		/// key. Example: Limits e..g with key b become b..g.
		/// </summary>
		private void WidenLimits(List<PdfCosDictionary> categoryInstance, string fontEnabled)
		{
			for (int i = 0; i < categoryInstance.Count; i++)
			{
				var limitsArray = categoryInstance[i][PdfNames.Limits] as PdfCosArray;
				string minString = (limitsArray[0] as PdfCosString).Value;
				string maxString = (limitsArray[1] as PdfCosString).Value;
				if (string.CompareOrdinal(fontEnabled, minString) < 0)
				{
					limitsArray[0] = new PdfCosString(fontEnabled);
					limitsArray.HideActivator = true;
				}
				if (string.CompareOrdinal(fontEnabled, maxString) > 0)
				{
					limitsArray[1] = new PdfCosString(fontEnabled);
					limitsArray.HideActivator = true;
				}
			}
		}

		private List<PdfCosDictionary> FindPath(PdfCosArray categoryInstance, string fontEnabled)
		{
			List<PdfCosDictionary> result = new List<PdfCosDictionary>();
			FindPath(categoryInstance, fontEnabled, result);
			return result;
		}

		/// <summary>
		/// Takes the first kid whose Limits enclose the key, inclusive at both ends, and recurses
		/// into its Kids; a level with no such kid appends null, so the path always ends with
		/// either the covering leaf or null.
		/// </summary>
		private void FindPath(PdfCosArray categoryInstance, string fontEnabled, List<PdfCosDictionary> userDataCollection)
		{
			bool found = false;
			for (int i = 0; i < categoryInstance.Length; i++)
			{
				PdfCosDictionary currNode = categoryInstance[i] as PdfCosDictionary;
				PdfCosArray limitsArray = currNode[PdfNames.Limits] as PdfCosArray;
				string minString = (limitsArray[0] as PdfCosString).Value;
				string maxString = (limitsArray[1] as PdfCosString).Value;
				if (string.CompareOrdinal(fontEnabled, minString) >= 0)
				{
					if (string.CompareOrdinal(fontEnabled, maxString) <= 0)
					{
						userDataCollection.Add(currNode);
						PdfCosArray kidsArray = currNode[PdfNames.Kids] as PdfCosArray;
						if (kidsArray != null) //has kids
							FindPath(kidsArray, fontEnabled, userDataCollection);

						found = true;
						break;
					}
				}
			}

			if (!found) //there is no node between the input threshold
				userDataCollection.Add(null);
		}

		/// <summary>
		/// Kids are left in place, but Add, Remove and Find check Names first, so afterwards they
		/// work on this flat array alone.
		/// </summary>
		internal void Flatten()
		{
			PdfCosArray namesArray = new PdfCosArray();
			CollectPairs(namesArray, root);
			root[PdfNames.Names] = namesArray;
		}

		/// <summary>
		/// Collects a node's own pairs before those of its kids, in order. A pair is kept only when
		/// its key is a string and its value a dictionary; other pairs are dropped.
		/// </summary>
		private void CollectPairs(PdfCosArray categoryInstance, PdfCosDictionary fontEnabled)
		{
			PdfCosArray thisNamesArray = fontEnabled[PdfNames.Names] as PdfCosArray;

			if (thisNamesArray != null)
			{
				int length = thisNamesArray.Length / 2;

				for (int i = 0; i < length; i++)
				{
					PdfCosString key = thisNamesArray[2 * i] as PdfCosString;
					PdfCosDictionary dictionary = thisNamesArray[2 * i + 1] as PdfCosDictionary;

					if (key != null && dictionary != null)
					{
						categoryInstance.Add(key);
						categoryInstance.Add(dictionary);
					}
				}
			}

			PdfCosArray thisKidsArray = fontEnabled[PdfNames.Kids] as PdfCosArray;

			if (thisKidsArray != null)
			{
				for (int i = 0; i < thisKidsArray.Length; i++)
				{
					var node = thisKidsArray[i] as PdfCosDictionary;
					CollectPairs(categoryInstance, node);
				}
			}
		}

		internal bool HasNames()
		{
			// The root must hold a Names array, otherwise this throws.
			return (root[PdfNames.Names] as PdfCosArray).Length > 0;
		}

		/// <summary>
		/// Bubble sort by ordinal key that swaps each key together with its value, repeating passes
		/// until one makes no swap.
		/// </summary>
		internal void Sort()
		{
			PdfCosArray namesArray = root[PdfNames.Names] as PdfCosArray;
			bool sorted = false;
			while (!sorted)
			{
				sorted = true;
				for (int i = 2; i < namesArray.Length; i += 2)
				{
					if (string.CompareOrdinal((namesArray[i - 2] as PdfCosString).Value, (namesArray[i] as PdfCosString).Value) > 0)
					{
						PdfCosObject temp = namesArray[i - 2];
						namesArray[i - 2] = namesArray[i];
						namesArray[i] = temp;

						temp = namesArray[i - 1];
						namesArray[i - 1] = namesArray[i + 1];
						namesArray[i + 1] = temp;

						sorted = false;
					}
				}
			}
		}

		/// <summary>
		/// Splits the root's pairs into leaves of at most categoryInstance pairs, then groups nodes
		/// by the same count level by level until one remains. Example: five pairs with a count of
		/// 2 give leaves of 2, 2 and 1 pairs, then two parents, then one root. A count of zero
		/// throws when there are at least two pairs, from the modulo.
		/// </summary>
		internal void BuildBalancedTree(int categoryInstance)
		{
			PdfCosArray namesArray = this.root[PdfNames.Names] as PdfCosArray;
			int count = namesArray.Length / 2;
			List<PdfCosDictionaryContainer> collection = new List<PdfCosDictionaryContainer>(), result = new List<PdfCosDictionaryContainer>();

			PdfCosArray collectionNamesArray = new PdfCosArray();
			PdfCosDictionaryContainer node = new PdfCosDictionaryContainer(new PdfCosObject[] { PdfNames.Names, collectionNamesArray });
			int i;
			for (i = 0; i < count; i++)
			{
				if (i != 0 && i % categoryInstance == 0)
				{
					// The leaf's Limits reuse the string objects of its first and last keys.
					node[PdfNames.Limits] = new PdfCosArray(new PdfCosObject[] { collectionNamesArray[0], collectionNamesArray[collectionNamesArray.Length - 2] });
					collection.Add(node);
					node = null;

					if (i < count)
					{
						collectionNamesArray = new PdfCosArray();
						node = new PdfCosDictionaryContainer(new PdfCosObject[] { PdfNames.Names, collectionNamesArray });
					}
				}

				collectionNamesArray.Add(namesArray[2 * i]);
				collectionNamesArray.Add(namesArray[2 * i + 1]);
			}

			// The last leaf gets Limits only when other leaves exist, so a tree fitting in one
			// leaf ends as a root without Limits; with no pairs, the root is a leaf with an empty
			// Names array.
			if (node != null)
			{
				if (collection.Count > 0)
					node[PdfNames.Limits] = new PdfCosArray(new PdfCosObject[] { collectionNamesArray[0], collectionNamesArray[collectionNamesArray.Length - 2] });
				collection.Add(node);
			}

			PdfCosArray kidsArray;

			// Each pass builds one level of parents; their Limits span from the first kid's
			// minimum to the last kid's maximum.
			while (collection.Count > 1)
			{
				kidsArray = new PdfCosArray();
				node = new PdfCosDictionaryContainer(new PdfCosObject[] { PdfNames.Kids, kidsArray });
				for (int i2 = 0; i2 < collection.Count; i2++)
				{
					if (i2 != 0 && i2 % categoryInstance == 0)
					{
						PdfCosString minString = ((kidsArray[0] as PdfCosDictionary)[PdfNames.Limits] as PdfCosArray)[0] as PdfCosString;
						PdfCosString maxString = ((kidsArray[kidsArray.Length - 1] as PdfCosDictionary)[PdfNames.Limits] as PdfCosArray)[1] as PdfCosString;
						node[PdfNames.Limits] = new PdfCosArray(new PdfCosObject[] { minString, maxString });
						result.Add(node);
						node = null;

						if (i2 < collection.Count)
						{
							kidsArray = new PdfCosArray();
							node = new PdfCosDictionaryContainer(new PdfCosObject[] { PdfNames.Kids, kidsArray });
						}
					}

					kidsArray.Add(collection[i2]);
				}

				if (node != null)
				{
					PdfCosString minString = ((kidsArray[0] as PdfCosDictionary)[PdfNames.Limits] as PdfCosArray)[0] as PdfCosString;
					PdfCosString maxString = ((kidsArray[kidsArray.Length - 1] as PdfCosDictionary)[PdfNames.Limits] as PdfCosArray)[1] as PdfCosString;
					node[PdfNames.Limits] = new PdfCosArray(new PdfCosObject[] { minString, maxString });
					result.Add(node);
				}

				collection = result;
				result = new List<PdfCosDictionaryContainer>();
			}

			// Replaces the root dictionary, so a dictionary obtained earlier from Root no
			// longer reflects this tree.
			this.root = collection[0];
		}
	}
}
