/*
 * Holds an ordered list of COS objects and serializes it as a bracketed array. Each mutator sets a
 * modified flag. HideActivator combines that flag with the flags of nested dictionaries and
 * arrays, and SaveOptions pushes one flag value down the same tree once per context id. Elements
 * that are PdfCosDictionaryContainer instances are written as indirect references built from their
 * assigned number; every other element writes itself inline. Typed getters return a zero-like
 * value instead of throwing when an element holds a different type.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Mivoza.Pdf.NetStandard;

namespace Mivoza.Pdf.Core.Cos
{
    public class PdfCosArray : PdfCosObject
    {
        /// <summary>
        /// Context id of the last SaveOptions pass. It starts at 0, so a pass with context id 0 is
        /// ignored on a fresh array.
        /// </summary>
        private int saveOptionsContextId;

        /// <summary>
        /// Set by every mutator and by the list constructor, so a new array counts as modified
        /// until SaveOptions or the HideActivator setter clears it.
        /// </summary>
        private bool isModified;

        private List<PdfCosObject> elements;

        public PdfCosArray()
            : this(new List<PdfCosObject>())
        {
        }

        public PdfCosArray(params double[] items)
            : this()
        {
            if (items == null)
            {
                throw new ArgumentNullException("Items cannot be null");
            }
            for (int i = 0; i < items.Length; i++)
            {
                elements.Add(new PdfCosNumber(items[i]));
            }
        }

        internal PdfCosArray(params PdfCosObject[] values)
            : this()
        {
            if (values == null)
            {
                throw new ArgumentNullException("Items cannot be null");
            }
            elements.AddRange(values);
        }

        /// <summary>
        /// Every other constructor funnels here. The given list becomes the backing store itself,
        /// so later changes made to it through another reference show up in this array.
        /// </summary>
        internal PdfCosArray(List<PdfCosObject> values)
        {
            if (values == null)
            {
                throw new ArgumentNullException("Items cannot be null");
            }
            elements = values;
            isModified = true;
            wrapperInstance = PdfCosObjectType.Array;
        }

        internal PdfCosArray(int[] values)
            : this()
        {
            if (values == null)
            {
                throw new ArgumentNullException("Items cannot be null");
            }
            for (int i = 0; i < values.Length; i++)
            {
                elements.Add(new PdfCosNumber(values[i]));
            }
        }

        /// <summary>
        /// True when this array is flagged or when any nested dictionary or array reports true,
        /// searched depth first. Nested dictionaries whose Type is not Dictionary are skipped. The
        /// setter changes only this array's own flag, not its children's.
        /// </summary>
        internal bool HideActivator
        {
            get
            {
                if (isModified)
                {
                    return isModified;
                }
                for (int i = 0; i < elements.Count; i++)
                {
                    PdfCosDictionary pdfCosDictionary = elements[i] as PdfCosDictionary;
                    if (pdfCosDictionary != null)
                    {
                        if (pdfCosDictionary.Type != PdfCosObjectType.Dictionary || !pdfCosDictionary.HideActivator)
                        {
                            continue;
                        }
                        return pdfCosDictionary.HideActivator;
                    }
                    PdfCosArray pdfCosArray = elements[i] as PdfCosArray;
                    if (pdfCosArray != null && pdfCosArray.HideActivator)
                    {
                        return pdfCosArray.HideActivator;
                    }
                }
                return false;
            }
            set
            {
                isModified = value;
            }
        }

        /// <summary>
        /// The context id guard makes each array and dictionary in the tree take the flag at most
        /// once per pass, so an object reached along two paths is walked only once. Other element
        /// types are left alone.
        /// </summary>
        internal void SaveOptions(bool modified, int contextId)
        {
            if (saveOptionsContextId == contextId)
            {
                return;
            }
            isModified = modified;
            saveOptionsContextId = contextId;
            for (int i = 0; i < elements.Count; i++)
            {
                PdfCosDictionary pdfCosDictionary = elements[i] as PdfCosDictionary;
                if (pdfCosDictionary != null)
                {
                    pdfCosDictionary.SaveOptions(modified, contextId);
                    continue;
                }
                PdfCosArray pdfCosArray = elements[i] as PdfCosArray;
                if (pdfCosArray != null)
                {
                    pdfCosArray.SaveOptions(modified, contextId);
                }
            }
        }

        public int Length
        {
            get
            {
                return elements.Count;
            }
        }

        public PdfCosObject this[int index]
        {
            get
            {
                if (index < 0 || index >= elements.Count)
                {
                    throw new ArgumentOutOfRangeException("index");
                }
                return elements[index];
            }
            set
            {
                if (index < 0 || index >= elements.Count)
                {
                    throw new ArgumentOutOfRangeException("index");
                }
                // Storing the array inside itself is silently ignored: there is no exception and
                // the flag is not set. A null value is accepted and stored.
                if (this != value)
                {
                    elements[index] = value;
                    isModified = true;
                }
            }
        }

        public void Add(PdfCosObject item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item", "item cannot be null.");
            }
            // Adding the array to itself is silently skipped. The indexer and Insert follow the
            // same rule.
            if (this != item)
            {
                elements.Add(item);
                isModified = true;
            }
        }

        /// <summary>
        /// Copies element references one at a time through Add, so the elements end up shared with
        /// the source array. The flag is set even when the source is empty.
        /// </summary>
        public void AddRange(PdfCosArray array)
        {
            if (array == null)
            {
                throw new ArgumentNullException("array", "array cannot be null.");
            }
            for (int i = 0; i < array.Length; i++)
            {
                Add(array[i]);
            }
            isModified = true;
        }

        /// <summary>
        /// There is no range check here. List.Insert throws ArgumentOutOfRangeException for an
        /// index below 0 or above Length, and an index equal to Length appends.
        /// </summary>
        public void Insert(int index, PdfCosObject item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item", "item cannot be null.");
            }
            if (this != item)
            {
                elements.Insert(index, item);
                isModified = true;
            }
        }

        public void Clear()
        {
            elements.Clear();
            isModified = true;
        }

        public void RemoveAt(int index)
        {
            if (index < 0 || index >= elements.Count)
            {
                throw new ArgumentOutOfRangeException("index");
            }
            elements.RemoveAt(index);
            isModified = true;
        }

        /// <summary>
        /// The flag is set whether or not obj was found. Matching follows the elements' Equals.
        /// </summary>
        public void Remove(PdfCosObject obj)
        {
            bool flag = elements.Remove(obj);
            isModified = true;
        }

        public int IndexOf(PdfCosObject obj)
        {
            return elements.IndexOf(obj);
        }

        /// <summary>
        /// Bounds-checked read shared by the typed getters and IsLogicalMatch.
        /// </summary>
        internal PdfCosObject SortPath(int index)
        {
            if (index < 0 || index >= elements.Count)
            {
                throw new ArgumentOutOfRangeException("index");
            }
            return elements[index];
        }

        public double GetElementAsNumber(int index)
        {
            PdfCosNumber pdfCosNumber = SortPath(index) as PdfCosNumber;
            if (pdfCosNumber == null)
            {
                return 0.0;
            }
            return pdfCosNumber.Value;
        }

        /// <summary>
        /// The cast truncates toward zero, so a stored 3.9 gives 3 and -2.7 gives -2.
        /// </summary>
        internal int SortActivator(int index)
        {
            PdfCosNumber pdfCosNumber = SortPath(index) as PdfCosNumber;
            if (pdfCosNumber == null)
            {
                return 0;
            }
            return (int)pdfCosNumber.Value;
        }

        /// <summary>
        /// Any element type is rendered through its own ToString. Null comes back only when a null
        /// was stored in that slot.
        /// </summary>
        public string GetElementAsString(int index)
        {
            PdfCosObject pdfCosObject = SortPath(index);
            if (pdfCosObject != null)
            {
                return pdfCosObject.ToString();
            }
            return null;
        }

        public bool GetElementAsBool(int index)
        {
            PdfCosBoolean pdfCosBoolean = SortPath(index) as PdfCosBoolean;
            if (pdfCosBoolean == null)
            {
                return false;
            }
            return pdfCosBoolean.Value;
        }

        /// <summary>
        /// Sets the slot, appending or padding as needed. For Length 2 and index 5, the loop adds
        /// PdfCosNull.FormatNode at indices 2 through 5, making Length 6, and then slot 5 is
        /// replaced by item, leaving slots 2 to 4 as padding. A negative index takes the first
        /// branch, where the indexer throws.
        /// </summary>
        internal void SplitStore(int index, PdfCosObject item, bool option)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item", "item cannot be null.");
            }
            if (index < elements.Count)
            {
                this[index] = item;
                return;
            }
            if (index == elements.Count)
            {
                Add(item);
                return;
            }
            for (int i = elements.Count; i <= index; i++)
            {
                Add(PdfCosNull.FormatNode);
            }
            this[index] = item;
        }

        /// <summary>
        /// Non-number elements leave 0 in their slot, and numbers are truncated toward zero. An
        /// empty array gives an empty result.
        /// </summary>
        internal int[] SaveEditor()
        {
            int[] array = new int[elements.Count];
            for (int i = 0; i < array.Length; i++)
            {
                PdfCosNumber pdfCosNumber = elements[i] as PdfCosNumber;
                if (pdfCosNumber != null)
                {
                    array[i] = (int)pdfCosNumber.Value;
                }
            }
            return array;
        }

        /// <summary>
        /// Same walk as SaveEditor, but it keeps the full double values.
        /// </summary>
        internal double[] ReplaceContext()
        {
            double[] array = new double[elements.Count];
            for (int i = 0; i < array.Length; i++)
            {
                PdfCosNumber pdfCosNumber = elements[i] as PdfCosNumber;
                if (pdfCosNumber != null)
                {
                    array[i] = pdfCosNumber.Value;
                }
            }
            return array;
        }

        /// <summary>
        /// Each element is followed by one space, the last one included, before the closing
        /// bracket. Containers appear only as references made from ExtractDeployment, so their
        /// number must be assigned before this runs. Other elements are written inline, with the
        /// enclosing objectNumber passed on unchanged.
        /// </summary>
        internal override void Save(PdfSaveContext saveContext, long objectNumber)
        {
            PdfTokenWriter.ConnectPage(saveContext.Stream, "[");
            for (int i = 0; i < elements.Count; i++)
            {
                PdfCosDictionaryContainer pdfCosDictionaryContainer = elements[i] as PdfCosDictionaryContainer;
                if (pdfCosDictionaryContainer != null)
                {
                    PdfTokenWriter.WriteIntegers(saveContext.Stream, pdfCosDictionaryContainer.ExtractDeployment);
                    PdfTokenWriter.ConnectPage(saveContext.Stream, "0 R ");
                }
                else
                {
                    elements[i].Save(saveContext, objectNumber);
                    PdfTokenWriter.ConnectPage(saveContext.Stream, " ");
                }
            }
            PdfTokenWriter.ConnectPage(saveContext.Stream, "]");
        }

        /// <summary>
        /// Releases each element first and then empties the list. A container element clears its
        /// own entries without recursing any further.
        /// </summary>
        internal override void UnregisterDeployment()
        {
            for (int i = 0; i < elements.Count; i++)
            {
                elements[i].UnregisterDeployment();
            }
            elements.Clear();
        }

        /// <summary>
        /// Makes a deep copy: each element is copied through its own ViewAssistant and added
        /// through Add, so the copy starts with its modified flag set.
        /// </summary>
        internal override PdfCosObject ViewAssistant()
        {
            PdfCosArray pdfCosArray = new PdfCosArray();
            for (int i = 0; i < elements.Count; i++)
            {
                pdfCosArray.Add(elements[i].ViewAssistant());
            }
            return pdfCosArray;
        }

        /// <summary>
        /// Matches only another array of the same length whose elements match pairwise in order,
        /// each pair checked with this array's element's IsLogicalMatch.
        /// </summary>
        protected internal override bool IsLogicalMatch(PdfCosObject objectToMatch)
        {
            PdfCosArray pdfCosArray = objectToMatch as PdfCosArray;
            if (pdfCosArray == null)
            {
                return false;
            }
            if (pdfCosArray.Length != Length)
            {
                return false;
            }
            for (int i = 0; i < Length; i++)
            {
                PdfCosObject rhs = pdfCosArray.SortPath(i);
                if (!SortPath(i).IsLogicalMatch(rhs))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Unlike Save, a container whose number is 0 falls back to ClonePackage, so number 0 with
        /// loaded number 12 prints as "12 0 R ". The invariant culture keeps the output independent
        /// of the current locale.
        /// </summary>
        public override string ToString()
        {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder = stringBuilder.Append("[");
            for (int i = 0; i < elements.Count; i++)
            {
                PdfCosDictionaryContainer pdfCosDictionaryContainer = elements[i] as PdfCosDictionaryContainer;
                if (pdfCosDictionaryContainer != null)
                {
                    stringBuilder.AppendFormat(CultureInfo.InvariantCulture, "{0} 0 R ", (pdfCosDictionaryContainer.ExtractDeployment == 0L) ? pdfCosDictionaryContainer.ClonePackage : pdfCosDictionaryContainer.ExtractDeployment);
                }
                else
                {
                    stringBuilder.AppendFormat(CultureInfo.InvariantCulture, "{0} ", elements[i].ToString());
                }
            }
            stringBuilder.Append("]");
            return stringBuilder.ToString();
        }
    }
}
