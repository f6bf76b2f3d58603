using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.LogicalStructure
{
    /// <summary>
    /// A number tree, such as the parent tree of the structure tree: objects kept under integer
    /// keys in /Nums arrays of key and value pairs, sorted by key, in the root node or in the
    /// leaves below its /Kids. New keys are added to the leaf whose /Limits cover them, or else to
    /// the last leaf that starts below them, and the /Limits are widened to match.
    /// </summary>
    internal class PdfTreeResourceRegistry
    {
        private PdfCosDictionary root;

        internal PdfTreeResourceRegistry()
        {
            root = new PdfCosDictionaryContainer();
            root[PdfNames.Nums] = new PdfCosArray();
        }

        internal PdfTreeResourceRegistry(PdfCosDictionary root)
        {
            this.root = root;
        }

        internal PdfCosDictionary CosObject
        {
            get { return root; }
        }

        /// <summary>
        /// Returns the object kept under the key, or null.
        /// </summary>
        internal PdfCosObject GetTreeResource(int key)
        {
            PdfCosDictionary node = root;
            while (node != null)
            {
                PdfCosArray nums = node[PdfNames.Nums] as PdfCosArray;
                if (nums != null)
                {
                    for (int i = 0; i + 1 < nums.Length; i += 2)
                    {
                        PdfCosNumber number = nums[i] as PdfCosNumber;
                        if (number != null && (int)number.Value == key)
                        {
                            return nums[i + 1];
                        }
                    }
                    return null;
                }
                node = FindKid(node, key, false);
            }
            return null;
        }

        /// <summary>
        /// Keeps the object under the key, replacing what was kept under it before.
        /// </summary>
        internal void AddTreeResource(int key, PdfCosObject value)
        {
            PdfCosDictionary node = root;
            while (node[PdfNames.Nums] == null)
            {
                PdfCosDictionary kid = FindKid(node, key, true);
                if (kid == null)
                {
                    node[PdfNames.Nums] = new PdfCosArray();
                    break;
                }
                WidenLimits(node, key);
                node = kid;
            }

            PdfCosArray nums = node[PdfNames.Nums] as PdfCosArray;
            int index = 0;
            while (index + 1 < nums.Length)
            {
                PdfCosNumber number = nums[index] as PdfCosNumber;
                int current = (number != null) ? (int)number.Value : int.MinValue;
                if (current == key)
                {
                    nums[index + 1] = value;
                    return;
                }
                if (current > key)
                {
                    break;
                }
                index += 2;
            }
            nums.Insert(index, value);
            nums.Insert(index, new PdfCosNumber(key));
            WidenLimits(node, key);
        }

        /// <summary>
        /// The kid whose limits cover the key; when adding, the last kid that starts at or below
        /// the key, or the first kid.
        /// </summary>
        private static PdfCosDictionary FindKid(PdfCosDictionary node, int key, bool forAdding)
        {
            PdfCosArray kids = node[PdfNames.Kids] as PdfCosArray;
            if (kids == null || kids.Length == 0)
            {
                return null;
            }
            PdfCosDictionary candidate = null;
            for (int i = 0; i < kids.Length; i++)
            {
                PdfCosDictionary kid = kids[i] as PdfCosDictionary;
                if (kid == null)
                {
                    continue;
                }
                PdfCosArray limits = kid[PdfNames.Limits] as PdfCosArray;
                if (limits == null || limits.Length < 2)
                {
                    if (candidate == null)
                    {
                        candidate = kid;
                    }
                    continue;
                }
                int low = (int)(limits[0] as PdfCosNumber).Value;
                int high = (int)(limits[1] as PdfCosNumber).Value;
                if (key >= low && key <= high)
                {
                    return kid;
                }
                if (forAdding && (key > high || candidate == null))
                {
                    candidate = kid;
                }
            }
            return forAdding ? candidate : null;
        }

        /// <summary>
        /// Widens the /Limits of a node other than the root so that they take in the key.
        /// </summary>
        private void WidenLimits(PdfCosDictionary node, int key)
        {
            if (node == root)
            {
                return;
            }
            PdfCosArray limits = node[PdfNames.Limits] as PdfCosArray;
            if (limits == null || limits.Length < 2)
            {
                node[PdfNames.Limits] = new PdfCosArray(new double[] { key, key });
                return;
            }
            if (key < (limits[0] as PdfCosNumber).Value)
            {
                limits[0] = new PdfCosNumber(key);
            }
            if (key > (limits[1] as PdfCosNumber).Value)
            {
                limits[1] = new PdfCosNumber(key);
            }
        }
    }
}
