/*
 * Keeps a list of output intents and a PDF array of their dictionaries in step, so list index i
 * and array index i hold the same intent. Each change made through the list is repeated on the
 * array, using the intent's BuildBuilder dictionary.
 */
using System.Collections.ObjectModel;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf;

/// <summary>
/// Represents a collection of output intents.
/// </summary>
public class PdfOutputIntentCollection : Collection<PdfOutputIntent>
{
    private PdfCosArray intents;

    /// <summary>
    /// Initializes new instance of <see cref="T:PdfOutputIntentCollection" />.
    /// </summary>
    public PdfOutputIntentCollection()
    {
        intents = new PdfCosArray();
    }

    /// <summary>
    /// Entries that are not dictionaries are skipped. base.InsertItem is called directly so the
    /// loaded intents are not inserted into the array a second time.
    /// </summary>
    internal PdfOutputIntentCollection(PdfCosArray intents)
    {
        this.intents = intents;
        for (int i = 0; i < intents.Length; i++)
        {
            if (!(intents[i] is PdfCosDictionary intentDictionary))
            {
                continue;
            }
            PdfOutputIntent item = new PdfOutputIntent(intentDictionary);
            base.InsertItem(base.Count, item);
        }
    }

    internal PdfCosArray UpdateRegistry
    {
        get
        {
            return intents;
        }
        set
        {
            intents = value;
        }
    }

    protected override void InsertItem(int index, PdfOutputIntent newItem)
    {
        // Adding an intent instance that is already in the list does nothing, either to the list
        // or to the array.
        if (IndexOf(newItem) == -1)
        {
            base.InsertItem(index, newItem);
            intents.Insert(index, newItem.BuildBuilder);
        }
    }

    protected override void SetItem(int index, PdfOutputIntent newItem)
    {
        base.SetItem(index, newItem);
        intents[index] = newItem.BuildBuilder;
    }

    protected override void RemoveItem(int index)
    {
        base.RemoveItem(index);
        intents.RemoveAt(index);
    }

    protected override void ClearItems()
    {
        base.ClearItems();
        intents.Clear();
    }
}
