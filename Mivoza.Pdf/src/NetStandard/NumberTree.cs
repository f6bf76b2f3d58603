using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Graphics;
using System.Collections.Generic;

namespace Mivoza.Pdf.NetStandard
{
	/// <summary>
	/// Keeps a PDF number tree rooted at one dictionary, either a single leaf holding Nums or an
	/// intermediate node holding Kids whose entries carry Limits.
	/// </summary>
	internal class NumberTree
	{
		private PdfCosDictionary lastVariable;

		internal NumberTree ()
		{
			// A new tree starts with one leaf whose Limits are 0 to 0 and whose Nums is empty, so
			// an insert always finds a last node to widen.
			PdfCosDictionaryContainer limitedContext = new PdfCosDictionaryContainer ();
			limitedContext[PdfNames.Nums] = new PdfCosArray ();
			PdfCosArray limits = new PdfCosArray ();
			limits.Add (new PdfCosNumber (0d));
			limits.Add (new PdfCosNumber (0d));
			limitedContext[PdfNames.Limits] = limits;
			PdfCosArray kids = new PdfCosArray ();
			kids.Add (limitedContext);
			lastVariable = new PdfCosDictionaryContainer ();
			lastVariable[PdfNames.Kids] = kids;
		}

		internal NumberTree (PdfCosDictionary lastVariable)
		{
			this.lastVariable = lastVariable;
		}

		internal PdfCosDictionary UpdateRegistry
		{
			get
			{
				return lastVariable;
			}
		}

		/// <summary>
		/// Adds a key and value pair; an existing equal key is not replaced, so a second insert of
		/// the same key adds a second pair.
		/// </summary>
		internal void BuildBuilder (int lastVariable, PdfCosObject valuesPosition)
		{
			if (this.lastVariable[PdfNames.Nums] != null)
			{
				UpdateAspect (this.lastVariable[PdfNames.Nums] as PdfCosArray, lastVariable, valuesPosition);
			}
			else
			{
				PdfCosArray kids = this.lastVariable[PdfNames.Kids] as PdfCosArray;
				// Walks down to the leaf that should hold the key, then widens every node on that
				// path so its Limits still cover the key.
				List<PdfCosDictionary> cache = SplitControl (kids, lastVariable);
				QuoteResource (cache, lastVariable);
				PdfCosDictionary limitedContext = cache[cache.Count - 1];
				PdfCosArray map = limitedContext[PdfNames.Nums] as PdfCosArray;
				if (map == null)
				{
					map = new PdfCosArray ();
					limitedContext[PdfNames.Nums] = map;
				}
				UpdateAspect (map, lastVariable, valuesPosition);
			}
		}

		internal void SearchPlugin (int lastVariable)
		{
			if (this.lastVariable[PdfNames.Nums] != null)
			{
				CopyStream (this.lastVariable[PdfNames.Nums] as PdfCosArray, lastVariable);
			}
			else
			{
				PdfCosArray kids = this.lastVariable[PdfNames.Kids] as PdfCosArray;
				List<PdfCosDictionary> queue = SplitQueue (kids, lastVariable);
				PdfCosDictionary temp = queue[queue.Count - 1];
				if (temp != null)
				{
					PdfCosArray map = temp[PdfNames.Nums] as PdfCosArray;
					CopyStream (map, lastVariable);
				}
			}
		}

		internal PdfCosObject SearchPartition (int lastVariable)
		{
			PdfCosObject valuesPosition = null;
			if (this.lastVariable[PdfNames.Nums] != null)
			{
				valuesPosition = CopyAction (this.lastVariable[PdfNames.Nums] as PdfCosArray, lastVariable);
			}
			else
			{
				PdfCosArray kids = this.lastVariable[PdfNames.Kids] as PdfCosArray;
				List<PdfCosDictionary> queue = SplitQueue (kids, lastVariable);
				PdfCosDictionary temp = queue[queue.Count - 1];
				if (temp != null)
				{
					PdfCosArray map = temp[PdfNames.Nums] as PdfCosArray;
					valuesPosition = CopyAction (map, lastVariable);
				}
			}
			return valuesPosition;
		}

		/// <summary>
		/// Nums holds key and value pairs, so keys sit at even indexes. The pair goes before the
		/// first larger key, which keeps the keys sorted; with keys 1 and 5, key 3 lands at index
		/// 2.
		/// </summary>
		private void UpdateAspect (PdfCosArray lastVariable, int valuesPosition, PdfCosObject variableCache)
		{
			int i = 0;
			for (i = 0; i < lastVariable.Length; i += 2)
			{
				if ((lastVariable[i] as PdfCosNumber).Value > valuesPosition)
				{
					break;
				}
			}
			lastVariable.Insert (i, new PdfCosNumber ((double)valuesPosition));
			lastVariable.Insert (i + 1, variableCache);
		}

		/// <summary>
		/// Removes only the first pair whose key matches; a missing key leaves the array unchanged.
		/// </summary>
		private void CopyStream (PdfCosArray lastVariable, int valuesPosition)
		{
			for (int i = 0; i < lastVariable.Length; i += 2)
			{
				if ((lastVariable[i] as PdfCosNumber).Value == valuesPosition)
				{
					lastVariable.RemoveAt (i + 1);
					lastVariable.RemoveAt (i);
					break;
				}
			}
		}

		/// <summary>
		/// Returns null when no pair has the key.
		/// </summary>
		private PdfCosObject CopyAction (PdfCosArray lastVariable, int valuesPosition)
		{
			PdfCosObject valuesPosition1 = null;
			for (int i = 0; i < lastVariable.Length; i += 2)
			{
				if ((lastVariable[i] as PdfCosNumber).Value == valuesPosition)
				{
					valuesPosition1 = lastVariable[i + 1];
					break;
				}
			}
			return valuesPosition1;
		}

		private List<PdfCosDictionary> SplitControl (PdfCosArray lastVariable, int valuesPosition)
		{
			List<PdfCosDictionary> variableCache = new List<PdfCosDictionary> ();
			SplitControl (lastVariable, valuesPosition, variableCache);
			return variableCache;
		}

		/// <summary>
		/// Takes the first kid whose upper limit is at least the key, or the last kid when the key
		/// is past every limit, so a key beyond the tree goes into the rightmost leaf.
		/// </summary>
		private void SplitControl (PdfCosArray lastVariable, int valuesPosition, List<PdfCosDictionary> variableCache)
		{
			PdfCosDictionary asText = null;
			for (int i = 0; i < lastVariable.Length; i++)
			{
				asText = null;
				PdfCosDictionary element = lastVariable[i] as PdfCosDictionary;
				PdfCosArray limits = element[PdfNames.Limits] as PdfCosArray;
				double maxHeight = (limits[0] as PdfCosNumber).Value;
				int maxLength = (int)(limits[1] as PdfCosNumber).Value;
				if (valuesPosition <= maxLength)
				{
					asText = element;
				}
				else
				{
					if (i == lastVariable.Length - 1)
					{
						asText = element;
					}
				}
				if (asText != null)
				{
					variableCache.Add (asText);
					PdfCosArray kids = asText[PdfNames.Kids] as PdfCosArray;
					if (kids != null)
					{
						SplitControl (kids, valuesPosition, variableCache);
					}
					break;
				}
			}
		}

		/// <summary>
		/// Widening marks the Limits array with HideActivator whenever a bound moves; key 12 on a
		/// node limited to 3 to 10 makes it 3 to 12.
		/// </summary>
		private void QuoteResource (List<PdfCosDictionary> lastVariable, int valuesPosition)
		{
			for (int i = 0; i < lastVariable.Count; i++)
			{
				PdfCosArray limits = lastVariable[i][PdfNames.Limits] as PdfCosArray;
				int minLength = (int)(limits[0] as PdfCosNumber).Value;
				int maxLength = (int)(limits[1] as PdfCosNumber).Value;
				if (valuesPosition < minLength)
				{
					(limits[0] as PdfCosNumber).Value = valuesPosition;
					limits.HideActivator = true;
				}
				if (valuesPosition > maxLength)
				{
					(limits[1] as PdfCosNumber).Value = valuesPosition;
					limits.HideActivator = true;
				}
			}
		}

		private List<PdfCosDictionary> SplitQueue (PdfCosArray lastVariable, int valuesPosition)
		{
			List<PdfCosDictionary> variableCache = new List<PdfCosDictionary> ();
			SplitQueue (lastVariable, valuesPosition, variableCache);
			return variableCache;
		}

		/// <summary>
		/// Unlike the insert walk, lookup needs the key inside a kid's Limits. When no kid matches,
		/// a null is appended, so callers check the last entry for null before use.
		/// </summary>
		private void SplitQueue (PdfCosArray lastVariable, int valuesPosition, List<PdfCosDictionary> variableCache)
		{
			bool reset = false;
			for (int i = 0; i < lastVariable.Length; i++)
			{
				PdfCosDictionary element = lastVariable[i] as PdfCosDictionary;
				PdfCosArray limits = element[PdfNames.Limits] as PdfCosArray;
				int minLength = (int)(limits[0] as PdfCosNumber).Value;
				int maxLength = (int)(limits[1] as PdfCosNumber).Value;
				if (valuesPosition >= minLength)
				{
					if (valuesPosition <= maxLength)
					{
						variableCache.Add (element);
						PdfCosArray kids = element[PdfNames.Kids] as PdfCosArray;
						if (kids != null)
						{
							SplitQueue (kids, valuesPosition, variableCache);
						}
						reset = true;
						break;
					}
				}
			}
			if (!reset)
			{
				variableCache.Add (null);
			}
		}
	}
}
