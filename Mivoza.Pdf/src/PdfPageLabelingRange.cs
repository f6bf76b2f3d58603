/*
 * Describes one page labeling range. The style (/S), prefix (/P) and starting label number (/St)
 * live in the range's dictionary, while the document page where the range begins is held only in a
 * field. The range collection copies that page number into its /Nums array beside the dictionary
 * whenever a range is inserted or set, so later changes to the field are not seen there.
 */
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf;

/// <summary>
/// Represents a page labeling range of the PDF document.
/// </summary>
public class PdfPageLabelingRange
{
    private PdfCosDictionary dictionary;

    /// <summary>
    /// Not stored in the dictionary. A range built from an existing dictionary keeps 0 here until
    /// the collection assigns the key it was loaded with.
    /// </summary>
    private int documentPageNumber;

    /// <summary>
    /// Initializes new instance of <see cref="T:PdfPageLabelingRange" />.
    /// </summary>
    public PdfPageLabelingRange()
    {
        // Defaults: the range begins at document page 0, and labels count from 1 in Arabic digits
        // with no prefix.
        dictionary = new PdfCosDictionary();
        DocumentPageNumber = 0;
        LabelPageNumber = 1;
        Prefix = "";
        PageLabelNumberStyle = PdfPageLabelNumberStyle.Arabic;
    }

    internal PdfPageLabelingRange(PdfCosDictionary dictionary)
    {
        this.dictionary = dictionary;
    }

    internal PdfCosDictionary BuildBuilder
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
    /// Gets or sets the document page number.
    /// </summary>
    public int DocumentPageNumber
    {
        get
        {
            return documentPageNumber;
        }
        set
        {
            documentPageNumber = value;
        }
    }

    /// <summary>
    /// Gets or sets the label page number.
    /// </summary>
    public int LabelPageNumber
    {
        get
        {
            // InsertDrive is given 1 as its second argument, the same start the public constructor
            // writes.
            return dictionary.InsertDrive("/St", 1);
        }
        set
        {
            dictionary[PdfNames.St] = new PdfCosNumber(value);
        }
    }

    /// <summary>
    /// Gets or sets the prefix to be used in page label.
    /// </summary>
    public string Prefix
    {
        get
        {
            return dictionary.SelectSolution("/P", "");
        }
        set
        {
            dictionary[PdfNames.P] = new PdfCosString(value);
        }
    }

    /// <summary>
    /// Gets or sets page lable number style.
    /// </summary>
    public PdfPageLabelNumberStyle PageLabelNumberStyle
    {
        get
        {
            // Maps /D, /R, /r, /A and /a to the five styles; any other or missing /S gives None.
            PdfPageLabelNumberStyle result = PdfPageLabelNumberStyle.None;
            string strA = dictionary.SelectSolution("/S", "");
            if (!(strA == "/D"))
            {
                if (strA == "/R")
                {
                    result = PdfPageLabelNumberStyle.UppercaseRoman;
                }
                else if (strA == "/r")
                {
                    result = PdfPageLabelNumberStyle.LowercaseRoman;
                }
                else if (strA == "/A")
                {
                    result = PdfPageLabelNumberStyle.UppercaseLetter;
                }
                else if (strA == "/a")
                {
                    result = PdfPageLabelNumberStyle.LowercaseLetter;
                }
            }
            else
            {
                result = PdfPageLabelNumberStyle.Arabic;
            }
            return result;
        }
        set
        {
            // Mirrors the getter's mapping, so any of the five styles written here reads back the
            // same.
            string value2 = "";
            switch (value)
            {
                case PdfPageLabelNumberStyle.Arabic:
                    value2 = "/D";
                    break;
                case PdfPageLabelNumberStyle.UppercaseRoman:
                    value2 = "/R";
                    break;
                case PdfPageLabelNumberStyle.LowercaseRoman:
                    value2 = "/r";
                    break;
                case PdfPageLabelNumberStyle.UppercaseLetter:
                    value2 = "/A";
                    break;
                case PdfPageLabelNumberStyle.LowercaseLetter:
                    value2 = "/a";
                    break;
            }
            dictionary[PdfNames.S] = new PdfCosName(value2);
        }
    }
}
