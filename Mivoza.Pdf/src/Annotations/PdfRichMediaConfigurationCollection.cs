/*
 * Keeps a list of rich media configuration wrappers in step with the Configurations array held in
 * the content's SearchPlugin dictionary. The constructor fills the list from that array without
 * writing back. Every later insert, replace, remove or clear is applied to both the list and the
 * array.
 */
using System;
using System.Collections.ObjectModel;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.Annotations
{
  /// <summary>
  /// Represents collection of rich media configurations.
  /// </summary>
  public class PdfRichMediaConfigurationCollection : Collection<PdfRichMediaConfiguration>
  {
    /// <summary>
    /// Construct collection of rich media configuration using provided content and assets.
    /// </summary>
    internal PdfRichMediaConfigurationCollection(PdfRichMediaContent content, PdfRichMediaAssetCollection assets)
    {
      _content = content;

      // A missing or non-array entry is replaced by an empty array stored back on the content, so
      // the overrides below find one.
      var configurationsArray = _content.SearchPlugin[PdfNames.Configurations] as PdfCosArray;

      if (configurationsArray == null)
      {
        configurationsArray = new PdfCosArray();
        _content.SearchPlugin[PdfNames.Configurations] = configurationsArray;
      }

      var index = 0;
      // Only dictionary elements become items, and they go through base.InsertItem so the array is
      // left untouched; an array of dictionary, number, dictionary gives list items 0 and 1 for
      // array slots 0 and 2.
      for (int i = 0; i < configurationsArray.Length; i++)
      {
        var cosConfiguration = configurationsArray[i] as PdfCosDictionary;
        if (cosConfiguration != null)
        {
          var configuration = new PdfRichMediaConfiguration(cosConfiguration, assets);
          base.InsertItem(index, configuration);
          index = index + 1;
        }
      }
    }

    private PdfRichMediaContent _content;

    protected override void InsertItem(int index, PdfRichMediaConfiguration newItem)
    {
      // An item already in the list is ignored, so inserting it twice duplicates neither the list
      // entry nor the array entry.
      if (this.IndexOf(newItem) == -1)
      {
        var configurationsArray = _content.SearchPlugin[PdfNames.Configurations] as PdfCosArray;

        if (configurationsArray == null)
        {
          configurationsArray = new PdfCosArray();
          _content.SearchPlugin[PdfNames.Configurations] = configurationsArray;
        }

        base.InsertItem(index, newItem);

        // The array gets the item's BuildBuilder value at the same index as the list, after the
        // list insert.
        configurationsArray.Insert(index, newItem.BuildBuilder);
      }
    }

    protected override void SetItem(int index, PdfRichMediaConfiguration newItem)
    {
      var oldItem = this[index];
      base.SetItem(index, newItem);

      var configurationsArray = _content.SearchPlugin[PdfNames.Configurations] as PdfCosArray;

      if (configurationsArray == null)
      {
        configurationsArray = new PdfCosArray();
        _content.SearchPlugin[PdfNames.Configurations] = configurationsArray;
      }

      // The replaced item's own entry is overwritten, as list and array positions can differ.
      configurationsArray[configurationsArray.IndexOf(oldItem.BuildBuilder)] = newItem.BuildBuilder;
    }

    protected override void RemoveItem(int index)
    {
      var oldItem = this[index];
      base.RemoveItem(index);

      // The removed item's own entry is taken out, as list and array positions can differ.
      var configurationsArray = _content.SearchPlugin[PdfNames.Configurations] as PdfCosArray;
      if (configurationsArray != null)
        configurationsArray.Remove(oldItem.BuildBuilder);
    }

    protected override void ClearItems()
    {
      // The whole Configurations entry is set to null rather than emptied; InsertItem creates a
      // new array when the lookup no longer yields one.
      _content.SearchPlugin[PdfNames.Configurations] = null;
      base.ClearItems();
    }
  }
}
