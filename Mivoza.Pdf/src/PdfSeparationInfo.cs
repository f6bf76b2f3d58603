using System;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.NetStandard;

namespace Mivoza.Pdf;

/// <summary>
/// Represents separation information dictionary used to
/// track colorant information (/Separation) of the PDF document.
/// </summary>
public class PdfSeparationInfo
{
    private PdfCosDictionary dictionary;

    private int[] pages;

    private PdfColorSpace colorSpace;

    /// <summary>
    /// Initializes new instance of <see cref="T:PdfSeparationInfo" />.
    /// </summary>
    public PdfSeparationInfo()
    {
        // A new instance has Pages unset (null) until it is assigned.
        dictionary = new PdfCosDictionary();
        dictionary["/DeviceColorant"] = new PdfCosName("/Black");
    }

    internal PdfSeparationInfo(PdfCosDictionary dictionary, PdfFileParser resolver)
    {
        this.dictionary = dictionary;
        // /Pages must be present as an array here.
        PdfCosArray pdfCosArray = dictionary[PdfNames.Pages] as PdfCosArray;
        pages = new int[pdfCosArray.Length];
        for (int i = 0; i < pages.Length; i++)
        {
            // Indirect references give their object number, and direct page dictionaries give
            // their original number. Any other entry stays -1. Only real numbers are passed
            // through resolver.GetPageIndex, and each result is narrowed to int.
            long num = -1L;
            if (pdfCosArray[i] is PdfCosIndirectReference pdfCosIndirectReference)
            {
                num = pdfCosIndirectReference.ObjectNumber;
            }
            else
            {
                PdfCosDictionaryContainer pdfCosDictionaryContainer = pdfCosArray[i] as PdfCosDictionaryContainer;
                if (pdfCosDictionaryContainer != null)
                {
                    num = pdfCosDictionaryContainer.OriginalObjectNumber;
                }
            }
            if (num != -1)
            {
                num = resolver.GetPageIndex(num);
            }
            pages[i] = (int)num;
        }
        // The colour space is read only when /ColorSpace is an array.
        PdfCosArray pdfCosArray2 = dictionary[PdfNames.ColorSpace] as PdfCosArray;
        if (pdfCosArray2 != null)
        {
            colorSpace = PdfColorSpace.CreateFromCosColorSpace(pdfCosArray2);
        }
    }

    internal PdfCosDictionary SearchPlugin
    {
        get
        {
            return dictionary;
        }
        set
        {
            dictionary = value;
        }
    }

    /// <summary>
    /// Gets or sets the pages affected.
    /// </summary>
    public int[] Pages
    {
        get
        {
            return pages;
        }
        set
        {
            if (value == null)
            {
                throw new ArgumentNullException("Pages", "Pages cannot be null.");
            }
            // The caller's array is kept by reference, so later edits to it show through Pages.
            pages = value;
        }
    }

    /// <summary>
    /// Gets or sets the colorant name in the document. Prefix '/' is not required.
    /// </summary>
    public string DeviceColorant
    {
        get
        {
            string text = dictionary.SelectSolution("/DeviceColorant", "");
            if (text.Length > 0)
            {
                // A name value has its leading slash removed before it is returned. A string value
                // is returned as stored.
                if (text[0] == '/')
                {
                    text = text.Substring(1);
                    text = PdfSyntaxHelper.UnescapeName(text);
                }
            }
            return text;
        }
        set
        {
            if (string.IsNullOrEmpty(value))
            {
                throw new ArgumentNullException("DeviceColorant", "DeviceColorant cannot be null or empty.");
            }
            // Text that starts with '/' is stored as a name, and other text as a string. Either
            // form reads back through the getter, a name without its slash.
            if (value.StartsWith("/"))
            {
                dictionary["/DeviceColorant"] = new PdfCosName(value);
            }
            else
            {
                dictionary["/DeviceColorant"] = new PdfCosString(value);
            }
        }
    }

    /// <summary>
    /// Gets or sets the alternate color space used by the PDF viewer.
    /// </summary>
    public PdfColorSpace ColorSpace
    {
        get
        {
            return colorSpace;
        }
        set
        {
            colorSpace = value;
            // Null removes /ColorSpace instead of storing an empty value.
            if (colorSpace == null)
            {
                dictionary.HideServer("/ColorSpace");
            }
            else
            {
                dictionary[PdfNames.ColorSpace] = value.CosObject;
            }
        }
    }
}
