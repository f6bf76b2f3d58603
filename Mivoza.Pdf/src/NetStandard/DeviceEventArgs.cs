/*
 * Maintains a sorted, string-keyed tree laid out like a PDF name tree. The root holds either a
 * flat Names array of alternating keys and values, or a Kids array of nodes that each carry a
 * two-string Limits array. HideDisk adds a pair, ClearDialog removes one and EditClient looks one
 * up; each uses the root's Names array when it has one and otherwise walks Kids. Inserts follow
 * FindInsertPath and widen Limits along that path, while removal and lookup follow FindLookupPath.
 * Keys are compared with ordinal string comparison throughout.
 */
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.NetStandard
{
    internal class DeviceEventArgs
    {
        /// <summary>
        /// Tree root, either built by the parameterless constructor or supplied by the caller;
        /// OpenDockingPane returns it unchanged.
        /// </summary>
        private PdfCosDictionary root;

        /// <summary>
        /// Builds a root whose Kids holds one leaf with an empty Names array and a two-element
        /// Limits array, so later calls take the Kids path and reach that leaf.
        /// </summary>
        internal DeviceEventArgs()
        {
            PdfCosDictionaryContainer leaf = new PdfCosDictionaryContainer();
            leaf[PdfNames.Names] = new PdfCosArray();
            PdfCosArray limits = new PdfCosArray();
            limits.Add(new PdfCosString(""));
            limits.Add(new PdfCosString(""));
            leaf[PdfNames.Limits] = limits;
            PdfCosArray kids = new PdfCosArray();
            kids.Add(leaf);
            root = new PdfCosDictionaryContainer();
            root[PdfNames.Kids] = kids;
        }

        internal DeviceEventArgs(PdfCosDictionary root)
        {
            this.root = root;
        }

        internal PdfCosDictionary OpenDockingPane => root;

        /// <summary>
        /// On the Kids path, limits along the insert path are widened first so every node on it
        /// covers name; a leaf lacking Names gets a new array.
        /// </summary>
        internal void HideDisk(string name, PdfCosObject value)
        {
            if (root[PdfNames.Names] != null)
            {
                InsertEntry(root[PdfNames.Names] as PdfCosArray, name, value);
                return;
            }
            PdfCosArray kids = root[PdfNames.Kids] as PdfCosArray;
            var path = FindInsertPath(kids, name);
            ExtendLimits(path, name);
            PdfCosDictionary leaf = path[path.Count - 1];
            PdfCosArray names = leaf[PdfNames.Names] as PdfCosArray;
            if (names == null)
            {
                names = new PdfCosArray();
                leaf[PdfNames.Names] = names;
            }
            InsertEntry(names, name, value);
        }

        /// <summary>
        /// Removes only the first pair whose key equals name; a name outside every node's limits
        /// leaves the tree unchanged.
        /// </summary>
        internal void ClearDialog(string name)
        {
            if (root[PdfNames.Names] != null)
            {
                RemoveEntry(root[PdfNames.Names] as PdfCosArray, name);
                return;
            }
            PdfCosArray kids = root[PdfNames.Kids] as PdfCosArray;
            var path = FindLookupPath(kids, name);
            PdfCosDictionary leaf = path[path.Count - 1];
            // FindLookupPath appends null when no node at some level covers name, so a null last
            // element means the name is absent.
            if (leaf != null)
            {
                PdfCosArray names = leaf[PdfNames.Names] as PdfCosArray;
                RemoveEntry(names, name);
            }
        }

        /// <summary>
        /// Returns the value paired with name, or null when no leaf's limits contain it or the
        /// covering leaf lacks the key.
        /// </summary>
        internal PdfCosObject EditClient(string name)
        {
            PdfCosObject result = null;
            if (root[PdfNames.Names] != null)
            {
                result = FindEntry(root[PdfNames.Names] as PdfCosArray, name);
            }
            else
            {
                PdfCosArray kids = root[PdfNames.Kids] as PdfCosArray;
                var path = FindLookupPath(kids, name);
                PdfCosDictionary leaf = path[path.Count - 1];
                if (leaf != null)
                {
                    PdfCosArray names = leaf[PdfNames.Names] as PdfCosArray;
                    result = FindEntry(names, name);
                }
            }
            return result;
        }

        /// <summary>
        /// Scans the keys at even indices for the first one ordinally greater than name and inserts
        /// the pair there, keeping keys sorted; with keys a and c, inserting b stops the scan at
        /// index 2 and yields a, b, c. An equal key does not stop the scan, so a repeated name is
        /// added after the existing pair rather than replacing it.
        /// </summary>
        private void InsertEntry(PdfCosArray names, string name, PdfCosObject value)
        {
            int index = 0;
            for (index = 0; index < names.Length; index += 2)
            {
                if (string.CompareOrdinal((names[index] as PdfCosString).Value, name) > 0)
                {
                    break;
                }
            }
            names.Insert(index, new PdfCosString(name));
            names.Insert(index + 1, value);
        }

        private void RemoveEntry(PdfCosArray names, string name)
        {
            int index = 0;
            for (index = 0; index < names.Length; index += 2)
            {
                if (string.CompareOrdinal((names[index] as PdfCosString).Value, name) == 0)
                {
                    // The value at index + 1 is removed first so the key is still at index for the
                    // second removal.
                    names.RemoveAt(index + 1);
                    names.RemoveAt(index);
                    break;
                }
            }
        }

        /// <summary>
        /// Linear scan of the keys at even indices; returns the value after the first equal key, or
        /// null.
        /// </summary>
        private PdfCosObject FindEntry(PdfCosArray names, string name)
        {
            PdfCosObject result = null;
            for (int index = 0; index < names.Length; index += 2)
            {
                if (string.CompareOrdinal((names[index] as PdfCosString).Value, name) == 0)
                {
                    result = names[index + 1];
                    break;
                }
            }
            return result;
        }

        private System.Collections.Generic.List<PdfCosDictionary> FindInsertPath(PdfCosArray kids, string name)
        {
            var path = new System.Collections.Generic.List<PdfCosDictionary>();
            FindInsertPath(kids, name, path);
            return path;
        }

        /// <summary>
        /// At each level this picks the first kid whose upper limit is ordinally at or above name,
        /// or the last kid when none is, and descends into its Kids. With kid limits [a, f] and [g,
        /// m], name h picks the second kid, and name z also picks the second because it is last.
        /// Each chosen node is appended to path, and descent stops at a node without Kids.
        /// </summary>
        private void FindInsertPath(PdfCosArray kids, string name, System.Collections.Generic.List<PdfCosDictionary> path)
        {
            PdfCosDictionary selected = null;
            for (int index = 0; index < kids.Length; index++)
            {
                selected = null;
                PdfCosDictionary node = kids[index] as PdfCosDictionary;
                PdfCosArray limits = node[PdfNames.Limits] as PdfCosArray;
                var lower = (limits[0] as PdfCosString).Value;
                var upper = (limits[1] as PdfCosString).Value;
                if (string.CompareOrdinal(name, upper) <= 0)
                {
                    selected = node;
                }
                else if (index == kids.Length - 1)
                {
                    selected = node;
                }
                if (selected != null)
                {
                    path.Add(selected);
                    PdfCosArray childKids = selected[PdfNames.Kids] as PdfCosArray;
                    if (childKids == null)
                    {
                        break;
                    }
                    FindInsertPath(childKids, name, path);
                    return;
                }
            }
        }

        /// <summary>
        /// Widens each node's limits so they include name, setting HideActivator on any Limits
        /// array it changes; limits [g, m] with name z become [g, z].
        /// </summary>
        private void ExtendLimits(System.Collections.Generic.List<PdfCosDictionary> path, string name)
        {
            for (int index = 0; index < path.Count; index++)
            {
                PdfCosArray limits = path[index][PdfNames.Limits] as PdfCosArray;
                var lower = (limits[0] as PdfCosString).Value;
                var upper = (limits[1] as PdfCosString).Value;
                if (string.CompareOrdinal(name, lower) < 0)
                {
                    (limits[0] as PdfCosString).Value = name;
                    limits.HideActivator = true;
                }
                if (string.CompareOrdinal(name, upper) > 0)
                {
                    (limits[1] as PdfCosString).Value = name;
                    limits.HideActivator = true;
                }
            }
        }

        private System.Collections.Generic.List<PdfCosDictionary> FindLookupPath(PdfCosArray kids, string name)
        {
            var path = new System.Collections.Generic.List<PdfCosDictionary>();
            FindLookupPath(kids, name, path);
            return path;
        }

        /// <summary>
        /// Descends into the first kid whose limits contain name inclusively, appending each match,
        /// and appends null when no kid at a level matches. Unlike the insert search, name must lie
        /// between both bounds.
        /// </summary>
        private void FindLookupPath(PdfCosArray kids, string name, System.Collections.Generic.List<PdfCosDictionary> path)
        {
            bool found = false;
            for (int index = 0; index < kids.Length; index++)
            {
                PdfCosDictionary node = kids[index] as PdfCosDictionary;
                PdfCosArray limits = node[PdfNames.Limits] as PdfCosArray;
                var lower = (limits[0] as PdfCosString).Value;
                var upper = (limits[1] as PdfCosString).Value;
                if (string.CompareOrdinal(name, lower) >= 0 && string.CompareOrdinal(name, upper) <= 0)
                {
                    path.Add(node);
                    PdfCosArray childKids = node[PdfNames.Kids] as PdfCosArray;
                    if (childKids != null)
                    {
                        FindLookupPath(childKids, name, path);
                    }
                    found = true;
                    break;
                }
            }
            if (!found)
            {
                path.Add(null);
            }
        }
    }
}
