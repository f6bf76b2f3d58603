/*
 * Keeps a list of outline items and the PDF outline dictionaries behind them in step. Each insert,
 * replace or remove in the list is mirrored by rewriting the /Prev and /Next links between item
 * dictionaries, plus the owner's /First, /Last and /Count. The owner is the parent item's
 * dictionary, or the /Outlines dictionary reached through
 * document.ExtractDeployment.SortConnection when there is no parent item. InsertItem and SetItem
 * put the item in the list before calling LinkItem, which reads neighbours by index. RemoveItem
 * unlinks by hand after the list removal.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf;

/// <summary>
/// Represents a collection of outlines in the PDF document.
/// </summary>
public class PdfOutlineItemCollection : Collection<PdfOutlineItem>
{
    /// <summary>
    /// Item whose children this collection holds; when null, the collection is the top level and
    /// every method falls back to the /Outlines dictionary.
    /// </summary>
    private PdfOutlineItem parentItem;

    /// <summary>
    /// Read only when parentItem is null, to reach the /Outlines dictionary. It starts out null, so
    /// it must be assigned through SearchPartition before top-level items are added, removed or
    /// cleared.
    /// </summary>
    private PdfFixedDocument document;

    /// <summary>
    /// When true, InsertItem leaves /Count alone; RemoveItem and ClearItems write /Count regardless
    /// of this flag.
    /// </summary>
    private bool suppressCountUpdate;

    internal PdfOutlineItemCollection(PdfOutlineItem parentItem)
    {
        this.parentItem = parentItem;
        suppressCountUpdate = false;
    }

    internal PdfOutlineItem SearchPlugin
    {
        get
        {
            return parentItem;
        }
        set
        {
            parentItem = value;
        }
    }

    internal PdfFixedDocument SearchPartition
    {
        get
        {
            return document;
        }
        set
        {
            document = value;
        }
    }

    internal bool UpdateAspect
    {
        get
        {
            return suppressCountUpdate;
        }
        set
        {
            suppressCountUpdate = value;
        }
    }

    protected override void InsertItem(int index, PdfOutlineItem newItem)
    {
        if (newItem == null)
        {
            throw new ArgumentNullException("outline");
        }
        // The item must already be in the list when LinkItem runs, because LinkItem reads Count
        // and the neighbours at index - 1 and index + 1.
        base.InsertItem(index, newItem);
        newItem.Parent = parentItem;
        PdfCosDictionary cosDictionary;
        // /Parent is written into the item's dictionary here only for top-level items, and only
        // when an /Outlines dictionary exists.
        if (parentItem == null)
        {
            cosDictionary = document.ExtractDeployment.SortConnection[PdfNames.Outlines] as PdfCosDictionary;
            if (cosDictionary != null)
            {
                newItem.CosDictionary[PdfNames.Parent] = cosDictionary;
            }
        }
        LinkItem(index, newItem);
        PdfCosDictionary pdfCosDictionary = null;
        if (parentItem != null)
        {
            pdfCosDictionary = parentItem.CosDictionary;
        }
        else
        {
            pdfCosDictionary = document.ExtractDeployment.SortConnection[PdfNames.Outlines] as PdfCosDictionary;
        }
        if (!suppressCountUpdate)
        {
            // Grows the size of /Count by one while keeping its sign: 3 becomes 4, -2 becomes -3,
            // and 0 becomes -1.
            int num = pdfCosDictionary.InsertDrive("/Count", 0);
            if (num > 0)
            {
                num++;
            }
            else
            {
                num--;
            }
            pdfCosDictionary[PdfNames.Count] = new PdfCosNumber(num);
        }
    }

    protected override void SetItem(int index, PdfOutlineItem newItem)
    {
        if (newItem == null)
        {
            throw new ArgumentNullException("outline");
        }
        // The replaced item is cut loose from its neighbours and parent before the new item takes
        // its index. /Count is not touched because the number of items stays the same.
        PdfOutlineItem pdfOutlineItem = base[index];
        pdfOutlineItem.CosDictionary[PdfNames.Prev] = null;
        pdfOutlineItem.CosDictionary[PdfNames.Next] = null;
        pdfOutlineItem.Parent = null;
        base.SetItem(index, newItem);
        newItem.Parent = parentItem;
        LinkItem(index, newItem);
    }

    protected override void RemoveItem(int index)
    {
        PdfOutlineItem pdfOutlineItem = base[index];
        // The list shrinks first, so Count below is the new size and index == Count means the
        // removed item was the last one.
        base.RemoveItem(index);
        // Both neighbours lose their link to the removed item, and they are joined only when both
        // exist. For example, removing B from A, B, C sets A's /Next to C and C's /Prev to A.
        PdfCosDictionary pdfCosDictionary = pdfOutlineItem.CosDictionary[PdfNames.Prev] as PdfCosDictionary;
        if (pdfCosDictionary != null)
        {
            pdfCosDictionary[PdfNames.Next] = null;
        }
        PdfCosDictionary pdfCosDictionary2 = pdfOutlineItem.CosDictionary[PdfNames.Next] as PdfCosDictionary;
        if (pdfCosDictionary2 != null)
        {
            pdfCosDictionary2[PdfNames.Prev] = null;
        }
        if (pdfCosDictionary != null && pdfCosDictionary2 != null)
        {
            pdfCosDictionary[PdfNames.Next] = pdfOutlineItem.CosDictionary[PdfNames.Next];
            pdfCosDictionary2[PdfNames.Prev] = pdfOutlineItem.CosDictionary[PdfNames.Prev];
        }
        pdfOutlineItem.CosDictionary[PdfNames.Prev] = null;
        pdfOutlineItem.CosDictionary[PdfNames.Next] = null;
        PdfCosDictionary pdfCosDictionary3 = null;
        if (parentItem != null)
        {
            pdfCosDictionary3 = parentItem.CosDictionary;
        }
        else
        {
            pdfCosDictionary3 = document.ExtractDeployment.SortConnection[PdfNames.Outlines] as PdfCosDictionary;
        }
        // When the first item goes, /First moves to the new first item, or stays cleared if the
        // list is now empty. Removing the only item clears both /First and /Last, since index 0
        // then equals the new Count 0.
        if (index == 0)
        {
            pdfCosDictionary3[PdfNames.First] = null;
            if (Count > 0)
            {
                pdfCosDictionary3[PdfNames.First] = this[0].CosDictionary;
            }
        }
        if (index == Count)
        {
            pdfCosDictionary3[PdfNames.Last] = null;
            if (Count > 0)
            {
                pdfCosDictionary3[PdfNames.Last] = this[Count - 1].CosDictionary;
            }
        }
        // Shrinks the size of /Count: 4 becomes 3, -3 becomes -2, and 0 becomes 1.
        int num = pdfCosDictionary3.InsertDrive("/Count", 0);
        if (num > 0)
        {
            num--;
        }
        else
        {
            num++;
        }
        pdfCosDictionary3[PdfNames.Count] = new PdfCosNumber(num);
        pdfOutlineItem.Parent = null;
    }

    /// <summary>
    /// Resets the owner's /First, /Last and /Count, calls Clear on each item's own Items, and only
    /// then empties this list.
    /// </summary>
    protected override void ClearItems()
    {
        PdfCosDictionary pdfCosDictionary = null;
        if (parentItem != null)
        {
            pdfCosDictionary = parentItem.CosDictionary;
        }
        else
        {
            pdfCosDictionary = document.ExtractDeployment.SortConnection[PdfNames.Outlines] as PdfCosDictionary;
        }
        pdfCosDictionary[PdfNames.First] = null;
        pdfCosDictionary[PdfNames.Last] = null;
        pdfCosDictionary[PdfNames.Count] = new PdfCosNumber(0.0);
        using (IEnumerator<PdfOutlineItem> enumerator = base.Items.GetEnumerator())
        {
            while (enumerator.MoveNext())
            {
                enumerator.Current.Items.Clear();
            }
        }
        base.ClearItems();
    }

    /// <summary>
    /// Writes /Prev and /Next for the item at index and for its neighbours, and updates the owner's
    /// /First or /Last at the ends. The first-item and last-item checks can both hold: with Count 1
    /// the item gets no neighbours and becomes both /First and /Last. With five items and index 2,
    /// only the middle branch runs, linking this[1] and this[3] to the item. Each neighbour whose
    /// link changes has HideActivator set to false.
    /// </summary>
    private void LinkItem(int index, PdfOutlineItem item)
    {
        if (index == 0)
        {
            item.CosDictionary[PdfNames.Prev] = null;
            if (Count > 1)
            {
                item.CosDictionary[PdfNames.Next] = this[1].CosDictionary;
                this[1].CosDictionary[PdfNames.Prev] = item.CosDictionary;
                this[1].CosDictionary.HideActivator = false;
            }
            else
            {
                item.CosDictionary[PdfNames.Next] = null;
            }
            PdfCosDictionary pdfCosDictionary = null;
            pdfCosDictionary = ((parentItem == null) ? (document.ExtractDeployment.SortConnection[PdfNames.Outlines] as PdfCosDictionary) : parentItem.CosDictionary);
            pdfCosDictionary[PdfNames.First] = item.CosDictionary;
        }
        if (index == Count - 1)
        {
            item.CosDictionary[PdfNames.Next] = null;
            if (Count > 1)
            {
                item.CosDictionary[PdfNames.Prev] = this[index - 1].CosDictionary;
                this[index - 1].CosDictionary[PdfNames.Next] = item.CosDictionary;
                this[index - 1].CosDictionary.HideActivator = false;
            }
            else
            {
                item.CosDictionary[PdfNames.Prev] = null;
            }
            PdfCosDictionary pdfCosDictionary2 = null;
            pdfCosDictionary2 = ((parentItem == null) ? (document.ExtractDeployment.SortConnection[PdfNames.Outlines] as PdfCosDictionary) : parentItem.CosDictionary);
            pdfCosDictionary2[PdfNames.Last] = item.CosDictionary;
        }
        if (index > 0 && index < Count - 1)
        {
            item.CosDictionary[PdfNames.Prev] = this[index - 1].CosDictionary;
            this[index - 1].CosDictionary[PdfNames.Next] = item.CosDictionary;
            this[index - 1].CosDictionary.HideActivator = false;
            item.CosDictionary[PdfNames.Next] = this[index + 1].CosDictionary;
            this[index + 1].CosDictionary[PdfNames.Prev] = item.CosDictionary;
            this[index + 1].CosDictionary.HideActivator = false;
        }
    }
}
