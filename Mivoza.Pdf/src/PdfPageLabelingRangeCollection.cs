/*
 * Exposes the ranges under a catalog's /PageLabels entry as a list and mirrors each change into a
 * flat /Nums array. Loading walks the whole tree, taking key/value pairs from the /Nums arrays
 * found under /Kids before the node's own. Before any change, FlattenTree replaces a tree that has
 * /Kids with one root /Nums built from the current list. After that, range i sits at slot 2i (page
 * number) and slot 2i + 1 (dictionary).
 */
using System;
using System.Collections.ObjectModel;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf;

/// <summary>
/// Represents a collection of page labeling ranges.
/// </summary>
public class PdfPageLabelingRangeCollection : Collection<PdfPageLabelingRange>
{
    private PdfCosDictionary catalog;

    internal PdfPageLabelingRangeCollection(PdfCosDictionary catalog)
    {
        this.catalog = catalog;
        // Without a /PageLabels dictionary the list starts empty, and nothing is added to the
        // catalog until the first insert or set.
        PdfCosDictionary pdfCosDictionary = catalog[PdfNames.PageLabels] as PdfCosDictionary;
        if (pdfCosDictionary != null)
        {
            LoadRanges(pdfCosDictionary);
        }
    }

    private void LoadRanges(PdfCosDictionary node)
    {
        // Kids are loaded depth first and before this node's own /Nums, so ranges enter the list
        // in tree order.
        if (node[PdfNames.Kids] is PdfCosArray pdfCosArray)
        {
            for (int i = 0; i < pdfCosArray.Length; i++)
            {
                PdfCosDictionary kid = pdfCosArray[i] as PdfCosDictionary;
                if (kid != null)
                {
                    LoadRanges(kid);
                }
            }
        }
        if (!(node[PdfNames.Nums] is PdfCosArray pdfCosArray2))
        {
            return;
        }
        // Pairs are read as key then value, and the Length - 1 bound drops a trailing key with no
        // value. For [0 d0 4 d1], two ranges are made, starting at document pages 0 and 4.
        // base.InsertItem is used so that loading does not write the pairs back.
        for (int j = 0; j < pdfCosArray2.Length - 1; j += 2)
        {
            int pageNumber = pdfCosArray2.SortActivator(j);
            PdfPageLabelingRange item = new PdfPageLabelingRange(pdfCosArray2[j + 1] as PdfCosDictionary);
            item.DocumentPageNumber = pageNumber;
            base.InsertItem(base.Count, item);
        }
    }

    /// <summary>
    /// When /PageLabels stores its ranges under /Kids, rewrites it as a single root /Nums array
    /// holding the current ranges, so that slot positions match collection indexes.
    /// </summary>
    private void FlattenTree()
    {
        PdfCosDictionary pdfCosDictionary = catalog[PdfNames.PageLabels] as PdfCosDictionary;
        if (pdfCosDictionary == null || !(pdfCosDictionary[PdfNames.Kids] is PdfCosArray))
        {
            return;
        }
        // This snapshot is taken before the caller changes the list, so the rebuilt array matches
        // the list's old state and the caller's edit at 2 * index then applies to it.
        PdfCosArray nums = new PdfCosArray();
        foreach (PdfPageLabelingRange item in this)
        {
            nums.Insert(nums.Length, new PdfCosNumber(item.DocumentPageNumber));
            nums.Insert(nums.Length, item.BuildBuilder);
        }
        PdfCosDictionary root = new PdfCosDictionaryContainer();
        root[PdfNames.Nums] = nums;
        catalog[PdfNames.PageLabels] = root;
    }

    /// <summary>
    /// With create false nothing is added to the catalog, and null is returned when /PageLabels or
    /// /Nums is missing. With create true, both are made as needed.
    /// </summary>
    private PdfCosArray GetNumbersArray(bool create)
    {
        PdfCosArray result = null;
        PdfCosDictionary pdfCosDictionary = catalog[PdfNames.PageLabels] as PdfCosDictionary;
        if (pdfCosDictionary == null && create)
        {
            pdfCosDictionary = new PdfCosDictionaryContainer();
            catalog[PdfNames.PageLabels] = pdfCosDictionary;
        }
        if (pdfCosDictionary != null)
        {
            result = pdfCosDictionary[PdfNames.Nums] as PdfCosArray;
            if (result == null && create)
            {
                result = new PdfCosArray();
                pdfCosDictionary[PdfNames.Nums] = result;
            }
        }
        return result;
    }

    protected override void InsertItem(int index, PdfPageLabelingRange newItem)
    {
        if (newItem == null)
        {
            throw new ArgumentNullException("PageLabelingRange");
        }
        // Flattening first makes 2 * index the right slot. For example, inserting at index 1 into
        // [0 d0 4 d1] puts the new key at slot 2 and its dictionary at slot 3.
        FlattenTree();
        base.InsertItem(index, newItem);
        PdfCosArray pdfCosArray = GetNumbersArray(create: true);
        pdfCosArray.Insert(2 * index, new PdfCosNumber(newItem.DocumentPageNumber));
        pdfCosArray.Insert(2 * index + 1, newItem.BuildBuilder);
    }

    protected override void SetItem(int index, PdfPageLabelingRange newItem)
    {
        if (newItem == null)
        {
            throw new ArgumentNullException("PageLabelingRange");
        }
        FlattenTree();
        base.SetItem(index, newItem);
        PdfCosArray pdfCosArray = GetNumbersArray(create: true);
        pdfCosArray[2 * index] = new PdfCosNumber(newItem.DocumentPageNumber);
        pdfCosArray[2 * index + 1] = newItem.BuildBuilder;
    }

    protected override void RemoveItem(int index)
    {
        FlattenTree();
        base.RemoveItem(index);
        PdfCosArray pdfCosArray = GetNumbersArray(create: false);
        if (pdfCosArray != null)
        {
            // Both calls use 2 * index because the first removal shifts the dictionary down into
            // that slot. For index 1, slot 2 (the key) goes first, then the former slot 3.
            pdfCosArray.RemoveAt(2 * index);
            pdfCosArray.RemoveAt(2 * index);
        }
    }

    protected override void ClearItems()
    {
        FlattenTree();
        base.ClearItems();
        // create is false, so clearing never makes an empty /PageLabels; an existing /Nums is
        // emptied but kept.
        PdfCosArray pdfCosArray = GetNumbersArray(create: false);
        if (pdfCosArray != null)
        {
            pdfCosArray.Clear();
        }
    }
}
