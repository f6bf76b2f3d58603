using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using System.Collections.Generic;

namespace Mivoza.Pdf.NetStandard
{
  /// <summary>
  /// Keeps a number tree whose leaves hold a Nums array of alternating key and value entries,
  /// sorted by key; inner nodes hold Kids and each child's Limits.
  /// </summary>
  internal class PdfNumberTree
  {
    private PdfCosDictionary treeRoot;

    /// <summary>
    /// Builds an empty tree whose root has one child leaf with empty Nums and Limits [0 0], so the
    /// first insert always finds a leaf.
    /// </summary>
    internal PdfNumberTree()
    {
      PdfCosDictionaryContainer lookupArray = new PdfCosDictionaryContainer();
      lookupArray[PdfNames.Nums] = new PdfCosArray();

      PdfCosArray limitObj = new PdfCosArray();
      limitObj.Add(new PdfCosNumber(0));
      limitObj.Add(new PdfCosNumber(0));

      lookupArray[PdfNames.Limits] = limitObj;

      PdfCosArray rootKids = new PdfCosArray();
      rootKids.Add(lookupArray);

      this.treeRoot = new PdfCosDictionaryContainer();
      this.treeRoot[PdfNames.Kids] = rootKids;
    }

    internal PdfNumberTree(PdfCosDictionary treeRoot)
    {
      this.treeRoot = treeRoot;
    }

    internal PdfCosDictionary Root
    {
      get { return this.treeRoot; }
    }

    internal void Set(int key, PdfCosObject value)
    {
      // A root with its own Nums is a single-level tree; its entries are edited directly and no
      // Limits are kept.
      if (this.treeRoot[PdfNames.Nums] != null)
      {
        this.InsertEntry(this.treeRoot[PdfNames.Nums] as PdfCosArray, key, value);
      }
      else
      {
        PdfCosArray kids = this.treeRoot[PdfNames.Kids] as PdfCosArray;
        List<PdfCosDictionary> treeNodes = this.FindInsertPath(kids, key);

        // Limits are widened on every node of the path before inserting, so later lookups by range
        // reach the new key.
        this.UpdateLimits(treeNodes, key);

        PdfCosDictionary lookupArray = treeNodes[treeNodes.Count - 1];
        PdfCosArray lookupArrayNums = lookupArray[PdfNames.Nums] as PdfCosArray;
        // A leaf reached through the path may have no Nums yet; one is created so the insert has a
        // target.
        if (lookupArrayNums == null)
        {
          lookupArrayNums = new PdfCosArray();
          lookupArray[PdfNames.Nums] = lookupArrayNums;
        }

        this.InsertEntry(lookupArrayNums, key, value);
      }
    }

    internal void Remove(int key)
    {
      if (this.treeRoot[PdfNames.Nums] != null)
      {
        this.RemoveEntry(this.treeRoot[PdfNames.Nums] as PdfCosArray, key);
      }
      else
      {
        PdfCosArray kids = this.treeRoot[PdfNames.Kids] as PdfCosArray;
        List<PdfCosDictionary> treeNodes = this.FindPath(kids, key);

        // FindPath ends with null when no child range covers the key, so a missing key removes
        // nothing.
        PdfCosDictionary lookupArray = treeNodes[treeNodes.Count - 1];

        if (lookupArray != null)
        {
          PdfCosArray lookupArrayNums = lookupArray[PdfNames.Nums] as PdfCosArray;

          this.RemoveEntry(lookupArrayNums, key);
        }
      }
    }

    internal PdfCosObject EditClient(int key)
    {
      PdfCosObject result = null;

      if (this.treeRoot[PdfNames.Nums] != null)
      {
        result = this.FindEntry(this.treeRoot[PdfNames.Nums] as PdfCosArray, key);
      }
      else
      {
        PdfCosArray kids = this.treeRoot[PdfNames.Kids] as PdfCosArray;
        List<PdfCosDictionary> treeNodes = this.FindPath(kids, key);

        // A null last node means no leaf range covers the key, and the result stays null.
        PdfCosDictionary lookupArray = treeNodes[treeNodes.Count - 1];

        if (lookupArray != null)
        {
          PdfCosArray lookupArrayNums = lookupArray[PdfNames.Nums] as PdfCosArray;

          result = this.FindEntry(lookupArrayNums, key);
        }
      }

      return result;
    }

    /// <summary>
    /// Inserts before the first key greater than the given one, keeping keys ascending. A duplicate
    /// key goes after the existing one and is not replaced, e.g. keys 1,3 with key 3 gives 1,3,3.
    /// </summary>
    void InsertEntry(PdfCosArray nums, int key, PdfCosObject value)
    {
      int i = 0;
      for (i = 0; i < nums.Length; i += 2)
      {
        if ((nums[i] as PdfCosNumber).Value > key)
          break;
      }

      nums.Insert(i, new PdfCosNumber(key));
      nums.Insert(i + 1, value);
    }

    /// <summary>
    /// Removes only the first pair with the key; the value goes first so index i still points at
    /// the key.
    /// </summary>
    void RemoveEntry(PdfCosArray nums, int key)
    {
      int i = 0;
      for (i = 0; i < nums.Length; i += 2)
      {
        if ((nums[i] as PdfCosNumber).Value == key)
        {
          nums.RemoveAt(i + 1);
          nums.RemoveAt(i);
          break;
        }
      }
    }

    PdfCosObject FindEntry(PdfCosArray nums, int key)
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

    List<PdfCosDictionary> FindInsertPath(PdfCosArray kids, int key)
    {
      List<PdfCosDictionary> result = new List<PdfCosDictionary>();
      this.FindInsertPath(kids, key, result);
      return result;
    }

    /// <summary>
    /// Descends into the first child whose upper limit is at least the key; a key above every range
    /// goes to the last child, whose upper limit is then raised by UpdateLimits.
    /// </summary>
    void FindInsertPath(PdfCosArray nodes, int key, List<PdfCosDictionary> path)
    {
      PdfCosDictionary lookupArray = null;

      for (int i = 0; i < nodes.Length; i++)
      {
        lookupArray = null;

        PdfCosDictionary obj = nodes[i] as PdfCosDictionary;
        PdfCosArray limits = obj[PdfNames.Limits] as PdfCosArray;
        double start = (limits[0] as PdfCosNumber).Value;
        int end = (int)(limits[1] as PdfCosNumber).Value;

        if (key <= end)
        {
          lookupArray = obj;
        }
        else if (i == nodes.Length - 1)
        {
          lookupArray = obj;
        }

        if (lookupArray != null)
        {
          path.Add(lookupArray);

          PdfCosArray kids = lookupArray[PdfNames.Kids] as PdfCosArray;
          if (kids == null)
            break;

          this.FindInsertPath(kids, key, path);
          break;
        }
      }
    }

    void UpdateLimits(List<PdfCosDictionary> path, int key)
    {
      for (int i = 0; i < path.Count; i++)
      {
        PdfCosArray limits = path[i][PdfNames.Limits] as PdfCosArray;
        int start = (int)(limits[0] as PdfCosNumber).Value;
        int end = (int)(limits[1] as PdfCosNumber).Value;

        if (key < start)
        {
          (limits[0] as PdfCosNumber).Value = key;
          // The flag is set whenever a limit changes.
          limits.HideActivator = true;
        }

        if (key > end)
        {
          (limits[1] as PdfCosNumber).Value = key;
          limits.HideActivator = true;
        }
      }
    }

    List<PdfCosDictionary> FindPath(PdfCosArray kids, int key)
    {
      List<PdfCosDictionary> result = new List<PdfCosDictionary>();
      this.FindPath(kids, key, result);
      return result;
    }

    /// <summary>
    /// Unlike insert, a child is chosen only when the key lies within its inclusive Limits.
    /// </summary>
    void FindPath(PdfCosArray nodes, int key, List<PdfCosDictionary> path)
    {
      bool found = false;
      for (int i = 0; i < nodes.Length; i++)
      {
        PdfCosDictionary obj = nodes[i] as PdfCosDictionary;
        PdfCosArray limits = obj[PdfNames.Limits] as PdfCosArray;

        int start = (int)(limits[0] as PdfCosNumber).Value;
        int end = (int)(limits[1] as PdfCosNumber).Value;

        if (key >= start && key <= end)
        {
          path.Add(obj);

          PdfCosArray kids = obj[PdfNames.Kids] as PdfCosArray;
          if (kids != null)
          {
            this.FindPath(kids, key, path);
          }
          found = true;
          break;
        }
      }

      if (found == false)
      {
        path.Add(null);
      }
    }

  }
}
