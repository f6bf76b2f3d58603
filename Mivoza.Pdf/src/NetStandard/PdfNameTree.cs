namespace Mivoza.Pdf.NetStandard
{
   

    using System.Collections.Generic;
    using Mivoza.Pdf.Core;
    using Mivoza.Pdf.Core.Cos;

    /// <summary>
    /// Wraps a name tree: the leaves hold sorted key and value pairs in Names, and the inner nodes
    /// hold Kids with a Limits pair of minimum and maximum key.
    /// </summary>
    internal class PdfNameTree
    {

        private PdfCosDictionary dictionary;

        internal PdfNameTree()
        {
            // A new tree starts with one child leaf with no names and empty limits, so the first
            // insertion can widen the limits.
            PdfCosDictionaryContainer limits = new PdfCosDictionaryContainer();

            limits[PdfNames.Names] = new PdfCosArray();
            limits[PdfNames.Limits] = new PdfCosArray(new PdfCosObject[]{new PdfCosString(string.Empty),new PdfCosString(string.Empty)});

            PdfCosArray kids = new PdfCosArray();

            kids.Add(limits);

            this.dictionary = new PdfCosDictionaryContainer();

            this.dictionary[PdfNames.Kids] = kids;
        }

        internal PdfNameTree(PdfCosDictionary dictionary)
        {
            this.dictionary = dictionary;
        }

        internal PdfCosDictionary UpdateRegistry
        {
            get { return this.dictionary; }
        }

        /// <summary>
        /// Adds entry to element tree.
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        internal void BuildBuilder(string key, PdfCosObject value)
        {
            // When the root has its own Names array, it is used as a flat leaf and Kids is
            // ignored.
            if(this.dictionary[PdfNames.Names] != null)
            {
                this.CopyStream((PdfCosArray)this.dictionary[PdfNames.Names], key, value);
            }
            else
            {
                PdfCosArray kids = ( PdfCosArray)this.dictionary[PdfNames.Kids];
                List<PdfCosDictionary> quoteResource = this.QuoteResource(kids, key);
                // Every node on the path has its limits widened to cover the new key before the
                // leaf receives it.
                this.SplitQueue(quoteResource, key);

                // The last node on the path is the deepest one reached and takes the entry.
                PdfCosDictionary searchPlugin = quoteResource[quoteResource.Count - 1];
                PdfCosArray array = searchPlugin[PdfNames.Names] as PdfCosArray;
                if(array == null)
                {
                    array = new PdfCosArray();
                    searchPlugin[PdfNames.Names] = array;
                }
                this.CopyStream(array, key, value);
            }
        }

        /// <summary>
        /// Removes entry from element tree.
        /// </summary>
        /// <param name="key"></param>
        internal void SearchPlugin(string key)
        {
            if(this.dictionary[PdfNames.Names] != null)
            {
                this.CopyAction((PdfCosArray)this.dictionary[PdfNames.Names], key);
            }
            else
            {
                PdfCosArray kids = (PdfCosArray)this.dictionary[PdfNames.Kids];
                List<PdfCosDictionary> publishServer = this.PublishServer(kids, key);
                // The path ends with null when no node's limits enclose the key, in which case
                // nothing is removed.
                PdfCosDictionary dic = publishServer[publishServer.Count - 1];
                if(dic != null)
                {
                    PdfCosArray valimits = (PdfCosArray)dic[PdfNames.Names] ;
                    this.CopyAction(valimits, key);
                }
            }
        }

        /// <summary>
        /// Gets node by key from element tree.
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        internal PdfCosObject SearchPartition(string key)
        {
            PdfCosObject arrayElement = null;
            if(this.dictionary[PdfNames.Names] != null)
            {
                arrayElement = this.SplitControl((PdfCosArray)this.dictionary[PdfNames.Names], key);
            }
            else
            {
                PdfCosArray kids = (PdfCosArray)this.dictionary[PdfNames.Kids];
                List<PdfCosDictionary> publishServer = this.PublishServer(kids, key);
                PdfCosDictionary dic = publishServer[publishServer.Count - 1];
                if(dic != null)
                {
                    PdfCosArray array = ( PdfCosArray)dic[PdfNames.Names] ;
                    arrayElement = this.SplitControl(array, key);
                }
            }
            return arrayElement;
        }

        /// <summary>
        /// Updates element tree.
        /// </summary>
        /// <param name="resolver"></param>
        internal void UpdateAspect(PdfNameTree resolver)
        {
            PdfCosArray names = (PdfCosArray)this.dictionary[PdfNames.Names];
            PdfCosArray values = (PdfCosArray)resolver.UpdateRegistry[PdfNames.Names];

            // Appends the other tree's root names without sorting or checking for duplicates; a
            // later sort is needed to keep order.
            if(values != null)
            {
                if(names == null && this.dictionary[PdfNames.Kids] != null)
                {
                    for(int i = 0; i + 1 < values.Length; i += 2)
                        this.BuildBuilder(((PdfCosString)values[i]).Value, values[i + 1]);
                }
                else if(names == null)
                {
                    PdfCosArray copy = new PdfCosArray();
                    copy.AddRange(values);
                    this.dictionary[PdfNames.Names] = copy;
                }
                else
                {
                    names.AddRange(values);
                }
            }
        }

        private void CopyStream(PdfCosArray names, string key, PdfCosObject value)
        {
            int i = 0;
            // Names holds key and value pairs, so keys sit at even indices; the entry goes before
            // the first larger key, and after equal keys, so duplicates are kept.
            for(i = 0; i < names.Length; i += 2)
            {
                if(string.CompareOrdinal(((PdfCosString)names[i]).Value, key) > 0)
                {
                    break;
                }
            }
            names.Insert(i, new PdfCosString(key));
            names.Insert(i + 1, value);
        }

        private void CopyAction(PdfCosArray names, string key)
        {
            int i = 0;
            for(i = 0; i < names.Length; i += 2)
            {
                // Only the first entry with a matching key is removed, value first so that the key
                // index stays valid.
                if(string.CompareOrdinal(((PdfCosString)names[i]).Value, key) == 0)
                {
                    names.RemoveAt(i + 1);
                    names.RemoveAt(i);
                    break;
                }
            }
        }

        private PdfCosObject SplitControl(PdfCosArray names, string key)
        {
            PdfCosObject object2 = null;
            for(int i = 0; i < names.Length; i += 2)
            {
                if(string.CompareOrdinal(((PdfCosString)names[i]).Value, key) == 0)
                {
                    object2 = names[i + 1];
                    break;
                }
            }
            return object2;
        }

        private List<PdfCosDictionary> QuoteResource(PdfCosArray kids, string key)
        {
            List<PdfCosDictionary> list = new List<PdfCosDictionary>();
            this.QuoteResource(kids, key, list);
            return list;
        }

        private void QuoteResource(PdfCosArray kids, string key, List<PdfCosDictionary> dictionaries)
        {
            PdfCosDictionary item = null;
            for(int i = 0; i < kids.Length; i++)
            {
                item = null;
                PdfCosDictionary listitem = kids[i] as PdfCosDictionary;
                PdfCosArray limits = listitem[PdfNames.Limits] as PdfCosArray;
                string minKey = ((PdfCosString)limits[0]).Value;
                string maxKey = ((PdfCosString)limits[1]).Value;

                // Descends into the first child whose maximum is at or above the key, or into the
                // last child if the key is larger than every maximum.
                if(string.CompareOrdinal(key, maxKey) <= 0)
                {
                    item = listitem;
                }
                else if(i == (kids.Length - 1))
                {
                    item = listitem;
                }

                if(item != null)
                {
                    dictionaries.Add(item);
                    PdfCosArray newItems = item[PdfNames.Kids] as PdfCosArray;
                    if(newItems != null)
                    {
                        this.QuoteResource(newItems, key, dictionaries);
                        break;
                    }
                    break;
                }
            }
        }

        private void SplitQueue(List<PdfCosDictionary> dictionaries, string key)
        {
            for(int i = 0; i < dictionaries.Count; i++)
            {
                PdfCosArray limits = dictionaries[i][PdfNames.Limits] as PdfCosArray;
                string minKey = ((PdfCosString)limits[0]).Value;
                string maxKey = ((PdfCosString)limits[1]).Value;

                // Limits are updated in place and marked changed so the save writes the new
                // limits.
                if(string.CompareOrdinal(key, minKey) < 0)
                {
                    limits[0] = new PdfCosString(key);
                    limits.HideActivator = true;
                }
                if(string.CompareOrdinal(key, maxKey) > 0)
                {
                    limits[1] = new PdfCosString(key);
                    limits.HideActivator = true;
                }
            }
        }

        private List<PdfCosDictionary> PublishServer(PdfCosArray kids, string key)
        {
            List<PdfCosDictionary> list = new List<PdfCosDictionary>();
            this.PublishServer(kids, key, list);
            return list;
        }

        private void PublishServer(PdfCosArray kids, string key, List<PdfCosDictionary> dictionaries)
        {
            bool found = false;
            for(int i = 0; i < kids.Length; i++)
            {
                PdfCosDictionary listitem = kids[i] as PdfCosDictionary;
                PdfCosArray limits = listitem[PdfNames.Limits] as PdfCosArray;
                string minKey = ((PdfCosString)limits[0]).Value;
                string maxKey = ((PdfCosString)limits[1]).Value;

                // Lookup only follows a child whose limits enclose the key, and stops at the first
                // such child.
                if(string.CompareOrdinal(key, minKey) >= 0)
                {
                    if(string.CompareOrdinal(key, maxKey) <= 0)
                    {
                        dictionaries.Add(listitem);
                        PdfCosArray newItems = listitem[PdfNames.Kids] as PdfCosArray;
                        if(newItems != null)
                        {
                            this.PublishServer(newItems, key, dictionaries);
                        }
                        found = true;
                        break;
                    }
                }
            }
            if(!found)
            {
                dictionaries.Add((PdfCosDictionary)null);
            }
        }

        /// <summary>
        /// Collects all element names of the tree into its root node.
        /// </summary>
        internal void ChangePlugin()
        {
            PdfCosArray names = new PdfCosArray();
            this.JoinSymbol(names, this.dictionary);
            this.dictionary[PdfNames.Names] = names;
        }

        private void JoinSymbol(PdfCosArray waitToken, PdfCosDictionary dictionary)
        {
            PdfCosArray nenames = dictionary[PdfNames.Names] as PdfCosArray;
            int j;
            if(nenames != null)
            {
                // Only pairs with a string key and a dictionary value are collected; other values
                // are dropped.
                int length = nenames.Length / 2;
                for(j = 0; j < length; j++)
                {
                    PdfCosString offset = nenames[2 * j] as PdfCosString;
                    PdfCosDictionary child = nenames[2 * j + 1] as PdfCosDictionary;
                    if(offset != null && child != null)
                    {
                        waitToken.Add(offset);
                        waitToken.Add(child);
                    }
                }
            }
            PdfCosArray kids = dictionary[PdfNames.Kids] as PdfCosArray;
            if(kids != null)
            {
                for(j = 0; j < kids.Length; j++)
                {
                    PdfCosDictionary child = kids[j] as PdfCosDictionary;
                    this.JoinSymbol(waitToken, child);
                }
            }
        }

        /// <summary>
        /// Gets whether the element tree has any names.
        /// </summary>
        /// <returns></returns>
        internal bool SortConnection()
        {
            PdfCosArray names = this.dictionary[PdfNames.Names] as PdfCosArray;
            // Requires the root to hold a Names array, as set up by the collecting step; otherwise
            // this throws.
            return (names.Length > 0);
        }

        /// <summary>
        /// Sorts leaf element names, direct way.
        /// </summary>
        internal void SortNames()
        {
            PdfCosArray names = this.dictionary[PdfNames.Names] as PdfCosArray;
            bool sorted = false;
            while(!sorted)
            {
                sorted = true;
                // Bubble sort over key positions that moves each value along with its key; it
                // repeats until a full pass makes no swap.
                for(int ii = 2; ii < names.Length; ii += 2)
                {
                    if(string.CompareOrdinal(((PdfCosString)names[ii - 2]).Value, ((PdfCosString)names[ii]).Value) > 0)
                    {
                        PdfCosObject object2 = names[ii - 2];
                        names[ii - 2] = names[ii];
                        names[ii] = object2;
                        object2 = names[ii - 1];
                        names[ii - 1] = names[ii + 1];
                        names[ii + 1] = object2;
                        sorted = false;
                    }
                }
            }
        }

        /// <summary>
        /// Constructs tree based on entries count per one limits node.
        /// </summary>
        /// <param name="count"></param>
        internal void SearchOutline(int count)
        {
            PdfCosArray names = this.dictionary[PdfNames.Names] as PdfCosArray;
            // For example, 7 names with a count of 3 give leaves of 3, 3 and 1 names, and then one
            // node over the three leaves.
            int keyCount = names.Length / 2;

            List<PdfCosDictionaryContainer> list = new List<PdfCosDictionaryContainer>();
            List<PdfCosDictionaryContainer> list2 = new List<PdfCosDictionaryContainer>();


            PdfCosArray newNames = new PdfCosArray();


            PdfCosDictionaryContainer limits = new PdfCosDictionaryContainer(new PdfCosObject[] { PdfNames.Names, newNames });

            for(int i = 0; i < keyCount; i++)
            {
                // Every count entries the current leaf is closed, its limits taken from its first
                // and last keys.
                if(i != 0 && i % count == 0)
                {
                    limits[PdfNames.Limits] = new PdfCosArray(new PdfCosObject[] { newNames[0], newNames[newNames.Length - 2] });
                    list.Add(limits);
                    limits = null;
                    if(i < keyCount)
                    {
                        newNames = new PdfCosArray();
                        limits = new PdfCosDictionaryContainer(new PdfCosObject[] { PdfNames.Names, newNames });
                    }
                }
                newNames.Add(names[2 * i]);
                newNames.Add(names[(2 * i) + 1]);
            }
            if(limits != null)
            {
                // A single leaf gets no limits, since it becomes the root itself.
                if(list.Count > 0)
                {
                    limits[PdfNames.Limits] = new PdfCosArray(new PdfCosObject[] { newNames[0], newNames[newNames.Length - 2] });
                }
                list.Add(limits);
            }

            // Groups nodes count at a time into parents until only one node remains; that node
            // becomes the root.
            while(list.Count > 1)
            {
                PdfCosArray kids = new PdfCosArray();
                limits = new PdfCosDictionaryContainer(new PdfCosObject[] { PdfNames.Kids, kids });
                for(int i = 0; i < list.Count; i++)
                {
                    if(i != 0 && i % count == 0)
                    {
                        PdfCosString minKey = ((PdfCosArray)(kids[0] as PdfCosDictionary)[PdfNames.Limits])[0] as PdfCosString;
                        PdfCosString maxKey = ((PdfCosArray)(kids[kids.Length - 1] as PdfCosDictionary)[PdfNames.Limits])[1] as PdfCosString;
                        limits[PdfNames.Limits] = new PdfCosArray(new PdfCosObject[] { minKey, maxKey });
                        list2.Add(limits);
                        limits = null;
                        if(i < list.Count)
                        {
                            kids = new PdfCosArray();
                            limits = new PdfCosDictionaryContainer(new PdfCosObject[] { PdfNames.Kids, kids });
                        }
                    }
                    kids.Add(list[i]);
                }
                if(limits != null)
                {
                    PdfCosString minKey = ((PdfCosArray)(kids[0] as PdfCosDictionary)[PdfNames.Limits])[0] as PdfCosString;
                    PdfCosString maxKey = ((PdfCosArray)(kids[kids.Length - 1] as PdfCosDictionary)[PdfNames.Limits])[1] as PdfCosString;
                    limits[PdfNames.Limits] = new PdfCosArray(new PdfCosObject[] { minKey, maxKey });
                    list2.Add(limits);
                }
                list = list2;
                list2 = new List<PdfCosDictionaryContainer>();
            }

            // With no names at all the root is a leaf with an empty Names array.
            this.dictionary = list[0];
        }
    }
}
