/*
 * Keeps a PDF number tree made of COS dictionaries, where a Nums array holds alternating key and
 * value entries sorted by key. The root either holds a flat Nums array itself or reaches leaves
 * through Kids arrays whose nodes each carry a two-number Limits range. Add walks down with
 * FindInsertPath, widens every Limits range on that path with UpdateLimits, then inserts into the
 * leaf's Nums. Get and Remove use FindPath, which only enters nodes whose range contains the key
 * and ends the path with null when no leaf matches.
 */
namespace Mivoza.Pdf.NetStandard
{
    using System.Collections.Generic;
    using Mivoza.Pdf.Core;
    using Mivoza.Pdf.Core.Cos;

    /// <summary>
    ///     Number tree structure.
    /// </summary>
    internal class ConfigOptions
    {
        /// <summary>
        /// Root node of the tree: with a Nums entry it is treated as a single flat leaf, otherwise
        /// it is navigated through its Kids array, and every node below it must carry Limits.
        /// </summary>
        private PdfCosDictionary treeDictionary;

        /// <summary>
        ///     Creates new instance of the class.
        /// </summary>
        internal ConfigOptions()
        {
            // Builds a root with one leaf child whose Nums is empty and whose Limits start at [0,
            // 0]; the first Add widens them, so key 7 gives [0, 7] and key -3 gives [-3, 0].
            var categories = new PdfCosDictionaryContainer();
            categories[PdfNames.Nums] = new PdfCosArray();
            var limits = new PdfCosArray();
            limits.Add(new PdfCosNumber(0));
            limits.Add(new PdfCosNumber(0));
            categories[PdfNames.Limits] = limits;
            var kids = new PdfCosArray();
            kids.Add(categories);
            this.treeDictionary = new PdfCosDictionaryContainer();
            this.treeDictionary[PdfNames.Kids] = kids;
        }

        /// <summary>
        ///     Creates new instance of the class.
        /// </summary>
        internal ConfigOptions(PdfCosDictionary dictionary)
        {
            // Wraps the given dictionary as it is; no Nums, Kids or Limits are checked or created
            // here.
            this.treeDictionary = dictionary;
        }

        /// <summary>
        ///     Returns cos dictionary.
        /// </summary>
        internal PdfCosDictionary TreeDictionary
        {
            get
            {
                return this.treeDictionary;
            }
        }

        /// <summary>
        ///     Adds new key-value pair to the structure.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        internal void Add(int key, PdfCosObject value)
        {
            // A root-level Nums array means a flat tree, so the pair goes straight in and no
            // Limits are touched.
            if (this.treeDictionary[PdfNames.Nums] != null)
            {
                this.InsertPair(this.treeDictionary[PdfNames.Nums] as PdfCosArray, key, value);
            }
            else
            {
                var kids = this.treeDictionary[PdfNames.Kids] as PdfCosArray;
                // path runs from the first Kids level down to the leaf, so its last entry is the
                // dictionary that receives the pair.
                var path = this.FindInsertPath(kids, key);
                this.UpdateLimits(path, key);
                var dictionary = path[path.Count - 1];
                var nums = dictionary[PdfNames.Nums] as PdfCosArray;
                // A leaf reached without a Nums array gets an empty one before insertion.
                if (nums == null)
                {
                    nums = new PdfCosArray();
                    dictionary[PdfNames.Nums] = nums;
                }

                this.InsertPair(nums, key, value);
            }
        }

        /// <summary>
        ///     Removes the key-value pair with the specified key from the structure.
        /// </summary>
        /// <param name="key">The key.</param>
        internal void Remove(int key)
        {
            if (this.treeDictionary[PdfNames.Nums] != null)
            {
                this.RemovePair(this.treeDictionary[PdfNames.Nums] as PdfCosArray, key);
            }
            else
            {
                var kids = this.treeDictionary[PdfNames.Kids] as PdfCosArray;
                // FindPath ends with null when no node's Limits contain the key, and then nothing
                // is removed; Limits keep their values after a removal.
                var path = this.FindPath(kids, key);
                var dictionary = path[path.Count - 1];
                if (dictionary != null)
                {
                    var nums = dictionary[PdfNames.Nums] as PdfCosArray;
                    this.RemovePair(nums, key);
                }
            }
        }

        /// <summary>
        ///     Returns the structure object at the specified index.
        /// </summary>
        /// <param name="key">The index.</param>
        internal PdfCosObject Get(int key)
        {
            PdfCosObject result = null;
            if (this.treeDictionary[PdfNames.Nums] != null)
            {
                result = this.FindValue(this.treeDictionary[PdfNames.Nums] as PdfCosArray, key);
            }
            else
            {
                var kids = this.treeDictionary[PdfNames.Kids] as PdfCosArray;
                // Unlike insertion, lookup only follows nodes whose inclusive Limits range
                // contains the key, so a key outside every range yields null.
                var path = this.FindPath(kids, key);
                var dictionary = path[path.Count - 1];
                if (dictionary != null)
                {
                    var nums = dictionary[PdfNames.Nums] as PdfCosArray;
                    result = this.FindValue(nums, key);
                }
            }

            return result;
        }

        /// <summary>
        /// Only even indices hold keys. The pair goes in before the first key greater than key,
        /// keeping keys ascending, and an equal key is placed after existing ones: [1,a,5,b] with
        /// key 3 stops at i = 2 and becomes [1,a,3,v,5,b], with key 5 it becomes [1,a,5,b,5,v], and
        /// a key above all appends.
        /// </summary>
        private void InsertPair(PdfCosArray nums, int key, PdfCosObject value)
        {
            int i = 0;
            for (i = 0; i < nums.Length; i += 2)
            {
                if ((nums[i] as PdfCosNumber).Value > key)
                {
                    break;
                }
            }

            nums.Insert(i, new PdfCosNumber(key));
            nums.Insert(i + 1, value);
        }

        /// <summary>
        /// Removes only the first pair whose key matches and leaves the array unchanged when none
        /// does; the value at i + 1 goes first so that index i still points at the key.
        /// </summary>
        private void RemovePair(PdfCosArray nums, int key)
        {
            var i = 0;
            for (i = 0; i < nums.Length; i += 2)
            {
                if ((nums[i] as PdfCosNumber).Value == key)
                {
                    nums.RemoveAt(i + 1);
                    nums.RemoveAt(i);
                    return;
                }
            }
        }

        /// <summary>
        /// Returns the value of the first matching key, or null when none matches; since InsertPair
        /// puts duplicates after earlier ones, the earliest inserted pair wins.
        /// </summary>
        private PdfCosObject FindValue(PdfCosArray nums, int key)
        {
            PdfCosObject result = null;
            for (int i = 0; i < nums.Length; i += 2)
            {
                if ((nums[i] as PdfCosNumber).Value == key)
                {
                    result = nums[i + 1];
                    break;
                }
            }

            return result;
        }

        private List<PdfCosDictionary> FindInsertPath(PdfCosArray kids, int key)
        {
            var path = new List<PdfCosDictionary>();
            this.FindInsertPath(kids, key, path);
            return path;
        }

        /// <summary>
        /// Takes the first kid whose upper limit is at least key, or the last kid when key exceeds
        /// them all, and descends until a node without Kids. With kids [1,10] and [11,20], key 5
        /// picks the first, 15 the second, and 25 also the second, whose limit UpdateLimits then
        /// raises to 25; lower limits never affect the choice.
        /// </summary>
        private void FindInsertPath(PdfCosArray kids, int key, List<PdfCosDictionary> path)
        {
            PdfCosDictionary child = null;
            for (int i = 0; i < kids.Length; i++)
            {
                child = null;
                var dictionary = kids[i] as PdfCosDictionary;
                var limit = dictionary[PdfNames.Limits] as PdfCosArray;
                double startValueFirst = (limit[0] as PdfCosNumber).Value;
                var startValueLast = (int)(limit[1] as PdfCosNumber).Value;
                if (key <= startValueLast)
                {
                    child = dictionary;
                }
                else if (i == kids.Length - 1)
                {
                    child = dictionary;
                }

                if (child != null)
                {
                    path.Add(child);
                    var childKids = child[PdfNames.Kids] as PdfCosArray;
                    if (childKids == null)
                    {
                        break;
                    }

                    this.FindInsertPath(childKids, key, path);
                    break;
                }
            }
        }

        /// <summary>
        /// Widens the Limits of every node on the path so the new key lies inside them, which is
        /// what lets FindPath reach it later: [11,20] with key 25 becomes [11,25], with key 15 it
        /// stays. HideActivator is set on each Limits array that changes.
        /// </summary>
        private void UpdateLimits(List<PdfCosDictionary> path, int key)
        {
            for (int i = 0; i < path.Count; i++)
            {
                var limit = path[i][PdfNames.Limits] as PdfCosArray;
                var curFirstIndex = (int)(limit[0] as PdfCosNumber).Value;
                var curLastIndex = (int)(limit[1] as PdfCosNumber).Value;
                if (key < curFirstIndex)
                {
                    (limit[0] as PdfCosNumber).Value = key;
                    limit.HideActivator = true;
                }

                if (key > curLastIndex)
                {
                    (limit[1] as PdfCosNumber).Value = key;
                    limit.HideActivator = true;
                }
            }
        }

        private List<PdfCosDictionary> FindPath(PdfCosArray kids, int key)
        {
            var path = new List<PdfCosDictionary>();
            this.FindPath(kids, key, path);
            return path;
        }

        /// <summary>
        /// Takes the first kid whose Limits contain key inclusively and recurses into its Kids; at
        /// any level where no kid matches, including an empty Kids array, null is appended, so
        /// callers only test the last entry.
        /// </summary>
        private void FindPath(PdfCosArray kids, int key, List<PdfCosDictionary> path)
        {
            var wasFound = false;
            for (int i = 0; i < kids.Length; i++)
            {
                var dictionary = kids[i] as PdfCosDictionary;
                var limit = dictionary[PdfNames.Limits] as PdfCosArray;
                var startValue = (int)(limit[0] as PdfCosNumber).Value;
                var endValue = (int)(limit[1] as PdfCosNumber).Value;
                if (key >= startValue && key <= endValue)
                {
                    path.Add(dictionary);
                    var childKids = dictionary[PdfNames.Kids] as PdfCosArray;
                    if (childKids != null)
                    {
                        this.FindPath(childKids, key, path);
                    }

                    wasFound = true;
                    break;
                }
            }

            if (!wasFound)
            {
                path.Add(null);
            }
        }
    }
}
