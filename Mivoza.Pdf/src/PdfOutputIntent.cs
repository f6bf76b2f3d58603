/*
 * Wraps an output intent dictionary and exposes its entries as typed properties: /S as an intent
 * type, several string entries, and /DestOutputProfile as an ICC color space. Every property
 * except DestinationOutputProfile reads the dictionary on each get. The profile is held in a field
 * instead, built once by the internal constructor and written back to the dictionary on each set.
 */
using System;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Graphics;

namespace Mivoza.Pdf;

/// <summary>
/// Represents output intent of the PDF document.
/// </summary>
public class PdfOutputIntent
{
    private PdfCosDictionary dictionary;

    private PdfIccColorSpace outputProfile;

    /// <summary>
    /// The identifier is given "Custom" here; its setter rejects null and empty values, so it can
    /// later be replaced but never cleared.
    /// </summary>
    public PdfOutputIntent()
        : this(new PdfCosDictionaryContainer())
    {
        dictionary[PdfNames.Type] = PdfNames.OutputIntent;
        OutputConditionIdentifier = "Custom";
    }

    internal PdfOutputIntent(PdfCosDictionary dictionary)
    {
        this.dictionary = dictionary;
        // The profile dictionary is wrapped as [/ICCBased profile] to give PdfIccColorSpace its
        // array form. The setter below writes back element 1 of that array, which is the profile
        // itself. Any other value under /DestOutputProfile leaves outputProfile null.
        PdfCosDictionary pdfCosDictionary = dictionary[PdfNames.DestOutputProfile] as PdfCosDictionary;
        if (pdfCosDictionary != null)
        {
            PdfCosArray pdfCosArray = new PdfCosArray();
            pdfCosArray.Add(PdfNames.ICCBased);
            pdfCosArray.Add(pdfCosDictionary);
            outputProfile = new PdfIccColorSpace(pdfCosArray);
        }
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
    /// Gets or sets the output intent type.
    /// </summary>
    public PdfOutputIntentType Type
    {
        // /GTS_PDFX maps to PdfX and /GTS_PDFA1 to PdfA1; a missing or different /S gives Unknown.
        get
        {
            PdfOutputIntentType result = PdfOutputIntentType.Unknown;
            string strA = dictionary.SelectSolution("/S", "");
            if (!(strA == "/GTS_PDFX"))
            {
                if (strA == "/GTS_PDFA1")
                {
                    result = PdfOutputIntentType.PdfA1;
                }
            }
            else
            {
                result = PdfOutputIntentType.PdfX;
            }
            return result;
        }
        set
        {
            // Unknown is rejected, and any value other than PdfX or PdfA1 leaves /S unchanged.
            if (value == PdfOutputIntentType.Unknown)
            {
                throw new ArgumentOutOfRangeException("Type", "Output intent type cannot be unknown.");
            }
            if (value != PdfOutputIntentType.PdfX)
            {
                if (value == PdfOutputIntentType.PdfA1)
                {
                    dictionary[PdfNames.S] = PdfNames.GTS_PDFA1;
                }
            }
            else
            {
                dictionary[PdfNames.S] = PdfNames.GTS_PDFX;
            }
        }
    }

    /// <summary>
    /// Gets or sets the output condition.
    /// </summary>
    public string OutputCondition
    {
        get
        {
            return dictionary.SelectSolution("/OutputCondition", null);
        }
        set
        {
            // Null is written straight into the entry; any other string, including an empty one,
            // is stored as a PDF string. RegistryName and Info follow the same rule.
            if (value == null)
            {
                dictionary[PdfNames.OutputCondition] = null;
            }
            else
            {
                dictionary[PdfNames.OutputCondition] = new PdfCosString(value);
            }
        }
    }

    /// <summary>
    /// Gets or sets the output condition identifier.
    /// </summary>
    public string OutputConditionIdentifier
    {
        get
        {
            return dictionary.SelectSolution("/OutputConditionIdentifier", null);
        }
        set
        {
            // Null and empty are both rejected, so this entry can be replaced but not removed.
            if (string.IsNullOrEmpty(value))
            {
                throw new ArgumentNullException("OutputConditionIdentified");
            }
            dictionary[PdfNames.OutputConditionIdentifier] = new PdfCosString(value);
        }
    }

    /// <summary>
    /// Gets or sets the registry name.
    /// </summary>
    public string RegistryName
    {
        get
        {
            return dictionary.SelectSolution("/RegistryName", null);
        }
        set
        {
            if (value == null)
            {
                dictionary[PdfNames.RegistryName] = null;
            }
            else
            {
                dictionary[PdfNames.RegistryName] = new PdfCosString(value);
            }
        }
    }

    /// <summary>
    /// Gets or sets the output target.
    /// </summary>
    public string Info
    {
        get
        {
            return dictionary.SelectSolution("/Info", null);
        }
        set
        {
            if (value == null)
            {
                dictionary[PdfNames.Info] = null;
            }
            else
            {
                dictionary[PdfNames.Info] = new PdfCosString(value);
            }
        }
    }

    /// <summary>
    /// Gets or sets the output profile.
    /// </summary>
    public PdfIccColorSpace DestinationOutputProfile
    {
        get
        {
            return outputProfile;
        }
        set
        {
            // The field is updated first, and a null value also writes null under
            // /DestOutputProfile.
            outputProfile = value;
            if (outputProfile == null)
            {
                dictionary[PdfNames.DestOutputProfile] = null;
            }
            else
            {
                dictionary[PdfNames.DestOutputProfile] = outputProfile.CosArray[1];
            }
        }
    }
}
